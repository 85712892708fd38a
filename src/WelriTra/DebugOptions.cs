/*
 * Runs a debug panel that is kept as a single instance across scene loads, and exposes static
 * debug flags such as the animation time scale and whether debug UIs show. The panel is visible
 * only while DebugModeEnabled holds. UpdateServerStatusBar re-applies that visibility and
 * refreshes the endpoint text and instance badge each time the API path or server status changes.
 * Panel buttons call the public methods to switch language, change the API path, log out, clear
 * the image cache and run test actions.
 */
using UnityEngine;
using System.Linq;
using UnityEngine.UI;
using System;


namespace WelriTra
{
	public class DebugOptions : MonoBehaviour
	{

		[SerializeField] float _slowAnimFactor;
		[SerializeField] Toggle _slowAnimationToggle;
		[SerializeField] Toggle _showDebugUis;
		[SerializeField] Toggle _showConsole;
		[SerializeField] DebugConsole _debugConsole;

		[SerializeField] Transform _panel;
		[SerializeField] GameObject _swhichLanguageButton;
		[SerializeField] Text placeHolderPath;
		[SerializeField] Text newPath;
		[SerializeField] Dropdown _languageDropdown;

		[SerializeField] Text _serverEndpoint;
		[SerializeField] Text _serverInstanceName;
		[SerializeField] Image _serverInstanceNameBadge;

		public static bool DebugModeUnlocked
		{
			get;
			private set;
		}

		public static bool DebugModeEnabled
		{
			// Stays false until a server status has arrived, unless debug mode was unlocked.
			get { return DebugModeUnlocked || (ServerConnection.ServerStatus != null && !ServerConnection.ServerStatus.IsProduction); }
		}


		private static DebugOptions _instance;

		public static DebugOptions Instance {
			get {
				if (_instance == null) {
					_instance = FindObjectOfType<DebugOptions>();
				}

				return _instance;
			}
		}

		public static void UnlockDebugMode()
		{
			Debug.LogWarning("Debug mode unlocked!");
			DebugModeUnlocked = true;
			// The object may have been deactivated by UpdateVisiblility, so it is reactivated
			// before the panel opens.
			Instance.gameObject.SetActive(true);
			Instance.Open();
		}

		public static float AnimationTimeScale
		{
			get {
				if (Instance != null) {
					// With the slow toggle on, animations use the serialized factor; otherwise,
					// and when no instance exists, the scale is 1.
					return SlowAnimation ? Instance._slowAnimFactor : 1f;
				}
				return 1;
			}
		}

		public static bool SlowAnimation
		{
			get 
			{
				if (Instance != null) {
					return Instance._slowAnimationToggle.isOn;
				}
				return false;

			}
			set
			{
				if (Instance != null) {
					Instance._slowAnimationToggle.isOn = value;
				}
			}
		}

		public static bool ShowDebugUIs
		{
			get
			{
				if (Instance != null) {
					return Instance._showDebugUis.isOn;
				}
				return false;
			}
		}

		/// <summary>
		/// Each name in the language list must match a SystemLanguage member, or Enum.Parse throws
		/// when the component is created.
		/// </summary>
		private SystemLanguage[] langs = Localisation.GetLanguageList().Select(l => (SystemLanguage)Enum.Parse(typeof(SystemLanguage), l)).ToArray();
		private int currentlang;

		void Awake()
		{
			// The first instance to wake survives scene loads; any later copy destroys its own
			// GameObject.
			if (_instance != null && _instance != this) {
				Destroy(gameObject);
			} else {
				_instance = this;
				DontDestroyOnLoad(gameObject);
			}

			// if in editor, always hide console by default.
			if (Application.isEditor)
			{
				_showConsole.isOn = false;
			}

			_debugConsole.SetEnableConsole(_showConsole.isOn);
		}


		void Start()
		{
			UpdateServerStatusBar();
			// Subscribed here and removed in OnDestroy so the static events never call into a
			// destroyed instance.
			ServerConnection.ApiPathUpdated += UpdateServerStatusBar;
			ServerConnection.ServerStatusUpdated += UpdateServerStatusBar;

			_showConsole.onValueChanged.AddListener(delegate (bool isOn) {
				_debugConsole.SetEnableConsole(isOn);
			});


			_languageDropdown.options.Clear();
			foreach(string language in Localisation.GetLanguageList()){
				Dropdown.OptionData optionData = new Dropdown.OptionData ();
				optionData.text = language;
				_languageDropdown.options.Add (optionData);
			}

			// Stepping to 1 and back to 0 makes the value really change, so the caption refreshes
			// to the first language; the listener is added afterwards, so this does not trigger
			// SelectLanguage.
			_languageDropdown.value = 1;
			_languageDropdown.value = 0;
			_languageDropdown.onValueChanged.AddListener (delegate(int a) {
				SelectLanguage (_languageDropdown);
			});


		}

