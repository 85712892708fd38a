namespace WelriTra {
	/// <summary>
	/// The kinds of buttons of the settings menu; SettingsMenu shows each kind for its scenes.
	/// </summary>
	public enum SettingsButtons {
		leaderboard,
		community,
		guide,
		bookOfOrbs,
		notifications,
		login,
		retreat,
		quitTutorial
	}
}
