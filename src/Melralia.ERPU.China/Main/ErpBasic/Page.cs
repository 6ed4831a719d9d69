/*
 * Returns a page's display name from MA_N_BASEMENU, with the language choosing which name column
 * is read.
 */
using System.Data;
using System.Text;

using Melralia.Common.Forms;
using Melralia.Common.Forms.Global;

namespace Melralia.ERPU.China
{
    #region ■ Page Class ■

    /// <summary>
    /// 페이지에 대한 정보 Class
    /// </summary>
    public class  Page
    {
        #region ◐ GetPageName(): 페이지명 구하기
        /// <summary>
        /// 페이지명 구하기
        /// </summary>
        /// <param name="PageID">페이지ID</param>
        /// <param name="Language">언어 선택</param>
        /// <returns>페이지명</returns>
        public static string GetPageName(string PageID, string Language)
        {
            DataTable dt;

            // The column is NM_ followed by Language with non-identifier characters stripped, so
            // "KR" reads NM_KR.
            dt = DBHelper.GetDataTable
                (
                "SELECT NM_" + ChinaString.ToSqlIdentifier(Language) + " AS PAGE_NAME" +
                " FROM MA_N_BASEMENU" +
                " WHERE ID_MENU = '" + ChinaString.ToSqlLiteral(PageID) + "'"
                );

            // An unknown menu ID gives an empty string; if several rows match, the first one is
            // used.
            if (dt.Rows.Count == 0)
                return string.Empty;
            else
                return D.GetString(dt.Rows[0]["PAGE_NAME"]);
        }
        #endregion
    }
    #endregion

}
