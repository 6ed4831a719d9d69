/*
 * Writes a one-row DataTable into a new Excel workbook through COM interop. Row 1 holds the column
 * names and row 2 holds the values. Columns named in necessaryColumns get a yellow fill with red
 * text; all other columns get light gray with black text. The three public overloads forward to
 * SetExportExcelFormat, which saves to the dialog's FileName, closes the workbook, ends Excel
 * processes that have no window title, and can then open the saved file. The dialog must already
 * hold a FileName.
 */
using System;
using System.Data;
using System.Drawing;

using Microsoft.Office;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;

namespace Melralia.ERPU.China
{
    public class ChinaExcel
    {

        #region ▶ ExportExcelFormat 엑셀파일로 내보내기
        /// <summary>
        /// Exports with no highlighted columns and does not open the file afterwards.
        /// </summary>
        public static void ExportExcelFormat(System.Data.DataTable dt, SaveFileDialog saveFileDialog)
        {
            try
            {
                SetExportExcelFormat(dt, saveFileDialog, null, false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region ▶ ExportExcelFormat 엑셀파일로 내보내기
        /// <summary>
        /// Highlights necessaryColumns but does not open the saved file.
        /// </summary>
        public static void ExportExcelFormat(System.Data.DataTable dt, SaveFileDialog saveFileDialog, string[] necessaryColumns)
        {
            try
            {
                SetExportExcelFormat(dt, saveFileDialog, necessaryColumns, false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region ▶ ExportExcelFormat 엑셀파일로 내보내기
        /// <summary>
        /// When excelStartup is true, the saved file is opened after the export finishes.
        /// </summary>
        public static void ExportExcelFormat(System.Data.DataTable dt, SaveFileDialog saveFileDialog, string[] necessaryColumns, bool excelStartup)
        {
            try
            {
                SetExportExcelFormat(dt, saveFileDialog, necessaryColumns, excelStartup);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region ▶ SetExportExcelFormat 엑셀파일로 내보내기
        private static void SetExportExcelFormat(System.Data.DataTable dt, SaveFileDialog saveFileDialog, string[] necessaryColumns, bool excelStartup)
        {
            try
            {
                // Zero rows or more than one row shows a message and writes no file, and the
                // method returns normally without throwing.
                if (dt.Rows.Count != 1)
                {
                    Melralia.Common.Forms.Global.MainFrame.ShowMessage("DataTable이 지정된 양식과 일치하지 않습니다.", "EK1");
                    return;
                }

                Microsoft.Office.Interop.Excel.Application xlApp = new Microsoft.Office.Interop.Excel.Application();

                // Missing.Value is passed for every optional COM parameter so that Excel uses its
                // own default.
                object misValue = System.Reflection.Missing.Value;

                Microsoft.Office.Interop.Excel.Workbook xlWorkBook = xlApp.Workbooks.Add(misValue);
                // Excel collections are 1-based, so index 1 is the first sheet of the new
                // workbook.
                Microsoft.Office.Interop.Excel.Worksheet xlWorkSheet = xlWorkBook.Worksheets[1];

                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    string columnName = dt.Columns[i].ColumnName;

                    Color backColor = Color.LightGray;
                    Color foreColor = Color.Black;

                    // Array.IndexOf compares strings exactly, so "QTY" in necessaryColumns does
                    // not highlight a column named "Qty".
                    if (necessaryColumns != null && Array.IndexOf(necessaryColumns, columnName) >= 0)
                    {
                        backColor = Color.Yellow;
                        foreColor = Color.Red;
                    }

                    // Sheet columns are 1-based: DataTable column 0 goes to A1 and A2, and column
                    // 1 goes to B1 and B2.
                    xlWorkSheet.Cells[1, i + 1] = columnName;
                    // Row 0 exists because of the row-count check above.
                    xlWorkSheet.Cells[2, i + 1] = dt.Rows[0][columnName];

                    ((Range)xlWorkSheet.Cells[1, i + 1]).Interior.Color = backColor;
                    ((Range)xlWorkSheet.Cells[2, i + 1]).Interior.Color = backColor;

                    ((Range)xlWorkSheet.Cells[1, i + 1]).Borders.LineStyle = XlLineStyle.xlContinuous;
                    ((Range)xlWorkSheet.Cells[1, i + 1]).Borders.Color = Color.Black;
                    ((Range)xlWorkSheet.Cells[2, i + 1]).Borders.LineStyle = XlLineStyle.xlContinuous;
                    ((Range)xlWorkSheet.Cells[2, i + 1]).Borders.Color = Color.Black;
                    ((Range)xlWorkSheet.Cells[1, i + 1]).Style.Font.Size = 9;
                    ((Range)xlWorkSheet.Cells[2, i + 1]).Style.Font.Size = 9;


                    ((Range)xlWorkSheet.Cells[1, i + 1]).Font.Color = foreColor;
                    ((Range)xlWorkSheet.Cells[2, i + 1]).Font.Color = foreColor;

                    ((Range)xlWorkSheet.Cells[1, i + 1]).Font.Bold = true;
                    ((Range)xlWorkSheet.Cells[2, i + 1]).Font.Bold = true;
                }

                // The file is written in xlWorkbookNormal format to the dialog's path, whatever
                // extension that path has.
                xlWorkBook.SaveAs(saveFileDialog.FileName, XlFileFormat.xlWorkbookNormal, misValue, misValue, misValue, misValue, XlSaveAsAccessMode.xlNoChange, misValue, misValue, misValue, misValue, misValue);

                // Close(false) skips the save prompt; the workbook is already on disk.
                xlWorkBook.Close(false, misValue, misValue);

                // Excel이 닫히지 않아 공백화면으로 남겨지는 경우 강제종료
                System.Diagnostics.Process[] procs = System.Diagnostics.Process.GetProcessesByName("EXCEL");
                foreach (System.Diagnostics.Process p in procs)
                {
                    if (p.MainWindowTitle.Length == 0)
                        p.Kill();
                }

                // Starting a process with a file path opens the file with the program associated
                // with its extension.
                if (excelStartup)
                    System.Diagnostics.Process.Start(saveFileDialog.FileName);

            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
        #endregion

    }
}
