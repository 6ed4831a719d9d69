/*
 * Reads a browser executable name from ChooseGwBrowser.xml in the application's startup folder and
 * returns "IExplore.exe" when that file is absent.
 */
using System.Text;

using System.Windows.Forms;
using System.IO;
using System.Data;
using System.Xml;
using Melralia.Common.Forms.Global;


namespace Melralia.ERPU.China
{
    public class DefaultBrowser
    {
        private static string xmlFilePath = Path.Combine(Application.StartupPath, "ChooseGwBrowser.xml");
        private static FileInfo fileInfo;

        public static string GetDefaultBrowser() 
        {
            // fileInfo is rebuilt on each call, so the existence check reflects the disk at call
            // time.
            fileInfo = new FileInfo(xmlFilePath);

            if (fileInfo.Exists == false)
                return "IExplore.exe";

            DataSet dsXML = new DataSet();

            XmlReaderSettings settings = new XmlReaderSettings();
            // DTDs are ignored and no resolver is set, so the reader fetches no external
            // references.
            settings.DtdProcessing = DtdProcessing.Ignore;
            settings.XmlResolver = null;

            using (XmlReader reader = XmlReader.Create(xmlFilePath, settings))
            {
                dsXML.ReadXml(reader, XmlReadMode.InferSchema);
            }

            // The result is the first column of the first row of the first table the DataSet
            // infers from the XML.
            return D.GetString(dsXML.Tables[0].Rows[0][0]);
        }
    }
}
