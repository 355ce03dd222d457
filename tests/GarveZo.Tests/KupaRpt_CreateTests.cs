/*
 * Checks the clerk's cash report screen. Db builds a database through a throwaway CScreen, and Add
 * writes one InvoiceHeader and one InvoiceTender row per payment. Start reopens that file with
 * CScreen.Again. A checkbox id such as "chk;2;0;0" starts with its line's tender id, and its name
 * attribute holds the tender line id. Tests tick lines and read sums, create a report and see its
 * lines left out next time, and call CData.sXmlKupaRpt directly to check how it groups rows.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using EZdb;
using Xunit;

namespace GarveZo.Tests
{
    public class KupaRpt_CreateTests
    {
        /// <summary>
        /// A database holding the clerk's payment lines (tender line ids 10, 20 cash, 30 cheque),
        /// one line older than three months (40) and one of another clerk (50).
        /// </summary>
        static string Db()
        {
            CScreen s = new CScreen();
            Add(s.mdb, 1, 1, 100m, 2, 1);
            Add(s.mdb, 2, 1, 50m, 1, 1);
            Add(s.mdb, 3, 2, 300m, 3, 1);
            Add(s.mdb, 4, 1, 70m, 120, 1);
            Add(s.mdb, 5, 1, 80m, 1, 2);
            return s.sDbFile;
        }

        static void Add(CMdb mdb, int iKey, int iTenderId, decimal cAmount, int iDaysAgo, int iClerkId)
        {
            mdb.Execute("INSERT INTO InvoiceHeader (iItemId, iInvoiceInternalKey, iInvoiceType, iInvoiceId, iHPIndex, iClerkId, dtCreated) VALUES (1, @p0, 1, @p0, 0, @p1, @p2)",
                iKey, iClerkId, DateTime.Now.AddDays(-iDaysAgo).ToString("yyyy-MM-dd HH:mm:ss"));
            mdb.Execute("INSERT INTO InvoiceTender (iItemId, iInvoiceInternalKey, iLineId, iTenderId, iCurrency, cAmount) VALUES (1, @p0, @p1, @p2, 0, @p3)",
                iKey, iKey * 10, iTenderId, cAmount);
        }

        static CScreen Start(string sDb)
        {
            return CScreen.Again(sDb, "KupaRpt_Create").Show();
        }

        static string Text(CScreen s, string sId)
        {
            return s.Doc.GetElementById(sId).InnerText;
        }

        [Fact]
        public void Start_lists_the_clerks_unreported_lines_of_three_months()
        {
            using (CScreen s = Start(Db()))
            {
                Assert.Equal("10", s.Doc.GetElementById("chk;1;0;0").GetAttribute("name"));
                Assert.Equal("20", s.Doc.GetElementById("chk;1;0;1").GetAttribute("name"));
                Assert.Equal("30", s.Doc.GetElementById("chk;2;0;0").GetAttribute("name"));
                Assert.Null(s.Doc.GetElementById("chk;1;0;2"));
            }
        }

        [Fact]
        public void Ticking_a_line_or_all_of_a_kind_sums_the_ticked()
        {
            using (CScreen s = Start(Db()))
            {
                s.Click("chk;1;0;1", 200);
                Assert.Equal("₪50.00", Text(s, "SumcAmount;1;0"));
                s.Click("chkAll;1;0", 200);
                Assert.Equal("₪150.00", Text(s, "SumcAmount;1;0"));
                Assert.Equal("₪0.00", Text(s, "SumcAmount;2;0"));
            }
        }

        [Fact]
        public void Create_stores_the_ticked_lines_and_the_next_start_omits_them()
        {
            string sDb = Db();
            using (CScreen s = Start(sDb))
            {
                string sEvent = null;
                s.Token.GeneralEvent.Raised += (e, a) => sEvent = e + "=" + a;
                s.Click("chk;1;0;0", 200);
                s.Click("chk;1;0;1", 200);
                // Set before btPrint because creating the report asks for confirmation first.
                CScreen.Answer(DialogResult.OK);
                s.Click("btPrint", 200);

                Assert.Equal(DialogResult.OK, s.form.DialogResult);
                Assert.Equal("btShowKupaRpt=1;1", sEvent);
                DataRow drHeader = s.mdb.ds("SELECT * FROM KupaRptHeader").Tables[0].Rows.Cast<DataRow>().Single();
                Assert.Equal(1, Convert.ToInt32(drHeader["iClerkId"]));
                Assert.True(Convert.ToBoolean(drHeader["bActive"]));
                Assert.Equal("10,20", s.mdb.ExecuteScaler("SELECT group_concat(iInvoiceTenderLineId) FROM (SELECT iInvoiceTenderLineId FROM KupaRptLines WHERE iKupaId = 1 ORDER BY 1)"));
            }
            using (CScreen s = Start(sDb))
            {
                Assert.Equal("30", s.Doc.GetElementById("chk;2;0;0").GetAttribute("name"));
                Assert.Null(s.Doc.GetElementById("chk;1;0;0"));
            }
        }

        [Fact]
        public void Create_stores_nothing_when_cancelled_or_nothing_is_ticked()
        {
            using (CScreen s = Start(Db()))
            {
                // The first btPrint has nothing ticked and stores nothing even with OK. The second
                // has the cheque ticked but Cancel answered, so the form stays open with
                // DialogResult.None and no header is written.
                CScreen.Answer(DialogResult.OK);
                s.Click("btPrint", 200);
                s.Click("chk;2;0;0", 200);
                CScreen.Answer(DialogResult.Cancel);
                s.Click("btPrint", 200);

                Assert.Equal(DialogResult.None, s.form.DialogResult);
                Assert.Equal(0, s.mdb.ExecuteIntScalar("SELECT count(*) FROM KupaRptHeader"));
            }
        }

        [Fact]
        public void Print_writes_the_page_to_the_data_folder_and_closes()
        {
            using (CScreen s = Start(Db()))
            {
                // One second back, so the filter below keeps only a file written by this click;
                // Single fails if none or several match.
                DateTime dtStart = DateTime.Now.AddSeconds(-1);
                s.Click("btPrint2", 200);

                string sFile = Directory.GetFiles(s.Token.sDataDir, "Print_KupaRpt_Create_*.htm").Single(f => File.GetLastWriteTime(f) >= dtStart);
                Assert.Contains("chk;2;0;0", File.ReadAllText(sFile));
                Assert.False(s.form.Visible);
            }
        }

        [Fact]
        public void Close_cancels()
        {
            using (CScreen s = Start(Db()))
            {
                s.Click("btClose", 200);
                Assert.Equal(DialogResult.Cancel, s.form.DialogResult);
            }
        }

        [Fact]
        public void sXmlKupaRpt_opens_a_Tender_per_change_of_currency_or_tender_and_restarts_the_line_counter()
        {
            // Columns are added without types, so every value is text; the rows' (currency,
            // tender) pairs are 0/1, 0/1, 1/1, 1/2, 0/1.
            CScreen s = new CScreen();
            DataTable t = new DataTable();
            foreach (string c in new[] { "iCurrency", "iTenderId", "sCurrencySymbol", "sCurrencyShortDesc", "iLineId", "iInvoiceType", "iInvoiceId", "cAmount", "dtCreated" })
                t.Columns.Add(c);
            int[][] rows = { new[] { 0, 1 }, new[] { 0, 1 }, new[] { 1, 1 }, new[] { 1, 2 }, new[] { 0, 1 } };
            for (int i = 0; i < rows.Length; i++)
                t.Rows.Add(rows[i][0], rows[i][1], "", "", i, 1, i, "5", "2024-01-02");
            DataSet ds = new DataSet();
            ds.Tables.Add(t);

            XmlDocument xml = new XmlDocument();
            xml.LoadXml(CData.sXmlKupaRpt(s.Token, s.mdb, ds, false, "R"));

            string[] tenders = xml.SelectNodes("/NewDataSet/Tender").Cast<XmlNode>()
                .Select(n => n["iCurrency"].InnerText + "/" + n["iTenderId"].InnerText + ":" + string.Join(",", n.SelectNodes("Table/iLineCounter").Cast<XmlNode>().Select(c => c.InnerText)))
                .ToArray();
            // A new Tender node opens at each change of the pair, giving four groups; the last 0/1
            // does not rejoin the first, and iLineCounter restarts at 0 in each.
            Assert.Equal(new[] { "0/1:0,1", "1/1:0", "1/2:0", "0/1:0" }, tenders);
            Assert.Equal("20240102", xml.SelectSingleNode("//Table/idtValue").InnerText);
        }
    }
}
