using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using WelriTra.Data;
using Tools;
using UnityEngine;

namespace WelriTra.Data {
   /// <summary>
   /// This is a "parallel" component to the ServerConnection.
   /// Card data is fetched by ServerConnection, but images are fetched directly from the server
   /// (we don't want to pollute the card fetching too much)
   /// </summary>
   public class CardImageFetcher : MonoBehaviour {
      public static string _imagesUrl = "https://images.example/gw_admin/img/cards/generated/";
      const string _imagesFolder = "WelritraCardImages";
      const string _preloadedCards = "PreloadedCards";

      const int _timeOut = 60;

      /// <summary>
      /// Downloads wait in DownloadCardImage while more than this many are active.
      /// </summary>
      const int _maxConcurrentDownloads = 50;
      static int _activeDownloads;
      const int _maxImageDownloadAttempts = 3;

      static int _instanceCreationCount = 0;
      static CardImageFetcher _instance;

      static Dictionary<string /*image name*/, Texture2D> _imageCache = new Dictionary<string /*image name*/, Texture2D>();
      
      /// <summary>
      /// Image names with a download in flight; used so the same image is not requested twice at
      /// once.
      /// </summary>
      static HashSet<string /*image name*/> _pendingImageRequests = new HashSet<string /*image name*/>();

      
      static string ImagesFolderPath {
         get {
            return Path.Combine(Application.persistentDataPath, _imagesFolder);
         }
      }

     
      static string PreloadedCardsPath {
         get {
            return Path.Combine(Application.persistentDataPath, _preloadedCards);
         }
      }

      static CardImageFetcher Instance {
         get {
            if(_instance == null) {
               //we are creating instance but fun fact, no one will ever destroy it. Sounds like a memory leak but it's intentional.
               if(_instanceCreationCount > 0) {
                  Debug.LogError("CardImageFetcher is being recreated");
               }

               var instanceGo = new GameObject("Card Image Fetcher");
               instanceGo.hideFlags = HideFlags.DontSave;
               // The fetcher outlives scene loads so that coroutines already running are not cut
               // off.
               DontDestroyOnLoad(instanceGo);
               _instance = instanceGo.AddComponent<CardImageFetcher>();
               _instanceCreationCount++;
            }
            return _instance;
         }
      }

      public static void FetchCardImage(Card card, CardImageSize imageSize, Action<Texture2D /* nullable */> callbackFunc) {
         if(card == null) throw new ArgumentNullException("card");

         string cardDesc = BuildCardImageName(card.WeltalioId, imageSize);

         //we can store images directly in this cache
         Texture2D texFromPersistentCache = null;
         // Lookup order is memory cache, then the jpg in the persistent folder, then the server. A
         // file hit is copied into the memory cache.
         _imageCache.TryGetValue(cardDesc, out texFromPersistentCache);
         if(texFromPersistentCache == null) {
            //not in cache, try loading from file
            string imageFilePath = Path.Combine(ImagesFolderPath, cardDesc + ".jpg");
            texFromPersistentCache = TextureHelper.CreateTextureFromFile(imageFilePath);

            if(texFromPersistentCache != null) { _imageCache[cardDesc] = texFromPersistentCache; }

         }

         if(texFromPersistentCache != null) {
            // On a cache hit the callback is called synchronously, before this method returns. The
            // server path calls it later from a coroutine.
            callbackFunc.Invoke(texFromPersistentCache);
         } else {
            //load from images stored on the server
            Instance.StartCoroutine(FetchCardImage(card.WeltalioId, imageSize, callbackFunc, card.Name));
         }
      }

      /// <summary>
      /// Fetching images in streaming assets when placed in the build. Executed only if card not found in persistant folder.
      /// WWW object cannot find files in streaming assets path so it expects a complete URL.
      /// </summary>
      /// <returns></returns>
      public static IEnumerator FetchImageFromStream(string cardDesc) {

         Debug.LogError("Trying to load image from streaming asset folder: " + cardDesc);

         string dir = Path.Combine(Application.streamingAssetsPath, _preloadedCards);

         string path = Path.Combine(dir, cardDesc + ".jpg");

         WWW loadIM = new WWW(path.Contains("://") ? path : "file://" + path);

         // Fixed 20 second limit in unscaled time, so pausing with a time scale of 0 does not
         // stall it.
         float timeOut = Time.unscaledTime + 20f;

         while(!loadIM.isDone) {
            if(Time.unscaledTime >= timeOut) {

               Debug.LogError("Time out downloading image for card " + cardDesc);
               break;

            }
            yield return null;
         }


         if(loadIM.error != null || loadIM.texture == null) {
            Debug.LogError("Error downloading image for card " + cardDesc);
         } else {
            // save image to cache :
            Debug.LogError("Card image loaded from streaming asset folder: " + cardDesc);
            Texture2D downloadTex = loadIM.textureNonReadable;
            downloadTex.hideFlags = HideFlags.HideAndDontSave;

            _imageCache[cardDesc] = downloadTex;
            
            Directory.CreateDirectory(ImagesFolderPath);
            string imageFilePath = Path.Combine(ImagesFolderPath, cardDesc + ".jpg");
            // The image is also written to the persistent folder so later runs find it in
            // FetchCardImage without streaming.
            File.WriteAllBytes(imageFilePath, loadIM.bytes);
         }

      }
      
