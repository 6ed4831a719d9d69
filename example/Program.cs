/*
 * Runs the library against a live database as an ERP page would. It first sets the connection
 * fields and the login that library calls read. It then inserts two MA_EXC rows and one
 * MA_N_BASEMENU row through SaveBulkInsert, and calls GetEnvSet, GetPageName and GetDocuNumber
 * with the keys just inserted. Last, it exports an Excel template to the path in the fourth
 * argument and prints each result.
 */
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;
using Melralia.Common.Forms.Global;
using Melralia.Common.Repository;
using Melralia.ERPU.China;

/// <summary>
/// The library's example: does the calling program's part (DB settings, login), then calls the library as an
/// ERP page would and prints each answer. Usage: Melralia.ERPU.China.Example.exe address port password excelFile
/// </summary>
class Program
{
    static void Main(string[] args)
    {
        // At least four arguments are needed; the first three feed the connection string that
        // DBHelper rebuilds on every call.
        ClientRepository.DBAddress = args[0];
        ClientRepository.DBPort = args[1];
        ClientRepository.DBPwd = args[2];
        ClientRepository.DatabaseCallType = "DIRECT";
        // CompanyCode here matches the CD_COMPANY value of the settings rows inserted below.
        MainFrame.LoginInfo = new LoginInfo { CompanyCode = "1000", UserID = "ADMIN" };

        string[] settingColumns = { "CD_COMPANY", "EXC_TITLE", "CD_EXC" };
        DataTable settings = Table(settingColumns, new object[] { "1000", "TP_SIGN", "002" }, new object[] { "1000", "TP_EXCEL", "001" });
        Console.WriteLine("SaveBulkInsert(MA_EXC, 2 rows): " + SaveBulk.SaveBulkInsert("MA_EXC", settings, settingColumns, settingColumns));

        string[] menuColumns = { "ID_MENU", "NM_KR", "NM_US", "NM_CH" };
        DataTable menus = Table(menuColumns, new object[] { "P_CN_SIGN", "결재 문서", "Sign document", "审批单" });
        Console.WriteLine("SaveBulkInsert(MA_N_BASEMENU, 1 row): " + SaveBulk.SaveBulkInsert("MA_N_BASEMENU", menus, menuColumns, menuColumns));

        Console.WriteLine("GetEnvSet(TP_SIGN): " + ChinaEnvSet.GetEnvSet("TP_SIGN"));
        Console.WriteLine("GetPageName(P_CN_SIGN, CH): " + Page.GetPageName("P_CN_SIGN", "CH"));
        // The date argument is eight digits, year then month then day.
        Console.WriteLine("GetDocuNumber(P_CN_SIGN): " + ChinaSign.GetDocuNumber("P_CN_SIGN", DateTime.Today.ToString("yyyyMMdd"), "E001"));

        DataTable template = Table(new[] { "CD_ITEM", "NM_ITEM", "QT_ITEM" }, new object[] { "A-01", "볼트", "10" });
        // GetFullPath resolves a relative path against the current directory before the export
        // uses it.
        using (SaveFileDialog saveFileDialog = new SaveFileDialog { FileName = Path.GetFullPath(args[3]) })
        {
            ChinaExcel.ExportExcelFormat(template, saveFileDialog, new[] { "CD_ITEM" });
            Console.WriteLine("ExportExcelFormat (CD_ITEM necessary): " + saveFileDialog.FileName);
        }
    }

    /// <summary>
    /// Builds an untyped table: every column added by name holds strings, and each row's values
    /// fill columns in order, so a row longer than the column list throws ArgumentException.
    /// </summary>
    static DataTable Table(string[] columns, params object[][] rows)
    {
        DataTable dt = new DataTable();
        foreach (string column in columns)
            dt.Columns.Add(column);
        foreach (object[] row in rows)
            dt.Rows.Add(row);
        return dt;
    }
}
