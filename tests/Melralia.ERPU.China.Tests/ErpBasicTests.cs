using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

// SaveFileDialog, MessageBox and ClientRepository are shared by the tests: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Melralia.ERPU.China.Tests
{
    public class ErpBasicTests
    {
        [Fact]
        public void GetPipes_CutsOnceAChunkReachesTheLength()
        {
            Assert.Equal(new[] { "AB|CD|", "EF|GH|", "I|" }, ChinaString.GetPipes("AB|CD||EF|GH|I", 5));
        }

        [Fact]
        public void GetString_TrimsAndUpperCases_NullAndDBNullGiveEmpty()
        {
            Assert.Equal("ABC", ChinaString.GetString("  abc "));
            Assert.Equal("", ChinaString.GetString(null));
            Assert.Equal("", ChinaString.GetString(DBNull.Value));
        }

        [Fact]
        public void GetDefaultBrowser_ReadsTheFileBesideTheProgram_ElseIExplore()
        {
            string file = Path.Combine(Application.StartupPath, "ChooseGwBrowser.xml");
            File.WriteAllText(file, "<ChooseGwBrowser><Browser>chrome.exe</Browser></ChooseGwBrowser>");
            try
            {
                Assert.Equal("chrome.exe", DefaultBrowser.GetDefaultBrowser());
            }
            finally
            {
                File.Delete(file);
            }
            Assert.Equal("IExplore.exe", DefaultBrowser.GetDefaultBrowser());
        }

        [Fact]
        public void ExportExcelFormat_WritesNamesAndValues_NecessaryColumnsYellowWithRedText()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("CD_ITEM");
            dt.Columns.Add("QT_ITEM", typeof(int));
            dt.Rows.Add("A-01", 12);
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xls");

            using (SaveFileDialog dialog = new SaveFileDialog { FileName = file })
                ChinaExcel.ExportExcelFormat(dt, dialog, new[] { "CD_ITEM" });

            XNamespace ss = "urn:schemas-microsoft-com:office:spreadsheet";
            XDocument doc = XDocument.Load(file);
            File.Delete(file);
            var cells = doc.Descendants(ss + "Cell").Select(cell =>
            {
                XElement style = doc.Descendants(ss + "Style").Single(s => (string)s.Attribute(ss + "ID") == (string)cell.Attribute(ss + "StyleID"));
                return new
                {
                    Text = cell.Value,
                    Back = (string)style.Element(ss + "Interior").Attribute(ss + "Color"),
                    Fore = (string)style.Element(ss + "Font").Attribute(ss + "Color"),
                    Font = (string)style.Element(ss + "Font").Attribute(ss + "Size") + (string)style.Element(ss + "Font").Attribute(ss + "Bold"),
                    Border = style.Element(ss + "Borders").Elements().Count()
                };
            }).ToList();

            Assert.Equal(new[] { "CD_ITEM", "QT_ITEM", "A-01", "12" }, cells.Select(c => c.Text));
            Assert.Equal(new[] { "#FFFF00", "#D3D3D3", "#FFFF00", "#D3D3D3" }, cells.Select(c => c.Back));
            Assert.Equal(new[] { "#FF0000", "#000000", "#FF0000", "#000000" }, cells.Select(c => c.Fore));
            Assert.All(cells, c => Assert.Equal("91", c.Font));
            Assert.All(cells, c => Assert.Equal(4, c.Border));
        }

        [Fact]
        public void ExportExcelFormat_OtherRowCount_ShowsMessageAndWritesNothing()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("CD_ITEM");
            dt.Rows.Add("A-01");
            dt.Rows.Add("A-02");
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xls");
            int shown = 0;

            using (Timer timer = new Timer { Interval = 300 })
            using (SaveFileDialog dialog = new SaveFileDialog { FileName = file })
            {
                timer.Tick += (sender, e) =>
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        shown++;
                        form.Close();
                    }
                };
                timer.Start();
                ChinaExcel.ExportExcelFormat(dt, dialog);
            }

            Assert.Equal(1, shown);
            Assert.False(File.Exists(file));
        }
    }
}
