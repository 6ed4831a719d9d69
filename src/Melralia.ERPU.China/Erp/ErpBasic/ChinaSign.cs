/*
 * Gets signing data for the logged-in company: a document number from a stored procedure, and a
 * per-employee flag read from MA_CN_SIGN. Both methods take the company code from
 * MainFrame.LoginInfo.
 */
using System.Data;
using Melralia.Common.Forms.Global;

namespace Melralia.ERPU.China
{
    public class ChinaSign
    {

        #region ▶ GetDocuNumber 문서번호 얻기
        /// <summary>
        /// 문서번호 얻기
        /// </summary>
        /// <param name="pageID">페이지 ID</param>
        /// <param name="yyyyMMdd">기안일자</param>
        /// <param name="employeeNo">사번</param>
        /// <returns>문서번호</returns>
        public static string GetDocuNumber(string pageID, string yyyyMMdd, string employeeNo)
        {
            object[] inParams = new object[4] { Melralia.Common.Forms.Global.MainFrame.LoginInfo.CompanyCode, pageID, yyyyMMdd, employeeNo };
            object[] outParams;
           
            // The returned table is not used; the document number comes back as the first output
            // parameter.
            DBHelper.GetDataTable("UP_MA_CN_SIGN_GET_DOCUNO", inParams, out outParams);

            return outParams[0].ToString();
        }
        #endregion

        #region ▶ GetDecision 결재 결정 유무에 대한 정보
        /// <summary>
        /// 결재 결정 유무에 대한 정보
        /// </summary>
        public static bool GetDecision(string employeeNo, string module)
        {
            // The module name picks the column after non-identifier characters are stripped, so
            // "HR-1" reads SIGN_HR1.
            string strColumn = "SIGN_" + ChinaString.ToSqlIdentifier(module);

            string strSql;
            DataTable dt;

            strSql = "SELECT " + strColumn + " FROM MA_CN_SIGN " +
                     "WHERE CD_COMPANY = '" + ChinaString.ToSqlLiteral(MainFrame.LoginInfo.CompanyCode) + "' " +
                     "AND NO_EMP = '" + ChinaString.ToSqlLiteral(employeeNo) + "'";

            dt = DBHelper.GetDataTable(strSql);

            // Returns true only when a row exists and its value is exactly "002". With no row the
            // result is false, and with several rows only the first counts.
            return dt.Rows.Count > 0 && dt.Rows[0][strColumn].ToString() == "002" ? true : false;
        }
        #endregion


    }
}
