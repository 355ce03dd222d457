/*
 * Drives the bills report screen end to end over one fixed data set. Start seeds one reservation
 * and four bills on order 10, opens the screen, and pumps until the body page holds its bills
 * table. Each test then works through two browser documents: the header holds the filters and
 * buttons, and the body holds the listed rows. Listed turns the body into a four-entry mask, one
 * entry per bill, so every test states its expected result as that mask. A dialog that a header
 * button opens is modal, so Answer must be armed before the click that opens it.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace GarveZo.Tests
{
    public class BillsRptTests
    {
        /// <summary>
        /// Read once, when the class is first used, so that the seeded bill dates and the expected
        /// date strings all come from the same day.
        /// </summary>
        static readonly DateTime dtToday = DateTime.Today;

        /// <summary>
        /// Bills 1 and 2 of type 1 today, bill 3 of type 1 ten days ago, bill 4 of type 2 today;
        /// all charged to order 10 (room 101).
        /// </summary>
        static CScreen Start()
        {
            CScreen s = new CScreen("BillsRpt");
            // This reservation gives order 10 a line, which is the single line
            // ReservationLink_OpensTheOrder counts on the order form.
            s.mdb.Execute("INSERT INTO Reservations (iItemId, iLineId, iOrderId, iLineType, iResLineId, iSubItemId, iLineStatus, iStatus, dtStart, dtEnd) VALUES (1, 1, 10, 0, 1, 1, 1, 1, @p0, @p0)", dtToday);
            // Bill 3 is dated ten days back, so it falls outside the period of today to today that
            // the first test expects on load. Bill 4 is of type 2, so the default type 1 leaves it
            // out.
            s.mdb.Execute("INSERT INTO bills (iItemId, iLineId, iBillId, iOrderId, dtBill, sDesc, cAmount) VALUES (1, 1, 1, 10, @p0, 'a', 100), (1, 2, 1, 10, @p0, 'b', 50), (1, 3, 1, 10, @p1, 'c', 70), (1, 4, 2, 10, @p0, 'd', 30)",
                dtToday.ToString("yyyy-MM-dd"), dtToday.AddDays(-10).ToString("yyyy-MM-dd"));
            s.Show();
            // Show only waits for the document to complete. This goes on pumping until tblBills
            // exists, for up to the default 10 s, so that the tests read a page that already has
            // the table.
            CScreen.Pump(() => Body(s).GetElementById("tblBills") != null);
            return s;
        }

        /// <summary>
        /// The document is fetched anew on each call, so it reflects any reload the report does
        /// after a filter change.
        /// </summary>
        static HtmlDocument Body(CScreen s)
        {
            return ((WebBrowser)CScreen.FindControl(s.form, c => c.Name == "webBrowser1")).Document;
        }

        static HtmlDocument Header(CScreen s)
        {
            return ((WebBrowser)CScreen.FindControl(s.form, c => c.Name == "webBrowser_Header")).Document;
        }

        static bool[] Listed(CScreen s)
        {
            // Entry i-1 is true when the row trBill;i exists. For example, { true, true, false,
            // false } means only bills 1 and 2 are listed.
            return Enumerable.Range(1, 4).Select(i => Body(s).GetElementById("trBill;" + i) != null).ToArray();
        }

        /// <summary>
        /// Runs act on the next form of type T that shows, then closes it with DialogResult.
        /// </summary>
        static void Answer<T>(Action<T> act, DialogResult eResult) where T : Form
        {
            // This only registers a timer. Its tick finds the shown dialog, runs act, and then
            // sets DialogResult, which closes the modal dialog and returns that result to the
            // click that opened it.
            CScreen.When<T>(f => true, f => { act(f); f.DialogResult = eResult; });
        }

        [Fact]
        public void Show_ListsTheTypesBillsOfThePeriod()
        {
            using (CScreen s = Start())
            {
                // Type 1 over today lists bills 1 and 2 only, so the total is 100 + 50 = 150.00.
                Assert.Equal(new[] { true, true, false, false }, Listed(s));
                Assert.Equal("150.00", Body(s).GetElementById("cTotal").InnerText);
                Assert.Contains(dtToday.ToShortDateString() + " - " + dtToday.ToShortDateString(), Body(s).GetElementById("lblRptName").InnerText);
            }
        }

        [Fact]
        public void BillTypeChange_ShowsThatTypesBills()
        {
            using (CScreen s = Start())
            {
                HtmlElement ddl = Header(s).GetElementById("ddlBillType");
                ddl.SetAttribute("value", "2");
                // Setting the value does not run the page's handler on its own, so onchange is
                // raised to rerun the report for type 2.
                ddl.RaiseEvent("onchange");
                Assert.Equal(new[] { false, false, false, true }, Listed(s));
            }
        }

        [Fact]
        public void PickDates_RerunsTheReportAndKeepsTheEndFromBeforeTheStart()
        {
            using (CScreen s = Start())
            {
                // Moving the start ten days back brings in bill 3, which is of type 1, next to
                // bills 1 and 2.
                Answer<EZMiscForms.frmCalendar1>(f => f.dt = dtToday.AddDays(-10), DialogResult.OK);
                Header(s).GetElementById("btdtStart").InvokeMember("click");
                Assert.Equal(dtToday.AddDays(-10).ToShortDateString(), Header(s).GetElementById("tbdtStart").GetAttribute("value"));
                Assert.Equal(new[] { true, true, true, false }, Listed(s));

                // With the end set to yesterday, bills 1 and 2, dated today, drop out, and only
                // bill 3 from ten days ago is left.
                Answer<EZMiscForms.frmCalendar1>(f => f.dt = dtToday.AddDays(-1), DialogResult.OK);
                Header(s).GetElementById("btdtEnd").InvokeMember("click");
                Assert.Equal(new[] { false, false, true, false }, Listed(s));

                // A start five days ahead lies after the current end. The assertion below checks
                // that the end field then takes the new start date.
                Answer<EZMiscForms.frmCalendar1>(f => f.dt = dtToday.AddDays(5), DialogResult.OK);
                Header(s).GetElementById("btdtStart").InvokeMember("click");
                Assert.Equal(dtToday.AddDays(5).ToShortDateString(), Header(s).GetElementById("tbdtEnd").GetAttribute("value"));
            }
        }

        [Fact]
        public void Print_WritesTheReportToTheDataFolder()
        {
            using (CScreen s = Start())
            {
                // One second of slack covers the time resolution of the file's write stamp. Single
                // fails if no printed file, or more than one, was written since then.
                DateTime dtBefore = DateTime.Now.AddSeconds(-1);
                Header(s).GetElementById("btPrint").InvokeMember("click");
                string sFile = Directory.GetFiles(s.Token.sDataDir, "Print_BillsRpt_*.htm").Single(f => File.GetLastWriteTime(f) >= dtBefore);
                Assert.Contains("trBill;2", File.ReadAllText(sFile));
            }
        }

        [Fact]
        public void ReservationLink_OpensTheOrder()
        {
            using (CScreen s = Start())
            {
                string sTitle = null;
                int iLines = -1;
                // The handler copies the title and the line count into locals, because the form is
                // closed with Cancel as soon as it returns.
                Answer<EZResMgr.frmOrder>(f => { sTitle = f.Text; iLines = ((ListView)f.Controls["lvLines"]).Items.Count; }, DialogResult.Cancel);
                Body(s).GetElementById("btEdtReservation;10").InvokeMember("click");
                Assert.EndsWith(" 10", sTitle);
                // The single line is the reservation Start put on order 10.
                Assert.Equal(1, iLines);
            }
        }

        [Fact]
        public void Cancel_AnswersCancel()
        {
            using (CScreen s = Start())
            {
                Header(s).GetElementById("btCancel").InvokeMember("click");
                Assert.Equal(DialogResult.Cancel, s.form.DialogResult);
            }
        }
    }
}
