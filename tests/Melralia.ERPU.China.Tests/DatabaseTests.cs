using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Melralia.Common.Forms.Global;
using Melralia.Common.Repository;
using Xunit;

namespace Melralia.ERPU.China.Tests
{
    /// <summary>
    /// The calls that reach the database, against the SQL Server stand-in that stubs/start runs on 127.0.0.1:14330.
    /// </summary>
    public class DatabaseTests
    {
        public DatabaseTests()
        {
            ClientRepository.DBAddress = "127.0.0.1";
            ClientRepository.DBPort = "14330";
            ClientRepository.DBPwd = "neoe";
            ClientRepository.DatabaseCallType = "DIRECT";
            MainFrame.LoginInfo = new LoginInfo { CompanyCode = "1000", UserID = "TESTER" };
        }

        private static DataTable Table(params string[] columns)
        {
            DataTable dt = new DataTable();
            foreach (string column in columns)
                dt.Columns.Add(column);
            return dt;
        }

        private static string[] Columns(DataTable dt)
        {
            return dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray();
        }

        [Fact]
        public void GetEnvSet_GivesTheStoredCode_Else000()
        {
            DataTable dt = Table("CD_COMPANY", "EXC_TITLE", "CD_EXC");
            dt.Rows.Add("1000", "ENVSET", "002");
            Assert.True(SaveBulk.SaveBulkInsert("MA_EXC", dt, Columns(dt), Columns(dt)));

            Assert.Equal("002", ChinaEnvSet.GetEnvSet("ENVSET"));
            Assert.Equal("000", ChinaEnvSet.GetEnvSet("ENVSET_NONE"));
        }

        [Fact]
        public void GetEnvSetMenu_GivesTheStoredCode_Else000()
        {
            DBHelper.GetDataTable("INSERT INTO MA_EXC_MENU (CD_COMPANY, ID_MENU, CD_TITLE, CD_EXC) VALUES ('1000', 'P_MENU', 'MENUSET', '003')");

            Assert.Equal("003", ChinaEnvSet.GetEnvSetMenu("P_MENU", "MENUSET"));
            Assert.Equal("000", ChinaEnvSet.GetEnvSetMenu("P_MENU", "MENUSET_NONE"));
        }

        [Fact]
        public void GetPageName_GivesTheNameInTheLanguage_ElseEmpty()
        {
            DBHelper.GetDataTable("INSERT INTO MA_N_BASEMENU (ID_MENU, NM_KR, NM_US, NM_CH) VALUES ('P_PAGE', '결재', 'Sign', '审批')");

            Assert.Equal("审批", Page.GetPageName("P_PAGE", "CH"));
            Assert.Equal("", Page.GetPageName("P_PAGE_NONE", "CH"));
        }

        [Fact]
        public void GetDocuNumber_GivesTheNextNumberOfTheDay()
        {
            Assert.Equal("P_DOCU-20261211-001", ChinaSign.GetDocuNumber("P_DOCU", "20261211", "E001"));
            Assert.Equal("P_DOCU-20261211-002", ChinaSign.GetDocuNumber("P_DOCU", "20261211", "E002"));
        }

        [Fact]
        public void GetDecision_IsTrueOnlyFor002()
        {
            DBHelper.GetDataTable("INSERT INTO MA_CN_SIGN (CD_COMPANY, NO_EMP, SIGN_HR, SIGN_FI) VALUES ('1000', 'E_SIGN', '002', '001')");

            Assert.True(ChinaSign.GetDecision("E_SIGN", "HR"));
            Assert.False(ChinaSign.GetDecision("E_SIGN", "FI"));
            Assert.False(ChinaSign.GetDecision("E_NONE", "HR"));
        }

        [Fact]
        public void SaveBulkInsert_FalseForUnequalColumnsOrAFailingInsert_WhichLeavesNothing()
        {
            DataTable dt = Table("CD_COMPANY", "EXC_TITLE", "CD_EXC");
            dt.Rows.Add("1000", "INSERT_FAIL", "001");
            dt.Rows.Add("1000", "INSERT_FAIL", "002");

            Assert.False(SaveBulk.SaveBulkInsert("MA_EXC", dt, Columns(dt), new[] { "CD_COMPANY", "EXC_TITLE" }));
            Assert.False(SaveBulk.SaveBulkInsert("MA_EXC", dt, Columns(dt), Columns(dt)));
            Assert.Empty(DBHelper.GetDataTable("SELECT CD_EXC FROM MA_EXC WHERE EXC_TITLE = 'INSERT_FAIL'").Rows);
        }

        [Fact]
        public void SaveBulkInsert_SeveralTables_AllLandOrNone()
        {
            DataTable exc = Table("CD_COMPANY", "EXC_TITLE", "CD_EXC");
            exc.Rows.Add("1000", "TABLES", "001");
            DataTable menu = Table("CD_COMPANY", "ID_MENU", "CD_TITLE", "CD_EXC");
            menu.Rows.Add("1000", "P_TABLES", "TABLES", "002");
            object[] columns = { Columns(exc), Columns(menu) };

            Assert.True(SaveBulk.SaveBulkInsert(new[] { "MA_EXC", "MA_EXC_MENU" }, new[] { exc, menu }, columns, columns));
            Assert.Equal("001", ChinaEnvSet.GetEnvSet("TABLES"));
            Assert.Equal("002", ChinaEnvSet.GetEnvSetMenu("P_TABLES", "TABLES"));

            // the menu row is a duplicate key now: the new MA_EXC row is rolled back with it
            exc.Rows[0]["EXC_TITLE"] = "TABLES_AGAIN";
            Assert.False(SaveBulk.SaveBulkInsert(new[] { "MA_EXC", "MA_EXC_MENU" }, new[] { exc, menu }, columns, columns));
            Assert.Equal("000", ChinaEnvSet.GetEnvSet("TABLES_AGAIN"));
        }

