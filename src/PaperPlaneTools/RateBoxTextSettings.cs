/*
 * Holds the five texts shown in a rate prompt: title, message and three button labels.
 */
namespace PaperPlaneTools
{
	public class RateBoxTextSettings
	{
		public string Title { get; set; }

		public string Message { get; set; }

		public string RateButtonTitle { get; set; }

		public string PostponeButtonTitle { get; set; }

		public string RejectButtonTitle { get; set; }
	}
}
