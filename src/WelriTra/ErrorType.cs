namespace WelriTra
{
	/// <summary>
	/// Why a server action failed.
	/// </summary>
	public enum ErrorType
	{
		ConnectionError,
		InvalidResponse,
		ServerError
	}
}
