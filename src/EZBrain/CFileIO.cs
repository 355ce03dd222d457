using System;
using System.Data;
using System.IO;
using System.Text;
using EZCommon;
using EZdb;
using EZMisc;

namespace EZBrain
{
    /// <summary>
    /// Writes data to files.
    /// </summary>
    public class CFileIO
    {
        /// <summary>
        /// Writes the first table of a_ds as CSV (UTF-8, a line of column names, then a line per row).
        /// A value holding a comma, a quote or a line break is quoted, its quotes doubled.
        /// </summary>
        public bool DsToCsvFile(CInfoToken a_Token, CMdb a_mdb, string sFileName, DataSet a_ds)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                DataTable dt = a_ds.Tables[0];
                for (int i = 0; i < dt.Columns.Count; i++)
                    sb.Append((i > 0 ? "," : "") + CsvValue(dt.Columns[i].ColumnName));
                sb.Append("\r\n");
                foreach (DataRow dr in dt.Rows)
                {
                    for (int i = 0; i < dt.Columns.Count; i++)
                        sb.Append((i > 0 ? "," : "") + CsvValue(dr[i].ToString()));
                    sb.Append("\r\n");
                }
                File.WriteAllText(sFileName, sb.ToString(), new UTF8Encoding(true));
                return true;
            }
            catch (Exception e)
            {
                CLogger.LogErr("CFileIO.DsToCsvFile", e);
                return false;
            }
        }

        private static string CsvValue(string s)
        {
            if (s.IndexOfAny(new char[] { ',', '"', '\r', '\n' }) < 0)
                return s;
            return "\"" + s.Replace("\"", "\"\"") + "\"";
        }
    }
}