		private void UpdateVisiblility()
		{
			gameObject.SetActive(DebugModeEnabled);
		}

		void OnDestroy()
		{
			_languageDropdown.onValueChanged.RemoveAllListeners ();
			ServerConnection.ApiPathUpdated -= UpdateServerStatusBar;
			ServerConnection.ServerStatusUpdated -= UpdateServerStatusBar;
		}

		void SceneChange()
		{
			Debug.LogError("DebugModeEnabled "+DebugModeEnabled);
			this.gameObject.SetActive(DebugModeEnabled);
		}

		public void Open()
		{
			// Unity's overloaded comparison makes this false for a destroyed component, so a call
			// through a stale reference does nothing.
			if (this != null) {
				// The panel is activated before the show event is sent so its components are
				// active when their handlers run.
				_panel.gameObject.SetActive(true);
				DisplayEvents.CallInChildren<IShowEvent>(_panel);
				placeHolderPath.text = ServerConnection.ApiPath;
			}
		}

		public void Close()
		{
			if (this != null) {
				_panel.gameObject.SetActive(false);
				DisplayEvents.CallInChildren<IHideEvent>(_panel);
			}
		}

		public void LogOut()
		{
			ServerConnection.LogoutAndStartNewLazy();
			Loading.LoadScene("Start");
		}

		public void ShowHideDebugButtons( bool visible )
		{
			// FindObjectsOfTypeAll also returns inactive objects, so hidden elements can be shown
			// again.
			var elements = Resources.FindObjectsOfTypeAll<DebugUiElement>();
			elements.ForEach(o => o.gameObject.SetActive(visible));
		}

		public void ClearCache()
		{
			Data.CardImageFetcher.ClearImagesCache();
		}

		//debug text
		public void DebugText()
		{
			Localisation.DebugLang = !Localisation.DebugLang;
			
			if (_swhichLanguageButton != null) {
				_swhichLanguageButton.SetActive(Localisation.DebugLang);
			} else {
				Debug.LogWarning("Switch language button not assigned in editor.");
			}
		}


		public void SwitchLanguage()
		{
			currentlang ++;
			// Wraps past the last language: with three languages, index 2 goes to 3 and resets to
			// 0.
			if (currentlang == langs.Length){
				currentlang=0;
			}
			
			Localisation.Language = langs[currentlang].ToString();
			Localisation.GetAllLocalisedText();
		}

		public void SelectLanguage(Dropdown dropdownLanguage){
			string lang = dropdownLanguage.options [dropdownLanguage.value].text;

			Localisation.Language = lang;
			Localisation.GetAllLocalisedText();
		}

		public void ChangePath(){
			// An empty field leaves the path unchanged; otherwise the Start scene is reloaded so
			// the new endpoint is used.
			if (newPath.text != null && newPath.text != string.Empty) {
				ServerConnection.ApiPath = newPath.text;
				Loading.LoadScene("Start");
			}
		}

		public void TestListNotification() {
			ActionManager.ExecuteAction( ActionManager.GetNotifications );
		}

		public void NotificationSpamTest() {
			if (FindObjectOfType<NotificationManager>() != null) {
				FindObjectOfType<NotificationManager>().TestSpam();
			}
		}

		public void ReplayLastGame() {
			Replayer.Replay(GameRecorder.LastReplay);
		}

		private void UpdateServerStatusBar()
		{
			UpdateVisiblility();

			_serverEndpoint.text = ServerConnection.ApiPath;
	
			if (ServerConnection.ServerStatus != null) {
				
				// these names might be assigned from the server, let's do some checks
				string name = ServerConnection.ServerStatus.InstanceName.ToUpper();
				Color color = Color.red;
				if (name == "PROD") {
					color = Color.green;
				} else if (name == "STAGING") {
					name = "STAG";
					color = new Color(1,0.5f,0);
				} else if (name == "LOCAL") {
					color = Color.blue;
				}
				
				color.a = 0.7f;
				_serverInstanceNameBadge.color = color;
				_serverInstanceName.text = name;
			}
		}
	}
}
