/*
 * Tests the by-room income and expense report end to end. Start builds the screen with the
 * arguments 2024 and 3 and seeds the database before showing it, so the first page load reads that
 * data. The screen has two browsers: a header with the room filter and the print and exit buttons,
 * and a body with the report. Body and Header find them by control name. The last test calls the
 * report's XML builder directly, on a screen that has no form.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using EZdb;
using Xunit;

namespace GarveZo.Tests
{
    public class RptBySubItemTests
    {
        static readonly DateTime dtMarch = new DateTime(2024, 3, 1);

        /// <summary>
        /// March 2024: room 1 has a room-line invoice, room 2 an extra traced through Adds to its
        /// reservation and an expense, room 3 only an expense; February and April rows stay out.
        /// </summary>
        static void Seed(CMdb mdb)
        {
            mdb.Execute(@"INSERT INTO Reservations (iItemId, iLineId, iOrderId, iLineType, iResLineId, iSubItemId, iLineStatus, iStatus, dtStart, dtEnd) VALUES
                (1, 1, 10, 0, 1, 1, 1, 1, '2024-03-02', '2024-03-05'), (1, 2, 11, 0, 7, 2, 1, 1, '2024-03-08', '2024-03-10');
                INSERT INTO Adds (iItemId, iLineId, iOrderId, iLineType, iResLineId) VALUES (1, 5, 11, 0, 7);
                INSERT INTO InvoiceHeader (iItemId, iInvoiceInternalKey, iInvoiceId, iInvoiceType, iResItemId, iOrderId, dtCreated) VALUES
                (1, 1, 501, 0, 1, 10, '2024-03-05'), (1, 2, 502, 2, 1, 11, '2024-03-10'), (1, 3, 490, 0, 1, 10, '2024-02-20');
                INSERT INTO InvoiceLines (iItemId, iInvoiceInternalKey, iLineId, iRefType, iRefId, sDesc, iCurrency, cExchangeRate, cAmount, cVat) VALUES
                (1, 1, 1, 1, 1, 'לינה', 0, 1, 1170, 17), (1, 2, 1, 2, 5, 'ארוחה', 0, 1, 117, 17), (1, 3, 1, 1, 1, 'לינה', 0, 1, 500, 17);
                INSERT INTO tblExpenses (iItemId, iHPIndex, iLineId, iSubItemId, iRoomId, iParentLineId, iExpenseId, dtCreated, dtValue, cInputAmount, cAmountNoVat, cVat, cAmount, bHasChilds) VALUES
                (1, 0, 1, 2, 0, 0, 1, '2024-03-03', '2024-03-03', 234, 200, 34, 200, 0), (1, 0, 2, 3, 0, 0, 1, '2024-03-04', '2024-03-04', 117, 100, 17, 100, 0),
                (1, 0, 3, 3, 0, 0, 1, '2024-04-01', '2024-04-01', 50, 50, 0, 50, 0);");
        }

        static CScreen Start()
        {
            CScreen s = new CScreen("RptBySubItem", "2024", "3");
            // Seeding comes after Program.Start has made the database and before Show, so the
            // page's first load already holds these rows.
            Seed(s.mdb);
            s.Show();
            // Show only waits for the first DocumentCompleted, and the report label may come
            // later; this waits up to ten seconds for it.
            CScreen.Pump(() => Body(s).GetElementById("lblRptName") != null);
            return s;
        }

        static HtmlDocument Body(CScreen s)
        {
            // Found by name, because CScreen.Browser returns whichever WebBrowser it meets first.
            return ((WebBrowser)CScreen.FindControl(s.form, c => c.Name == "webBrowser1")).Document;
        }

        static HtmlDocument Header(CScreen s)
        {
            return ((WebBrowser)CScreen.FindControl(s.form, c => c.Name == "webBrowser_Header")).Document;
        }

        [Fact]
        public void Show_ListsEachRoomsIncomeAndExpensesOfTheMonth()
        {
            using (CScreen s = Start())
            {
                HtmlDocument doc = Body(s);
                Assert.Contains("2024", doc.GetElementById("lblRptName").InnerText);
                // Only invoice 501 counts for room 1. Invoice 490 of the same order is dated in
                // February, so room 1 has a single income row of 1,170.00.
                Assert.NotNull(doc.GetElementById("trIncome;1;1"));
                Assert.Null(doc.GetElementById("trIncome;1;2"));
                Assert.Equal("1,170.00", doc.GetElementById("cIncome;1").InnerText);
                Assert.NotNull(doc.GetElementById("trIncome;2;1"));
                Assert.NotNull(doc.GetElementById("trExpense;2;1"));
                Assert.Equal("100.00", doc.GetElementById("cIncomeNoVat;2").InnerText);
                Assert.Equal("-100.00", doc.GetElementById("cBalance;2").InnerText);
                // Room 3 totals only its 4 March expense of 100; the one of 50 dated 1 April stays
                // out.
                Assert.Equal("100.00", doc.GetElementById("cExpenses;3").InnerText);
                Assert.Null(doc.GetElementById("trExpense;3;3"));
            }
        }

        [Fact]
        public void RoomFilter_NarrowsTheReportToTheRoom()
        {
            using (CScreen s = Start())
            {
                HtmlElement ddl = Header(s).GetElementById("ddlSubItems");
                ddl.SetAttribute("value", "2");
                ddl.RaiseEvent("onchange");
                // Room 1's table leaving the body shows the filter has rebuilt the report.
                CScreen.Pump(() => Body(s).GetElementById("tblRoom;1") == null);
                Assert.NotNull(Body(s).GetElementById("tblRoom;2"));
                Assert.Null(Body(s).GetElementById("tblRoom;1"));
                Assert.Null(Body(s).GetElementById("tblRoom;3"));
            }
        }

        [Fact]
        public void Print_WritesTheReportToTheDataFolder()
        {
            using (CScreen s = Start())
            {
                // Going back one second allows for coarse file timestamps. Single then fails if no
                // print file, or more than one, was written since.
                DateTime dtBefore = DateTime.Now.AddSeconds(-1);
                Header(s).GetElementById("btPrint").InvokeMember("click");
                string sFile = Directory.GetFiles(s.Token.sDataDir, "Print_RptBySubItem_*.htm").Single(f => File.GetLastWriteTime(f) >= dtBefore);
                // The printed file carries the body's markup, so it holds the same row ids as the
                // screen.
                Assert.Contains("trExpense;2;1", File.ReadAllText(sFile));
            }
        }

        [Fact]
        public void Exit_ClosesTheScreen()
        {
            using (CScreen s = Start())
            {
                Header(s).GetElementById("btExit").InvokeMember("click");
                CScreen.Pump(() => s.form.IsDisposed, 2000);
                Assert.True(s.form.IsDisposed);
            }
        }

        [Fact]
        public void XmlRptBySubItem_MergesIncomeAndExpenseRoomsInOrder()
        {
            // With no arguments, Program.Start builds the database but no form, so the XML builder
            // is called directly.
            using (CScreen s = new CScreen())
            {
                Seed(s.mdb);
                // The ampersand checks that the XML is escaped, since LoadXml throws on a bare
                // one.
                s.mdb.Execute("UPDATE SubItems SET sName = 'חדר 101 & מרפסת' WHERE iSubItemId = 1");
                XmlDocument xd = new XmlDocument();
                // The period runs from 1 March to 1 April. The expense dated 1 April is left out
                // (room 3 keeps one expense), so the end bound is exclusive. The last argument 0
                // takes every room.
                xd.LoadXml(CLocalMdb.XmlRptBySubItem(false, s.mdb, 1, "RptInExRoom", "r", dtMarch, dtMarch.AddMonths(1), 0));
                XmlNodeList rooms = xd.SelectNodes("/NewDataSet/Room");
                Assert.Equal(new[] { "1", "2", "3" }, rooms.Cast<XmlNode>().Select(n => n["iSubItemId"].InnerText));
                // A room with income only keeps its name's ampersand; each income row has one date.
                Assert.Equal("חדר 101 & מרפסת", rooms[0]["sSubItemName"].InnerText);
                Assert.Single(rooms[1].SelectNodes("Income/Table/dtInvoice"));
                Assert.Equal("501", rooms[0].SelectSingleNode("Income/Table/iInvoiceId").InnerText);
                Assert.Null(rooms[0]["Expenses"]);
                Assert.Equal("502", rooms[1].SelectSingleNode("Income/Table/iInvoiceId").InnerText);
                Assert.Equal("1", rooms[1].SelectSingleNode("Expenses/Table/iLineId").InnerText);
                Assert.Null(rooms[2]["Income"]);
                Assert.Single(rooms[2].SelectNodes("Expenses/Table"));

                // With 2 as the last argument, only room 2 comes back.
                xd.LoadXml(CLocalMdb.XmlRptBySubItem(false, s.mdb, 1, "RptInExRoom", "r", dtMarch, dtMarch.AddMonths(1), 2));
                Assert.Equal("2", xd.SelectSingleNode("/NewDataSet/Room/iSubItemId").InnerText);
                Assert.Single(xd.SelectNodes("/NewDataSet/Room"));
            }
        }
    }
}