      static IEnumerator FetchCardImage(int cardWeltalioId, CardImageSize imageSize, Action<Texture2D /*nullable*/> callbackFunc, string /*nullable*/ debugCardName = null) {
         if(callbackFunc == null) throw new ArgumentNullException("callbackFunc");

         string cardDesc = BuildCardImageName(cardWeltalioId, imageSize);

         Texture2D retTex = null;
         _imageCache.TryGetValue(cardDesc, out retTex);

         int numAttemptsLeft = _maxImageDownloadAttempts;
         // Up to 3 downloads are started. While another download of the same image is pending, it
         // only waits and does not use an attempt. It ends with a texture or, once attempts run
         // out, with null.
         while(retTex == null && numAttemptsLeft > 0) {
            if(!_pendingImageRequests.Contains(cardDesc)) {
               numAttemptsLeft--;

               //important note: StartCoroutine is used on an instance method of the class
               // this means that the coroutine will always be destroyed if the script instance is unloaded before the method has finished executing.
               Instance.StartCoroutine(DownloadCardImage(cardDesc, cardWeltalioId, debugCardName));
            }
            yield return null;
            _imageCache.TryGetValue(cardDesc, out retTex);
         }

         callbackFunc.Invoke(retTex);
      }

      static string BuildCardImageName(int cardWeltalioId, CardImageSize imageSize) {
         if(cardWeltalioId <= 0) throw new ArgumentException("cardWeltalioId");
         // A Weltalio id of 42 with Big size gives "42_bigframeless"; other sizes give "42_small".
         // This name is the key for memory, file and URL.
         return cardWeltalioId + (imageSize == CardImageSize.Big ? "_bigframeless" : "_small");
      }

      static IEnumerator DownloadCardImage(string cardDesc, int debugCardWeltalioId, string debugCardName) {
         // Marked pending before waiting for a download slot, so waiting requests also block
         // duplicate downloads.
         _pendingImageRequests.Add(cardDesc);

         while(_activeDownloads > _maxConcurrentDownloads) {
            yield return null;
         }
         _activeDownloads++;

         using(WWW www = new WWW(_imagesUrl + "card_" + cardDesc + ".jpg")) {

            Debug.Log("Downloading card image: " + cardDesc);

            float timeOut = Time.unscaledTime + _timeOut;
            while(!www.isDone) {
               if(Time.unscaledTime >= timeOut) {
                  Debug.LogError("Time out downloading image for card #" + debugCardWeltalioId + " '" + debugCardName + "'"
                                 + "\nUrl: " + www.url
                                 + "\nError:\n" + (www.error ?? string.Empty)
                  );
                  break;
               }
               yield return null;
            }

            // The count is decremented on both success and timeout, so slots are released either
            // way.
            _activeDownloads--;

            if((www.error != null && www.error != string.Empty) || www.texture == null) {
               Debug.LogError("Error downloading image for card #" + debugCardWeltalioId + " '" + debugCardName + "'"
                              + "\nUrl: " + www.url
                              + "\nError:\n" + (www.error ?? string.Empty)
               );
            } else {
               //save image to cache:
               Debug.Log("Card image downloaded: " + cardDesc);
               Texture2D downloadTex = www.textureNonReadable;
               downloadTex.hideFlags = HideFlags.HideAndDontSave;

               _imageCache[cardDesc] = downloadTex;

               Directory.CreateDirectory(ImagesFolderPath);
               string imageFilePath = Path.Combine(ImagesFolderPath, cardDesc + ".jpg");
               File.WriteAllBytes(imageFilePath, www.bytes);
            }
         }

         // Removed only after the cache is filled, so a waiting FetchCardImage sees the texture in
         // the same frame the pending flag clears.
         _pendingImageRequests.Remove(cardDesc);
      }

      public static void ClearImagesCache() {
         try {
            DirectoryInfo dir = new DirectoryInfo(ImagesFolderPath);

            // Only disk files are deleted; textures already in the memory cache stay and are still
            // returned.
            foreach(FileInfo file in dir.GetFiles()) {
               file.Delete();
            }

            Debug.Log("Images cache cleared!");
         } catch(DirectoryNotFoundException e) {
            Debug.LogWarning("Cache folder doesn't exists -> no need to clear cache. " + e.Message);
         }
      }
   }
}
