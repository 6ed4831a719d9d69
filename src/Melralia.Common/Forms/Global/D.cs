using System;

namespace Melralia.Common.Forms.Global
{
    #region ■ D Class ■

    /// <summary>
    /// 값 변환
    /// </summary>
    public class D
    {
        #region ◐ GetString : 값을 문자로 리턴해 준다.
        /// <param name="val">문자로 변경할 값</param>
        /// <returns>null, DBNull이면 빈 문자</returns>
        public static string GetString(object val)
        {
            if (val == null || val == DBNull.Value)
                return string.Empty;

            return val.ToString();
        }
        #endregion
    }
    #endregion
}
