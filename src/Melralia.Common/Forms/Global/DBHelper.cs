/*
 * Runs SQL on SQL Server against the NEOE catalog, building a new connection string from
 * ClientRepository's address, port and password on each call, so those fields must be set first.
 * One overload fills a DataTable from query text. The other calls a stored procedure, fills its
 * input parameters by position from an array, and returns the output parameter values in order.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Melralia.Common.Repository;

namespace Melralia.Common.Forms.Global
{
    #region ■ DBHelper Class ■

    /// <summary>
    /// DB 조회 : ClientRepository의 접속 정보로 SQL Server에 접근
    /// </summary>
    public class DBHelper
    {
        private static string ConnectionString
        {
            get
            {
                return "Data Source=" + ClientRepository.DBAddress + "," + ClientRepository.DBPort + ";Initial Catalog=NEOE;Persist Security Info=True;"
                    + "User ID=NEOE;Password=" + ClientRepository.DBPwd + ";";
            }
        }

        #region ◐ GetDataTable : 쿼리 조회
        /// <param name="query">조회 쿼리</param>
        /// <returns>조회 결과</returns>
        public static DataTable GetDataTable(string query)
        {
            DataTable dt = new DataTable();

            // The adapter opens and closes the connection itself, so no explicit Open is needed
            // here.
            using (SqlDataAdapter adapter = new SqlDataAdapter(query, ConnectionString))
            {
                adapter.Fill(dt);
            }

            return dt;
        }
        #endregion

        #region ◐ GetDataTable : 프로시저 실행
        /// <param name="procedure">프로시저명</param>
        /// <param name="inParams">입력 파라미터 값 (순서대로)</param>
        /// <param name="outParams">출력 파라미터 값 (순서대로)</param>
        /// <returns>조회 결과</returns>
        public static DataTable GetDataTable(string procedure, object[] inParams, out object[] outParams)
        {
            DataTable dt = new DataTable();
            List<object> outValues = new List<object>();

            using (SqlConnection connection = new SqlConnection(ConnectionString))
            using (SqlCommand command = new SqlCommand(procedure, connection))
            {
                command.CommandType = CommandType.StoredProcedure;
                // DeriveParameters queries the server for the procedure's parameter list, which
                // needs an open connection.
                connection.Open();
                SqlCommandBuilder.DeriveParameters(command);

                // Only Input parameters take values, in declared order, so InputOutput ones and
                // the return value stay unset. For (@a in, @b out, @c in) with inParams {1, 2}, @a
                // gets 1 and @c gets 2. Fewer values than inputs throws IndexOutOfRangeException,
                // and extra values are ignored.
                int i = 0;
                foreach (SqlParameter parameter in command.Parameters)
                {
                    if (parameter.Direction == ParameterDirection.Input)
                        parameter.Value = inParams[i++];
                }

                using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                {
                    adapter.Fill(dt);
                }

                // Output values are read only after Fill has consumed the results. The return
                // value parameter is skipped, so outParams holds just Output and InputOutput
                // values.
                foreach (SqlParameter parameter in command.Parameters)
                {
                    if (parameter.Direction == ParameterDirection.InputOutput || parameter.Direction == ParameterDirection.Output)
                        outValues.Add(parameter.Value);
                }
            }

            outParams = outValues.ToArray();
            return dt;
        }
        #endregion
    }
    #endregion
}
