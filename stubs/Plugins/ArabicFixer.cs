// Plain stand-in for the ArabicSupport plug-in, which joins Arabic letters into their contextual
// forms for renderers that can't. There is no text renderer here, so the text is returned as it is.
namespace ArabicSupport
{
	public static class ArabicFixer
	{
		public static string Fix(string str)
		{
			return str;
		}

		public static string Fix(string str, bool showTashkeel, bool useHinduNumbers)
		{
			return str;
		}
	}
}
