using System.Text;

namespace CraftStudioCommon
{
	public static class LuaHelpers
	{
		/// <summary>
		/// The string as a double-quoted Lua literal. Quotes, backslashes and control characters
		/// are escaped, the latter as three-digit decimal escapes so a following digit stays apart.
		/// </summary>
		public static string ToLuaString(this string _strValue)
		{
			StringBuilder builder = new StringBuilder("\"");
			foreach (char c in _strValue)
			{
				switch (c)
				{
					case '"': builder.Append("\\\""); break;
					case '\\': builder.Append("\\\\"); break;
					case '\n': builder.Append("\\n"); break;
					case '\r': builder.Append("\\r"); break;
					case '\t': builder.Append("\\t"); break;
					default:
						if (c < ' ' || c == '\x7f')
							builder.Append("\\" + ((int)c).ToString("000"));
						else
							builder.Append(c);
						break;
				}
			}
			return builder.Append('"').ToString();
		}
	}
}
