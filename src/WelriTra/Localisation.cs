/*
 * Serves translated strings from a key-to-text dictionary that the server supplies for the current
 * language. The first lookup with no dictionary starts the fetch and sets LoadingData; until the
 * dictionary arrives, lookups return the key itself. Storing the dictionary, or toggling
 * DebugLang, raises localisationDataUpdated so listeners can refresh. Results are reshaped for
 * right-to-left display when the language is Arabic, and get a leading "$" in debug mode. Two
 * built-in tables give connection-error and retry texts that work before any dictionary loads.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

namespace WelriTra
{

    public static class Localisation
    {
        /// <summary>
        /// Becomes true once a dictionary is stored; nothing here sets it back to null.
        /// </summary>
        public static bool LanguageDictAvailable { get { return _languageDict != null; } }
        static Dictionary<string, string> _languageDict = null;
        /// <summary>
        /// Raising the update makes listeners redraw with or without the "$" prefix.
        /// </summary>
        public static bool DebugLang { get { return debugLang; } set { debugLang = value; RaiseLocalisationDataUpdate(); } }
        static bool debugLang = false;
        /// <summary>
        /// Null means not yet resolved; the Language getter fills it lazily.
        /// </summary>
        static string _lang = null;

        /// <summary>
        /// Languages replaced by English on WebGL.
        /// </summary>
        static string[] _glyphLanguages = { "Arabic", "Chinese", "Japanese", "Korean" };

        public static string Language
        {
            get
            {
                // Computed once and cached. The setter only replaces the cached name and neither
                // refetches nor clears the dictionary.
                if (_lang == null)
                {
                    _lang = Application.systemLanguage.ToString();

                    // Both variants share one name, so "ChineseSimplified" becomes "Chinese",
                    // matching the keys of the built-in tables.
                    if (_lang == "ChineseSimplified" || _lang == "ChineseTraditional")
                        _lang = "Chinese";

                    if (Application.platform == RuntimePlatform.WebGLPlayer && _glyphLanguages.Contains(_lang))
                        _lang = "English";
                }
                return _lang;
            }			
            set
            {
                _lang = value;
            }
        }

        public static event System.Action localisationDataUpdated;
        public static bool LoadingData { get; private set; }

        public static bool HasKey(string key)
        {
            // Returns false while no dictionary has arrived.
            return _languageDict == null ? false : _languageDict.ContainsKey(key);
        }

        public static string[] GetLanguageList()
        {
            // The supported languages are exactly the keys of the connection-error table, so
            // adding a language there adds it to this list.
            return internetErrorDict.Select((kv) => kv.Key).ToArray();
        }

        /// <summary>
        /// Keyed by the names Language produces; lookups fall back to the "English" entry.
        /// </summary>
        static Dictionary<string, string> internetErrorDict = new Dictionary<string, string>()
        {
            { "English" , "You can't cast spells without internet. Please check your connection." },
            { "French", "Tu ne peux pas lancer de sorts sans Internet. Merci de vérifier ta connexion." },
            { "German", "Ohne Internet kannst du nicht zaubern. Überprüfe bitte deine Verbindung." },
            { "Italian", "Non puoi lanciare incantesimi senza internet. Controlla la tua connessione." },
            { "Arabic", "لا يمكنك إلقاء التعويذات بدون اتصال بالإنترنت. الرجاء التحقق من الاتصال." },
            { "Spanish", "No puedes lanzar conjuros sin Internet. Comprueba tu conexión." },
            { "Portuguese", "Você não pode lançar feitiços sem Internet. Verifique sua conexão." },
            { "Russian", "Вы не можете применять чары без интернета. Проверьте соединение." },
            { "Turkish", "İnternet olmadan cevher alamazsın. Lütfen bağlantını kontrol et." },
            { "Japanese", "インターネットに接続しないと魔法を唱えられません。接続を確認してください。" },
            { "Korean", "인터넷이 없으면 주문을 사용할 수 없습니다. 인터넷 연결을 확인하세요." },
            { "Chinese", "未联网时无法施展法术。请检查网络连接。"}
        };

        static Dictionary<string, string> retryButtonDict = new Dictionary<string, string>()
        {
            { "English" , "Retry" },
            { "French", "Réessayer" },
            { "German", "Wiederholen" },
            { "Italian", "Riprova" },
            { "Arabic", "أعد المحاولة" },
            { "Spanish", "Reintentar" },
            { "Portuguese", "Tentar novamente" },
            { "Russian", "Повторить" },
            { "Turkish", "Tekrar dene" },
            { "Japanese", "再試行" },
            { "Korean", "다시 시도" },
            { "Chinese", "重试"}
        };

        public static string GetRawText(string key)
        {
            // The key itself is the fallback result when no translation is found.
            string text = key;
            if (key == string.Empty)
                Debug.LogWarning("Key is empty!");
    		// LoadingData keeps a second fetch from starting while one is pending. It is cleared
    		// in SetLocalisedTextDictionary, so a null response allows a retry on the next lookup.
    		if (_languageDict == null && !LoadingData)
            {
                LoadingData = true;
    			GetAllLocalisedText();
            }
    		// Checked again after the fetch call, so a dictionary delivered during that call is
    		// used immediately.
    		if (_languageDict != null)
            {	
    			if (_languageDict.ContainsKey(key))
    			{
    				text = _languageDict[key];
    			}
    			else 
    			{
                    Debug.LogWarning("Key not found: " + key);
    			}
    		}
    		else 
    		{
    			Debug.LogWarning("Language dict is null!");
            }
            return text;
        }

        /// <summary>
        /// Fills the text's placeholders with args, so "{0}" with args 3 gives "3". A translation
        /// whose placeholders don't match the args gives a FormatException, which is logged and
        /// turned into an empty string.
        /// </summary>
        public static string GetFormattedText(string key, params object[]args)
        {
            try
            {
                string text = GetRawText(key);
                text = string.Format(text, args);
                if (Language == "Arabic")
                text = FixForArabic(text);
                if (DebugLang)
                text = text.Insert(0, "$");
                return text;
            }
            catch (System.FormatException e)
            {
                Debug.LogWarning(e.Message);
                Debug.LogErrorFormat("Invalid translation for key \"{0}\" (bad format).", key);
                return string.Empty;
            }
                
        }

        /// <summary>
        /// No string.Format here, so braces in the translation stay as written.
        /// </summary>
        public static string GetFormattedText(string key)
        {
            string text = GetRawText(key);
            if (Language == "Arabic")
                text = FixForArabic(text);
            if (DebugLang)
                text = text.Insert(0, "$");
            return text;
        }

        /// <summary>
        /// Only keys with these prefixes are looked up. Any other string is returned unchanged
        /// apart from the debug prefix.
        /// </summary>
        public static string GetTranslationIfNeeded(string textOrKey)
        {
            if (textOrKey.StartsWith("campaign_") || textOrKey.StartsWith("shop_item_") || textOrKey.StartsWith("card_"))
            {
                return GetFormattedText(textOrKey);
            }

            if (DebugLang)
                textOrKey = textOrKey.Insert(0, "$");
            return textOrKey;
        }

        /// <summary>
        /// No dictionary lookup: the digits get only Arabic shaping and the debug prefix.
        /// </summary>
        public static string Number(int num)
        {
            string text = num.ToString(); // because of arabian numbers
            if (Language == "Arabic")
                text = FixForArabic(text);
            if (DebugLang)
                text = text.Insert(0, "$");
            return text;
        }

        public static string Number(string num)
        {
            string text = num; // because of arabian numbers
            if (Language == "Arabic")
                text = FixForArabic(text);
            if (DebugLang)
                text = text.Insert(0, "$");
            return text;
        }

        public static string GetElementKey(Element element)
        {
            return "gamevoc_element_" + GetElementKeySuffix(element) ;
        }

        /// <summary>
        /// Any element not listed returns null, which makes GetElementKey return just
        /// "gamevoc_element_".
        /// </summary>
        public static string GetElementKeySuffix(Element element)
        {
            switch (element)
            {
                case Element.Water:    return "water";
                case Element.Fire:     return "fire";
                case Element.Ice:      return "ice";
                case Element.Dark:     return "dark";
                case Element.Light:    return "light";
                case Element.Earth:    return "earth";
            }
            return null;
        }

        public static string GetPluralSuffix(int val)
        {
            // Only values above 1 are plural: 2 gives "_pl", while 1, 0 and negatives give "_sg".
            return val > 1 ? "_pl" : "_sg";
        }

        public static string GetPluralSuffix(int val1, int val2)
        {
            // Each value adds its own suffix in order, so (3, 1) gives "_pl_sg".
            return (val1 > 1 ? "_pl" : "_sg") + (val2 > 1 ? "_pl" : "_sg");
        }

        /// <summary>
        /// Each read performs a fresh lookup, so the result follows the latest dictionary and debug
        /// setting.
        /// </summary>
        public static string Yes
        {
            get { return GetFormattedText("std_yes"); }
        }

        public static string No
        {
            get { return GetFormattedText("std_no"); }
        }

        public static string Ok
        {
            get { return GetFormattedText("std_ok"); }
        }

        public static string Cancel
        {
            get { return GetFormattedText("std_cancel"); }
        }

        public static string Retry
        {
            get { return GetFormattedText("std_retry"); }
        }

        public static void GetAllLocalisedText()
        {
            // The response arrives through SetLocalisedTextDictionary, which stores it and
            // notifies listeners.
            ServerConnection.GetAllLocalisedText(Language, SetLocalisedTextDictionary);
        }

    	public static string GetLocalisedConnexionErrorMsg ()
    	{
    		// Unsupported languages get the English message.
    		if (internetErrorDict.ContainsKey (Language))
    		{
				if (Language == "Arabic")
					return FixForArabic (internetErrorDict [Language]);
    			return internetErrorDict [Language];
    		}
    		return internetErrorDict ["English"];
    	}

        public static string GetLocalisedRetryButton()
        {
            // The check uses the error table's keys, and both tables list the same languages.
            if (internetErrorDict.ContainsKey(Language))
            {
                if (Language == "Arabic")
                    return FixForArabic(retryButtonDict[Language]);
                return retryButtonDict[Language];
            }
            return retryButtonDict["English"];
        }

    	static void SetLocalisedTextDictionary (Dictionary<string, string> newDictionary)
        {
            // Cleared before the null check so a failed fetch doesn't block later retries from
            // GetRawText.
            LoadingData = false;

            if (newDictionary == null)
    		{
    			Debug.LogError("Received a null language dictionnary!");
    			return;
    		}

    		_languageDict = newDictionary;

    		if (DebugLang)
    			Debug.Log("Just received dictionary for language " + _languageDict ["langNameKey"]);

            RaiseLocalisationDataUpdate();
        }

        static void RaiseLocalisationDataUpdate()
        {
            if (localisationDataUpdated != null)
            {
                localisationDataUpdated();
            }
        }

        /// <summary>
        /// Text without tags is shaped in one piece. Each line of tagged text is cut into chunks
        /// between tags, and each chunk is shaped separately and pushed on a stack, so the chunks
        /// come out in reverse order. A chunk that followed an opening tag is wrapped again in its
        /// opening and closing tags. For "a&lt;color=red&gt;b&lt;/color&gt;c", the chunks a, b and
        /// c are pushed with b recorded at index 1, and the line is rebuilt as
        /// "c&lt;color=red&gt;b&lt;/color&gt;a".
        /// </summary>
        static string FixForArabic(string text)
        {
            if (text.Contains("<") && text.Contains(">"))
            {
                string fixedText = null;
                string[] lines = text.Split('\n');
                foreach (string s in lines)
                {
                    char[] chars = s.ToCharArray();
                    Stack <string> textStack = new Stack<string>();
                    Stack <string> tagStack = new Stack<string>();
                    Queue<int> colorIndexes = new Queue<int>();
                    int tagStart = 0;
                    int textStart = 0;
                    int chunkCount = 0;
                    bool inColor = false;
                    for (int i = 0; i < chars.Length; i++)
                    {
                        if (chars[i] == '<') // start of tag, push current string
                        {
                            // Every '<' flips the flag, so tags are taken to alternate between
                            // opening and closing, and only opening tags record a chunk index.
                            inColor = !inColor;
                            tagStart = i;

                            if (i != textStart)
                            {
                                textStack.Push(ArabicSupport.ArabicFixer.Fix(s.Substring(textStart, i - textStart)));
                                // chunkCount is the push-order index of the next chunk, so the
                                // value queued below points at the chunk inside the tag.
                                chunkCount++;
                            }

                            if (inColor) // we want to reverse only <color> tag
                                colorIndexes.Enqueue(chunkCount);
                        }
                        else if (chars[i] == '>') // end of tag, push current string
                        {
                            textStart = i + 1;
                            // Tags are pushed whole, brackets included, in order of appearance. A
                            // closing tag therefore sits above its opening tag when both are
                            // popped below.
                            tagStack.Push(s.Substring(tagStart, i - tagStart + 1));
                        }
                        // add what remains if needed
                        else if (i == chars.Length - 1 && i >= textStart)
                        {
                            // The final chunk is pushed without incrementing chunkCount, since no
                            // tag index can refer to it.
                            textStack.Push(ArabicSupport.ArabicFixer.Fix(s.Substring(textStart, i - textStart + 1)));
                        }

                    }
                        
                    // ToArray lists the stack from top to bottom, which reverses the chunk order.
                    string[] subTexts = textStack.ToArray();
                    string buildString = string.Empty;
                    for (int i = 0; i < subTexts.Length; i++)
                    {
                        // Converts the array position back to push order to find the chunks that
                        // were inside an opening tag.
                        if (colorIndexes.Contains(subTexts.Length - 1 - i))
                        {
                            string closingTag = tagStack.Pop();
                            buildString += tagStack.Pop() + subTexts[i] + closingTag;
                        }
                        else
                        {
                            buildString += subTexts[i];
                        }
                    }
                    if (fixedText != null)
                    {
                        fixedText += '\n' + buildString;
                    }
                    else
                    {
                        fixedText = buildString;
                    }
                }
                return fixedText;
            }
            else
            {
                return ArabicSupport.ArabicFixer.Fix(text);
            }

        }

    }

}
