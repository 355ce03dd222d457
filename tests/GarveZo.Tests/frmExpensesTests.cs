/*
 * Tests the expense-entry screen through its page, and the expense line class directly. Open
 * builds the screen and lets a callback seed the database before Show, so the first load reads
 * that data. It can also reopen an earlier screen's database to check what was saved. Row fields
 * are addressed as name;row. The helpers set a value and then raise the event the form listens
 * for: a click for grid dropdowns, a blur for amounts. Dialogs are answered by registering
 * CScreen.When or CScreen.Answer before the click that opens them, so a timer can answer them
 * while they are up.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace GarveZo.Tests
{
    /// <summary>
    /// frmExpenses as the start builds it (seed: types 1 electricity full, 2 phone partial 50% /
    /// VAT 50%, 3 furniture depreciation 10%; rooms 1~1~0 .. 1~3~0, 1~3~1, 1~3~2 "סוויטה 201 - סלון"; VAT 17%),
    /// and the rules of CExpenseLine.CalcLine.
    /// </summary>
    public class frmExpensesTests
    {
        // ---- the screen from the start ---------------------------------------------------

        private static CScreen Open(Action<CScreen> before = null, string sDbFile = null)
        {
            // Again reopens the database file of an earlier, disposed screen; that folder is only
            // removed once the test ends.
            CScreen s = sDbFile == null ? new CScreen("frmExpenses") : CScreen.Again(sDbFile, "frmExpenses");
            if (before != null)
                before(s);
            return s.Show();
        }

        private static HtmlElement El(CScreen s, string sId)
        {
            return s.Doc.GetElementById(sId);
        }

        private static string Val(CScreen s, string sId)
        {
            return El(s, sId).GetAttribute("value");
        }

        // A dropdown of the grid takes its choice on click, as the form listens.
        private static void Pick(CScreen s, string sId, string sValue)
        {
            El(s, sId).SetAttribute("value", sValue);
            // The 100 ms pump lets the click's handlers run before the next step.
            s.Click(sId, 100);
        }

        private static void Type(CScreen s, string sId, string sValue)
        {
            El(s, sId).SetAttribute("value", sValue);
            El(s, sId).RaiseEvent("onblur");
        }

        private static void EnterLine(CScreen s, int n, string sExpenseId, string sRoom, string sAmount)
        {
            // The type goes first and the amount last, so the amount's blur computes with the type
            // and room already set.
            Pick(s, "ddliExpenseId;" + n, sExpenseId);
            if (sRoom != null)
                Pick(s, "ddliRoomId;" + n, sRoom);
            Type(s, "tbcInputAmount;" + n, sAmount);
        }

        private static HtmlDocument DialogDoc(Form f)
        {
            WebBrowser wb = (WebBrowser)CScreen.FindControl(f, c => c is WebBrowser);
            // Waits up to five seconds for the dialog's page to have body content, then 100 ms
            // more for its load handlers.
            CScreen.Pump(() => wb.Document != null && wb.Document.Body != null && wb.Document.Body.InnerHtml.Length > 0, 5000);
            CScreen.Pump(() => false, 100);
            return wb.Document;
        }

        // Saves; answers the report window and gives back its text.
        private static string Save(CScreen s)
        {
            string sReport = null;
            // The report window is modal, so the answer is registered before the click. sReport
            // stays null if no report window shows.
            CScreen.When<EZResMgr.frmSimpleHtml>(f => true, f => { sReport = DialogDoc(f).Body.InnerText; f.Close(); });
            s.Click("btUpdate", 100);
            return sReport;
        }

        private static void AddLine(CScreen s, int iLineId, short iExpenseId, DateTime dtValue, decimal cInput, decimal cNet, decimal cVat, int iParentLineId = 0)
        {
            // Room and sub item are 0, dtValue doubles as dtCreated, and the net amount is also
            // written as cAmount.
            s.mdb.Execute("INSERT INTO tblExpenses (iItemId, iHPIndex, iLineId, iSubItemId, iRoomId, iParentLineId, iExpenseId, dtCreated, dtValue," +
                " cInputAmount, cAmountNoVat, cVat, cAmount, bHasChilds) VALUES (1, 0, @p0, 0, 0, @p1, @p2, @p3, @p3, @p4, @p5, @p6, @p5, 0)",
                iLineId, iParentLineId, iExpenseId, dtValue.ToString("yyyy-MM-dd"), cInput, cNet, cVat);
        }

        private static DataTable Lines(CScreen s)
        {
            // Ordered by line id, so Rows[0] is the first line written.
            return s.mdb.ds("SELECT * FROM tblExpenses ORDER BY iLineId").Tables[0];
        }

        [Fact]
        public void Open_ShowsTheMonthWithItsLinesAndLists()
        {
            DateTime dtNow = DateTime.Today;
            using (CScreen s = Open(x => AddLine(x, 1, 1, dtNow, 1170, 1000, 170)))
            {
                Assert.Equal(dtNow.Year.ToString(), Val(s, "ddlYear"));
                // The month list is zero-based, so in March its value is 2. The year list also
                // offers last year.
                Assert.Equal((dtNow.Month - 1).ToString(), Val(s, "ddlMonth"));
                Assert.Contains((dtNow.Year - 1).ToString(), El(s, "ddlYear").InnerText);
                Assert.Equal("1", Val(s, "ddliExpenseId;0"));
                Assert.Equal("1,170.00", Val(s, "tbcInputAmount;0"));
                // Totals show no decimals, while line fields show two.
                Assert.Equal("1,000", Val(s, "tbcSumAmount"));
                // A blank row follows the lines.
                Assert.Equal("", Val(s, "tbcInputAmount;1"));
            }
        }

        [Fact]
        public void Open_TwoMonthPeriodWhenTheItemAsks()
        {
            DateTime dtNow = DateTime.Today;
            // This is the start of the two-month pair that holds today. For April, (4 - 1) / 2 * 2
            // + 1 = 3, which is March.
            DateTime dtPairStart = new DateTime(dtNow.Year, (dtNow.Month - 1) / 2 * 2 + 1, 1);
            using (CScreen s = Open(x =>
            {
                x.mdb.SetParam(1, "EveryTwoMonth", "true");
                AddLine(x, 1, 1, dtPairStart, 100, 100, 0);
                AddLine(x, 2, 1, dtPairStart.AddMonths(1).AddDays(3), 200, 200, 0);
            }))
            {
                // This is the pair's zero-based index: for April, (4 + 1) / 2 - 1 = 1. In that
                // case both lines, 1 March and 4 April, fall in the pair, so the sum is 100 + 200.
                Assert.Equal(((dtNow.Month + 1) / 2 - 1).ToString(), Val(s, "ddlMonth"));
                Assert.Equal("300", Val(s, "tbcSumInputAmount"));
            }
        }

        [Fact]
        public void ChangePeriod_ReloadsTheLinesOfTheMonthOrYear()
        {
            using (CScreen s = Open(x => AddLine(x, 1, 1, new DateTime(2024, 3, 15), 500, 500, 0)))
            {
                // The year is set first, then month 2, which is March in the zero-based list. The
                // line dated 15 March 2024 shows, and April (3) is empty.
                El(s, "ddlYear").SetAttribute("value", "2024");
                El(s, "ddlYear").RaiseEvent("onchange");
                El(s, "ddlMonth").SetAttribute("value", "2");
                El(s, "ddlMonth").RaiseEvent("onchange");
                Assert.Equal("500.00", Val(s, "tbcInputAmount;0"));
                El(s, "ddlMonth").SetAttribute("value", "3");
                El(s, "ddlMonth").RaiseEvent("onchange");
                Assert.Equal("", Val(s, "tbcInputAmount;0"));
                // 12: the whole year.
                El(s, "ddlMonth").SetAttribute("value", "12");
                El(s, "ddlMonth").RaiseEvent("onchange");
                Assert.Equal("500.00", Val(s, "tbcInputAmount;0"));
            }
        }

        [Fact]
        public void EnterLines_ComputeNetVatAndTotals()
        {
            using (CScreen s = Open())
            {
                EnterLine(s, 0, "1", null, "1170");
                Assert.Equal("1,000.00", Val(s, "tbcAmountNoVat;0"));
                Assert.Equal("170.00", Val(s, "tbcVat;0"));
                // A line with no typed date takes today's.
                Assert.Equal(DateTime.Today.ToShortDateString(), Val(s, "tbdtValue;0"));
                // The second row was added by the first; partial 50%, VAT 50%.
                EnterLine(s, 1, "2", null, "1170");
                Assert.Equal("500.00", Val(s, "tbcAmount;1"));
                Assert.Equal("42.50", Val(s, "tbcVat;1"));
                Assert.Equal("1,500", Val(s, "tbcSumAmount"));
                // Net is 1000 + 500 = 1500. VAT is 170 + 42.50 = 212.50, shown rounded to 213.
                Assert.Equal("213", Val(s, "tbcSumVat"));
            }
        }

        [Fact]
        public void Save_WritesTheLineShowsTheReportAndTheLineIsThereAfterRestart()
        {
            string sDbFile;
            using (CScreen s = Open())
            {
                sDbFile = s.sDbFile;
                // The room value 1~3~2 is saved as sub item 3 and room 2.
                EnterLine(s, 0, "1", "1~3~2", "1170");
                string sReport = Save(s);
                Assert.True(s.form.IsDisposed || !s.form.Visible);
                Assert.Contains("חשמל", sReport);
                Assert.Contains("סוויטה 201 - סלון", sReport);
                Assert.Contains("1,000.00", sReport);
                DataRow dr = Lines(s).Rows[0];
                Assert.Equal(1, Lines(s).Rows.Count);
                Assert.Equal(new object[] { 3, (short)2, 1000m, 170m, 1000m },
                    new object[] { dr["iSubItemId"], dr["iRoomId"], Math.Round((decimal)dr["cAmountNoVat"], 2), Math.Round((decimal)dr["cVat"], 2), Math.Round((decimal)dr["cAmount"], 2) });
            }
            // The first screen is disposed, but its folder stays until the test ends, so the
            // reopened screen reads the saved line.
            using (CScreen s = Open(null, sDbFile))
            {
                Assert.Equal("1~3~2", Val(s, "ddliRoomId;0"));
                Assert.Equal("1,170.00", Val(s, "tbcInputAmount;0"));
                Assert.Equal("1,000.00", Val(s, "tbcAmount;0"));
            }
        }

        [Fact]
        public void Save_DepreciationLineWritesItsYears()
        {
            using (CScreen s = Open())
            {
                // Type 3 depreciates 10% a year: 11700 gross is 10000 net, split into a first part
                // on the parent and yearly child lines.
                EnterLine(s, 0, "3", null, "11700");
                Save(s);
                DataTable dt = Lines(s);
                DataRow drParent = dt.Rows[0];
                Assert.True((bool)drParent["bHasChilds"]);
                DataRow[] aChilds = dt.Rows.Cast<DataRow>().Where(dr => dr["iParentLineId"].Equals(drParent["iLineId"])).ToArray();
                // There are nine children when today is 1 January and the first part takes a full
                // 1000, and ten otherwise.
                Assert.True(aChilds.Length >= 9);
                Assert.All(aChilds, dr => Assert.Equal(1, ((DateTime)dr["dtValue"]).DayOfYear));
                // Parent and children together carry the whole 10000 net.
                Assert.Equal(10000m, Math.Round(dt.Rows.Cast<DataRow>().Sum(dr => (decimal)dr["cAmount"]), 2));
            }
        }

        [Fact]
        public void FindRoom_PutsThePickedRoomInTheRow()
        {
            using (CScreen s = Open())
            {
                CScreen.When<EZMiscForms.frmList>(f => true, f =>
                {
                    // The search word narrows the list. Its item ids use ^ where the grid's room
                    // values use ~, so lst;1^3^2 lands as 1~3~2.
                    CScreen.FindControl(f, c => c.Name == "tbFindWord").Text = "סלון";
                    DialogDoc(f).GetElementById("lst;1^3^2").InvokeMember("click");
                });
                s.Click("btFindiRoomId;0", 100);
                Assert.Equal("1~3~2", Val(s, "ddliRoomId;0"));
            }
        }

        [Fact]
        public void Remark_IsSavedWithTheLine()
        {
            string sDbFile;
            using (CScreen s = Open())
            {
                sDbFile = s.sDbFile;
                EnterLine(s, 0, "1", null, "100");
                CScreen.When<EZResMgr.Forms.Remark>(f => true, f =>
                {
                    CScreen.FindControl(f, c => c.Name == "tbRemark").Text = "חשבון חודשי";
                    f.DialogResult = DialogResult.OK;
                });
                s.Click("btRemark;0", 100);
                // A line with a remark shows the orange button.
                Assert.Contains("btMoreOrange.png", El(s, "btRemark;0").GetAttribute("src"));
                Save(s);
            }
            // After the reopen, the remark comes back as the button's title.
            using (CScreen s = Open(null, sDbFile))
                Assert.Equal("חשבון חודשי", El(s, "btRemark;0").GetAttribute("title"));
        }

        [Fact]
        public void Repeat_CopiesTheLineToTheNextMonthsOnSave()
        {
            using (CScreen s = Open())
            {
                EnterLine(s, 0, "1", null, "1170");
                // An input of 2 asks for two copies; with the original, that makes three lines one
                // month apart.
                CScreen.When<EZMiscForms.SimpleInput>(f => true, f => { f.sInput_0 = "2"; f.DialogResult = DialogResult.OK; });
                s.Click("btCopy;0", 100);
                Save(s);
                DataTable dt = Lines(s);
                Assert.Equal(3, dt.Rows.Count);
                DateTime dt0 = (DateTime)dt.Rows[0]["dtValue"];
                Assert.Equal(new[] { dt0, dt0.AddMonths(1), dt0.AddMonths(2) }, dt.Rows.Cast<DataRow>().Select(dr => (DateTime)dr["dtValue"]).ToArray());
                // Each copy keeps the original's VAT of 170.
                Assert.All(dt.Rows.Cast<DataRow>(), dr => Assert.Equal(170m, Math.Round((decimal)dr["cVat"], 2)));
            }
        }

        [Fact]
        public void Delete_RemovesTheLineOnlyAfterYes()
        {
            using (CScreen s = Open(x => AddLine(x, 1, 1, DateTime.Today, 100, 100, 0)))
            {
                // Answer sets a one-shot timer, so each confirmation needs its own call before the
                // click. No leaves the line in place.
                CScreen.Answer(DialogResult.No);
                s.Click("btDel;0", 100);
                Assert.Equal(1, Lines(s).Rows.Count);
                CScreen.Answer(DialogResult.OK);
                s.Click("btDel;0", 100);
                Assert.Equal(0, Lines(s).Rows.Count);
                // With the line gone, the first row is the blank one.
                Assert.Equal("", Val(s, "tbcInputAmount;0"));
            }
        }

        [Fact]
        public void ExpensesTypes_NewTypeIsOfferedOnReturn()
        {
            using (CScreen s = Open())
            {
                CScreen.When<Forms.ExpensesTypes>(f => true, f =>
                {
                    HtmlDocument doc = DialogDoc(f);
                    // Row 3 is the blank row after the three seeded types.
                    doc.GetElementById("tbsDesc;3").SetAttribute("value", "ניקיון");
                    doc.GetElementById("tbsDesc;3").RaiseEvent("onblur");
                    doc.GetElementById("btUpdate").InvokeMember("click");
                });
                s.Click("btExpensesTypes", 100);
                // The new type is in the dropdown once the types dialog has returned.
                Assert.Contains("ניקיון", El(s, "ddliExpenseId;0").InnerText);
            }
        }

        [Fact]
        public void Cancel_ClosesTheScreen()
        {
            using (CScreen s = Open())
            {
                s.Click("btCancel", 100);
                Assert.True(s.form.IsDisposed || !s.form.Visible);
            }
        }

        // ---- the rules of CalcLine -------------------------------------------------------

        private static CExpenseLine Line(CScreen s, short iExpenseId, decimal cInput, DateTime dtValue)
        {
            // 17 is the VAT percent, as the 1170-to-1000 cases show.
            CExpenseLine l = new CExpenseLine(s.mdb, 17);
            l.iExpenseId = iExpenseId;
            l.dtValue = dtValue;
            // The amount is set last, and the tests read the results right after, with no separate
            // calculate call.
            l.cInputAmount = cInput;
            return l;
        }

        [Theory]
        // Full type, VAT fully reclaimed: 1170 gross gives net 1000 and VAT 170.
        [InlineData(1, 100, 1170, 1000, 170)]
        // Full type without VAT reclaim: the whole input is net, no VAT.
        [InlineData(1, 0, 1170, 1170, 0)]
        // Partial 50%, VAT 50%: half of 1170 = 585, net 500, VAT (585 - 500) * 50% = 42.5.
        [InlineData(2, 50, 1170, 500, 42.5)]
        public void CalcLine_PartialAndVatPartiality(short iExpenseId, int iVatPartiality, decimal cInput, decimal cNet, decimal cVat)
        {
            using (CScreen s = new CScreen())
            {
                // The type's VAT reclaim share is changed before the line is built from that type.
                s.mdb.Execute("UPDATE ExpensesTypes SET cVatPartiality = @p0 WHERE iExpenseId = @p1", iVatPartiality, iExpenseId);
                CExpenseLine l = Line(s, iExpenseId, cInput, new DateTime(2025, 3, 10));
                Assert.Equal(cNet, Math.Round(l.cAmountNoVat, 2));
                Assert.Equal(cVat, Math.Round(l.cVat, 2));
                Assert.Equal(cNet, Math.Round(l.cAmount, 2));
                Assert.False(l.bHasChild);
            }
        }

        [Fact]
        public void CalcLine_DepreciationSplitsOverYears()
        {
            using (CScreen s = new CScreen())
            {
                // 11700 gross, net 10000, 10% a year; value day 1 July 2025 = day 182 of 365.
                CExpenseLine l = Line(s, 3, 11700, new DateTime(2025, 7, 1));
                // 1 July is day 182, so the first year keeps 365 - 182 + 1 = 184 days: 184 / 365 *
                // 1000 ≈ 504.11.
                decimal cFirst = 184m / 365m * 1000m;
                Assert.True(l.bHasChild);
                Assert.Equal(10000m, Math.Round(l.cAmountNoVat, 2));
                Assert.Equal(Math.Round(cFirst, 2), Math.Round(l.cAmount, 2));
                CExpenseLine[] aChilds = l._lstChilds.lstExpenseLines.Cast<CExpenseLine>().ToArray();
                // Nine whole years of 1000, the tenth takes the rest; each on 1 January.
                Assert.Equal(10, aChilds.Length);
                Assert.All(aChilds.Take(9), c => Assert.Equal(1000m, Math.Round(c.cAmount, 2)));
                // The tenth child takes 1000 - 504.11 = 495.89, so all slices sum to 10000.
                Assert.Equal(Math.Round(1000m - cFirst, 2), Math.Round(aChilds[9].cAmount, 2));
                Assert.Equal(new DateTime(2026, 1, 1), aChilds[0].dtValue);
                Assert.Equal(new DateTime(2035, 1, 1), aChilds[9].dtValue);
                Assert.Equal(10000m, Math.Round(l.cAmount + aChilds.Sum(c => c.cAmount), 2));
                // A new date recalculates the parent alone: its children build no slices of their own.
                l.dtValue = new DateTime(2025, 7, 2);
                Assert.All(aChilds, c => Assert.Null(c._lstChilds));
                // Without a depreciation rate there are no yearly slices, and no hang.
                s.mdb.Execute("UPDATE ExpensesTypes SET cDepreciation = NULL WHERE iExpenseId = 3");
                // Runs on a task with a five-second wait, so a loop that never ends fails the test
                // instead of hanging it.
                Task<CExpenseLine> tLine = Task.Run(() => Line(s, 3, 11700, new DateTime(2025, 7, 1)));
                Assert.True(tLine.Wait(5000));
                Assert.Equal(0m, tLine.Result.cAmount);
            }
        }

        // ---- the rules of InsUpd and Delete ----------------------------------------------

        [Fact]
        public void InsUpd_EmptyNewLineWrittenOnceItHasAnAmount_AmountsWithAPoint_UnsavedLineDeletesNothing()
        {
            using (CScreen s = new CScreen())
            {
                AddLine(s, 1, 1, new DateTime(2025, 3, 1), 100, 100, 0);
                CultureInfo ciBefore = Thread.CurrentThread.CurrentCulture;
                // Under de-DE the comma is the decimal sign; the amount must still be stored as
                // 1170.5.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                try
                {
                    CExpenseLine l = new CExpenseLine(s.mdb, 17) { iItemId = 1 };
                    l.iExpenseId = 1;
                    l.dtValue = new DateTime(2025, 3, 10);
                    // Saved before its amount: nothing is written and the line stays new.
                    Assert.True(l.InsUpd());
                    Assert.Equal(1, Lines(s).Rows.Count);
                    l.cInputAmount = 1170.5m;
                    Assert.True(l.InsUpd());
                    Assert.Equal(1170.5m, (decimal)Lines(s).Rows[1]["cInputAmount"]);
                }
                finally
                {
                    // Restored so later tests on this thread keep their culture.
                    Thread.CurrentThread.CurrentCulture = ciBefore;
                }
                // A line never saved has no row to delete: Delete returns false and both rows
                // stay.
                Assert.False(new CExpenseLine(s.mdb, 17) { iItemId = 1 }.Delete());
                Assert.Equal(2, Lines(s).Rows.Count);
            }
        }
    }
}