        [Fact]
        public void SaveUseBulk_AppliesAddedModifiedAndDeletedRows_StampedFromTheLogin()
        {
            DataTable dt = Table("CD_COMPANY", "EXC_TITLE", "CD_EXC");
            dt.Rows.Add("1000", "USEBULK_A", "001");
            dt.Rows.Add("1000", "USEBULK_B", "001");
            Assert.True(SaveBulk.SaveBulkInsert("MA_EXC", dt, Columns(dt), Columns(dt)));
            dt.AcceptChanges();
            dt.Rows[0]["CD_EXC"] = "002";
            dt.Rows[1].Delete();
            dt.Rows.Add("9999", "USEBULK_C", "003");

            SaveBulkModelCollection models = new SaveBulkModelCollection();
            models.Add(new SaveBulkModel
            {
                TableName = "MA_EXC",
                SaveDataTable = dt,
                InsertTableColumns = new[] { "CD_COMPANY", "EXC_TITLE", "CD_EXC", "ID_INSERT", "DTS_INSERT" },
                UpdateTableColumns = new[] { "CD_COMPANY", "EXC_TITLE", "CD_EXC", "ID_UPDATE", "DTS_UPDATE" },
                UpdateTablePKColumns = new[] { "CD_COMPANY", "EXC_TITLE" },
                DeleteTablePKColumns = new[] { "CD_COMPANY", "EXC_TITLE" }
            });
            Assert.True(SaveBulk.SaveUseBulk(models));

            DataTable saved = DBHelper.GetDataTable("SELECT * FROM MA_EXC WHERE EXC_TITLE LIKE 'USEBULK%' ORDER BY EXC_TITLE");
            Assert.Equal(new[] { "1000,USEBULK_A,002", "1000,USEBULK_C,003" }, saved.Rows.Cast<DataRow>().Select(r => r["CD_COMPANY"] + "," + r["EXC_TITLE"] + "," + r["CD_EXC"]));
            Assert.Equal("TESTER", saved.Rows[0]["ID_UPDATE"]);
            Assert.Equal(14, D.GetString(saved.Rows[0]["DTS_UPDATE"]).Length);
            Assert.Equal("TESTER", saved.Rows[1]["ID_INSERT"]);
            Assert.Equal(14, D.GetString(saved.Rows[1]["DTS_INSERT"]).Length);
        }

        [Fact]
        public async Task SaveUseBulk_TwoClientsUpdatingAtOnce_NeitherWaitsForTheOther()
        {
            DBHelper.GetDataTable("INSERT INTO MA_EXC (CD_COMPANY, EXC_TITLE, CD_EXC) VALUES ('1000', 'CONCURRENT_LOCKED', '001'), ('1000', 'CONCURRENT_FREE', '001')");
            SaveBulkModelCollection Update(string title)
            {
                DataTable dt = Table("CD_COMPANY", "EXC_TITLE", "CD_EXC");
                dt.Rows.Add("1000", title, "001");
                dt.AcceptChanges();
                dt.Rows[0]["CD_EXC"] = "002";
                SaveBulkModelCollection models = new SaveBulkModelCollection();
                models.Add(new SaveBulkModel { TableName = "MA_EXC", SaveDataTable = dt, UpdateTableColumns = Columns(dt), UpdateTablePKColumns = new[] { "CD_COMPANY", "EXC_TITLE" } });
                return models;
            }

            using (SqlConnection other = new SqlConnection("Data Source=127.0.0.1,14330;Initial Catalog=NEOE;User ID=NEOE;Password=neoe"))
            {
                other.Open();
                SqlTransaction locking = other.BeginTransaction();
                new SqlCommand("UPDATE MA_EXC SET CD_EXC = '001' WHERE EXC_TITLE = 'CONCURRENT_LOCKED'", other, locking).ExecuteNonQuery();

                // the first save waits for the locked row, in the middle of its transaction (the stand-in's PostgreSQL shows it waiting)
                Task<bool> first = Task.Run(() => SaveBulk.SaveUseBulk(Update("CONCURRENT_LOCKED")));
                while (!first.IsCompleted && DBHelper.GetDataTable("SELECT 1 FROM pg_stat_activity WHERE wait_event_type = 'Lock'").Rows.Count == 0)
                    Thread.Sleep(50);
                Task<bool> second = Task.Run(() => SaveBulk.SaveUseBulk(Update("CONCURRENT_FREE")));
                bool secondDone = await Task.WhenAny(second, Task.Delay(5000)) == second;
                locking.Rollback();

                Assert.True(secondDone);
                Assert.True(await first && await second);
            }
            Assert.Equal(2, DBHelper.GetDataTable("SELECT 1 FROM MA_EXC WHERE EXC_TITLE IN ('CONCURRENT_LOCKED', 'CONCURRENT_FREE') AND CD_EXC = '002'").Rows.Count);
        }
    }
}
