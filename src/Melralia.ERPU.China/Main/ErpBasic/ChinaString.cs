/*
 * Static string helpers: one cuts pipe-delimited text into chunks, one turns values into trimmed
 * upper-case text, and two prepare values for SQL built by concatenation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Melralia.ERPU.China;

namespace Melralia.ERPU.China
{
    #region ■ ChinaString Class ■

    /// <summary>
    /// 품의서의 문자열 관련 ConvertString
    /// </summary>
    public class ChinaString
    {
        #region ◆ GetPipes : 배열로 리턴해 준다.
        /// <summary>
        /// 배열로 리턴
        /// </summary>
        /// <param name="sPipe">PIPE로 구분된 문자열</param>
        /// <param name="Length">하나의 String의 길이</param>
        /// <returns>배열로 리턴</returns>
        public static string[] GetPipes(string sPipe, int Length)
        {
            StringBuilder sb = new StringBuilder();

            // Empty segments are dropped, so "a||b|" gives the pieces a and b.
            string[] sArr = sPipe.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            
            List<string> rtnStrList = new List<string>();
            

            for (int i = 0; i < sArr.Length; i++)
            {
                sb.Append(sArr[i] + "|");

                // A chunk closes at the last piece or once its length reaches Length. For example,
                // "ab|cd|ef" with Length 5 gives "ab|cd|" (6 chars) and "ef|". Chunks can exceed
                // Length and always end with a pipe.
                if (i == (sArr.Length - 1) || sb.Length >= Length)
                {
                    rtnStrList.Add(sb.ToString());
                    sb.Remove(0, sb.Length);
                }
            }

            return rtnStrList.ToArray();
        }
        #endregion

        #region ◐ GetString : 값을 Trim후 문자로 리턴해 준다.
        /// <param name="val">문자로 변경할 값</param>
        /// <returns>Trim처리된 문자를 리턴</returns>
        public static string GetString(object val)
        {
            // Both null and DBNull give an empty string.
            if (val == null || val == System.DBNull.Value)
                return string.Empty;

            string str = val.ToString();

            if (str == null)
                return string.Empty;

            // The value is upper-cased as well as trimmed, so " abc " becomes "ABC".
            return str.Trim().ToUpper();
        }
        #endregion

        #region ◐ ToSqlLiteral : SQL 문자열 값으로 변환
        internal static string ToSqlLiteral(string value)
        {
            if (value == null)
                return string.Empty;

            // Each single quote is doubled, so O'Neil becomes O''Neil inside a quoted SQL literal.
            return value.Replace("'", "''");
        }
        #endregion

        #region ◐ ToSqlIdentifier : SQL 식별자로 변환
        internal static string ToSqlIdentifier(string value)
        {
            if (value == null)
                return string.Empty;

            StringBuilder sb = new StringBuilder();

            foreach (char c in value)
            {
                // Only letters, digits and underscores are kept, so "KO-KR" becomes "KOKR".
                // Unicode letters such as Hangul also pass.
                if (char.IsLetterOrDigit(c) || c == '_')
                    sb.Append(c);
            }

            return sb.ToString();
        }
        #endregion
    }
    #endregion
}
