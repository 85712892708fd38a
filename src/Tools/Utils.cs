using System;
using System.Reflection;

namespace Tools
{
	// Generic utils
	public static class Utils
	{
		/* NOTE:
		 * This approach copies all the public & non public instance C# fields & properties from one object to another.
		 * Fields & properties are matched by name on the destination type.
		 */
		// To add binding flags, match the patterns from http://msdn.microsoft.com/en-us/library/fw5y3ts8(v=vs.110).aspx

		public static void MemberwiseCopyTo(this object src, object dst)
		{
			// Members are matched by name only. If a same-named destination member has an
			// incompatible type, SetValue throws; names missing on the destination are skipped.
			Type dstType = dst.GetType();

			BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

			FieldInfo[] fields = src.GetType().GetFields(flags);
			foreach (FieldInfo f in fields)
			{
				FieldInfo dstField = dstType.GetField(f.Name, flags);
				if (dstField != null)
				{
					dstField.SetValue(dst, f.GetValue(src));
				}
			}

			PropertyInfo[] pInfos = src.GetType().GetProperties(flags);
			foreach (PropertyInfo p in pInfos)
			{
				PropertyInfo dstP = dstType.GetProperty(p.Name, flags);
				// Read-only destination properties are skipped, so only fields and settable
				// properties are copied.
				if (dstP != null && dstP.CanWrite)
				{
					dstP.SetValue(dst, p.GetValue(src, null), null);
				}
			}
		}
	}
}
