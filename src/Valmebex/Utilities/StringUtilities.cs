using System;
using System.Text;

namespace Valmebex.Utilities
{
    public class StringUtilities
    {
        /// <summary>
        /// Gives the text without the characters that a file name can't hold on Windows.
        /// </summary>
        public static string RemoveIllegalCharacterrs(string a_strText)
        {
            StringBuilder objResult = new StringBuilder();
            foreach (char chr in a_strText)
            {
                if (chr >= ' ' && "\\/:*?\"<>|".IndexOf(chr) < 0)
                {
                    objResult.Append(chr);
                }
            }
            return objResult.ToString();
        }
    }
}
