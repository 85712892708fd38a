/*
 * Fills the sibling Text, InputField or TextMesh with a value picked by _source: account name or
 * password, wave progress, player currencies, stamina, team speed or game version. UpdateText runs
 * at Start, every Update and on Show, unless _runOnce removes the component after the first pass.
 * A null value leaves the text untouched; a prefix is wrapped by a localized format, and empty
 * text falls back to the localized _default. Changed fires when the written text differs from the
 * previous one.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace WelriTra {
	public class SelfSetText : MonoBehaviour, IShowEvent
	{
		[SerializeField] private Source _source;
		[SerializeField] private string _prefix;
		[SerializeField] private string _default;
		[SerializeField] private bool _runOnce;

		Text _text;
		InputField _inputField;
		TextMesh _textMesh;

		enum Source
		{
			None,
			Username,
			UsernameIfLoggedIn,
			UsernameRaw,
			Password,
			PasswordIfLoggedIn,
			WaveCount,
			PlayerGold,
			PlayerCrystals,
			PlayerLevelGold,
			PlayerLevelCrystals,
			StaminaRatio,
            TeamSpeed,
            GameVersion,
            PlayerGems,
            PlayerPendingClaims,
        }

        public UnityEvent Changed = new UnityEvent();

        void UpdateText() {
			if( _source != Source.None ) {
				string text = null;
				switch( _source ) {
					case Source.Username: text = ServerConnection.IsLazyAccount ? Localisation.GetFormattedText( "gamevoc_adventurer" ) : ServerConnection.EmailOrUsername; break;
					case Source.UsernameRaw: text = ServerConnection.EmailOrUsername; break;
					// Lazy accounts get an empty string, which becomes the _default text below;
					// when not logged in, text stays null and nothing is written.
					case Source.UsernameIfLoggedIn:	if( ServerConnection.IsLoggedIn ) { text = ServerConnection.IsLazyAccount ? string.Empty : ServerConnection.EmailOrUsername; } break;
					case Source.Password: text = ServerConnection.IsLazyAccount ? null : ServerConnection.Password; break;
					case Source.PasswordIfLoggedIn: if( ServerConnection.IsLoggedIn ) { text = ServerConnection.IsLazyAccount ? null : ServerConnection.Password; } break;
					// Example: the third of eight waves shows 3/8; with ten or more waves only the
					// number is shown.
					case Source.WaveCount: if(Game.Instance != null && Game.Instance.Wave != null) { text = (1 + Game.Instance.Level.Waves.IndexOf(Game.Instance.Wave)).ToString(); if(Game.Instance.Level.Waves.Count < 10) text += "/" + Game.Instance.Level.Waves.Count; } break;
					case Source.PlayerGold: text = (ServerConnection.PlayerInfo == null) ? "--" : NumberToString(ServerConnection.PlayerInfo.Gold); break;
					case Source.PlayerCrystals: text = (ServerConnection.PlayerInfo == null) ? "--" : NumberToString(ServerConnection.PlayerInfo.Crystals); break;
					case Source.PlayerGems: text = (ServerConnection.PlayerInfo == null) ? "--" : NumberToString(ServerConnection.PlayerInfo.Gems); break;
                    case Source.PlayerPendingClaims:
						// Without player info, text stays null and the previous value remains,
						// unlike the currencies above, which show "--".
						if( ServerConnection.PlayerInfo != null ) {
							var pendingClaims = ServerConnection.PlayerInfo.PendingClaimables;
							text = NumberToString( pendingClaims );
						}
						break;
					case Source.PlayerLevelGold: text = (Game.Instance == null) ? "--" : NumberToString(Game.Instance.LevelEarnedGold); break;
					case Source.PlayerLevelCrystals: text = "--"; break;
					case Source.StaminaRatio: text = GetCachedStamina(); break;
				case Source.TeamSpeed: text = Game.Player == null || Game.Player.Deck == null || Game.Player.Deck.Characters == null ? "--" : NumberToString( Game.Player.Deck.TeamSpeed ); break;
                    case Source.GameVersion: text = "v"+GameConstants.GameVersion+(ServerConnection.DevAssets? " - DEV":string.Empty); break;
					default: Debug.LogError("Unexpected source: " + _source ); break;
				}

				if( text != null ) {
					if( !string.IsNullOrEmpty( _prefix ) ) {
						text = Localisation.GetFormattedText( "selfSetText_full_string", Localisation.GetRawText( _prefix ), text );
					}
					if( string.IsNullOrEmpty( text ) ) {
						text = Localisation.GetFormattedText( _default );
					}

					// This only checks that the event object exists, not that anything subscribed
					// to it.
					var hasListeners = ( Changed != null );
					string lastText = null;

					// When several targets exist, lastText comes from the last one in this order.
					if( _text != null ) {
						if( hasListeners ) lastText = _text.text;
						_text.text = text;
					}
					if( _inputField != null ) {
						if( hasListeners ) lastText = _inputField.text;
						_inputField.text = text;
					}
					if( _textMesh != null ) {
						if( hasListeners ) lastText = _textMesh.text;
						_textMesh.text = text;
					}

					if( hasListeners && lastText != text ) {
						Changed.Invoke();
					}
				}
			}
		}

		/// <summary>
		/// A Show call before Start finds no targets and writes nothing.
		/// </summary>
		void Start() {
			_text = GetComponent<Text>();
			_inputField = GetComponent<InputField>();
			_textMesh = GetComponent<TextMesh>();

			UpdateText();
			if( _runOnce )
				Destroy( this );
		}

		void Update() => UpdateText();

		void IShowEvent.Show() => UpdateText();

		/// <summary>
		/// One-entry caches that avoid rebuilding strings every frame.
		/// </summary>
		int _lastCachedNumber = -1;
		string _lastCachedString;
		int _cachedStaminaHash = -1;
		string _cachedStaminaString;

		string GetCachedStamina() {
			// Stamina plus ten times the maximum serves as the cache key, so 3 of 5 gives 53;
			// -1000 marks missing player info.
			var hash = ServerConnection.PlayerInfo == null ? -1000 : ServerConnection.PlayerInfo.Stamina + ( ServerConnection.PlayerInfo.MaxStamina * 10 );
			if( _cachedStaminaHash != hash ) {
				_cachedStaminaHash = hash;
				_cachedStaminaString = ServerConnection.PlayerInfo == null ? "--/--" : NumberToString( ServerConnection.PlayerInfo.Stamina ) + "/" + NumberToString( ServerConnection.PlayerInfo.MaxStamina );
			}
			return _cachedStaminaString;
		}

		/// <summary>
		/// Only the most recent number is remembered, and a different number replaces the cached
		/// string.
		/// </summary>
		string NumberToString( int number ) {
			if( _lastCachedNumber != number ) {
				_lastCachedNumber = number;
				_lastCachedString = Localisation.Number( number );
			}
			return _lastCachedString;
		}
	}
}
