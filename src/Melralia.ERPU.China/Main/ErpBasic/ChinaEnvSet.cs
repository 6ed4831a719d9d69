/*
 * Looks up configuration codes for the logged-in company, either company-wide in MA_EXC or per
 * menu in MA_EXC_MENU. Both methods build a SELECT, escape quoted values with
 * ChinaString.ToSqlLiteral, and return CD_EXC only when exactly one row matches. In every other
 * case they return "000".
 */
using System.Data;
using System.Text;
using Melralia.Common.Forms.Global;
using Melralia.Common.Forms;

namespace Melralia.ERPU.China
{
    #region ■ ChinaEnvSet Class ■

    /// <summary>
    /// 환경설정에 대한 정보 Class
    /// </summary>
    public class ChinaEnvSet
    {
        #region ◐ GetEnvSet() : 환경설정에 대한 정보
        /// <summary>
        /// 환경설정에 대한 정보
        /// </summary>
        /// <param name="EXC_TITLE">환경설정코드명</param>        
        public static string GetEnvSet(string EXC_TITLE)
        {
            string strSql;
            string returnVal;
            DataTable dt;

            // The title is matched against the EXC_TITLE column here.
            strSql = "SELECT CD_EXC FROM MA_EXC " +
                 "WHERE CD_COMPANY = '" + ChinaString.ToSqlLiteral(MainFrame.LoginInfo.CompanyCode) + "' " +
                 "AND EXC_TITLE = '" + ChinaString.ToSqlLiteral(EXC_TITLE) + "'";

            dt = DBHelper.GetDataTable(strSql);

            // No row and duplicate rows both give "000", so a duplicated setting reads the same as
            // a missing one.
            if (dt.Rows.Count == 1)
                returnVal = D.GetString(dt.Rows[0]["CD_EXC"]);
            else
                returnVal = "000";

            return returnVal;
        }
        #endregion

        #region ◐ GetEnvSetMenu() : 메뉴에 대한 환경설정
        /// <summary>
        /// 메뉴환경설정에 대한 정보
        /// </summary>
        /// <param name="EXC_TITLE">환경설정코드명</param>     
        public static string GetEnvSetMenu(string ID_MENU, string EXC_TITLE)
        {
            string strSql;
            string returnVal;
            DataTable dt;

            // The EXC_TITLE argument is matched against the CD_TITLE column here, not EXC_TITLE.
            strSql = "SELECT CD_EXC FROM MA_EXC_MENU " +
                 "WHERE CD_COMPANY = '" + ChinaString.ToSqlLiteral(MainFrame.LoginInfo.CompanyCode) + "' " +
                 "AND ID_MENU = '" + ChinaString.ToSqlLiteral(ID_MENU) + "' " +
                 "AND CD_TITLE = '" + ChinaString.ToSqlLiteral(EXC_TITLE) + "'";

            dt = DBHelper.GetDataTable(strSql);

            // The exactly-one-row rule from GetEnvSet applies here too.
            if (dt.Rows.Count == 1)
                returnVal = D.GetString(dt.Rows[0]["CD_EXC"]);
            else
                returnVal = "000";

            return returnVal;
        }
        #endregion
    }
    #endregion
}
