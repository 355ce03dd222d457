/*
 * Tests drive the deposit screen through CScreen, acting on its HTML elements and then checking
 * the page and the database. Element ids carry the group and the row, as in chk;2;0;1: group 1
 * holds cash payment lines and group 2 holds cheques, each box's name is its payment line id, and
 * SumcAmount;group;0 shows the ticked total. After printing, the tests check DepositHeader and
 * DepositLines, the events raised and the form's DialogResult.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Xunit;

namespace GarveZo.Tests
{
    /// <summary>
    /// The bank deposit screen, started as "GarveZo.exe Deposit_Create" on the seed: a receipt
    /// paid with cash (line 101, 500) and two cheques (lines 102 and 103, 1200 and 800).
    /// </summary>
    public class Deposit_CreateTests
    {
        private static List<string> Events(CScreen s)
        {
            // Only events raised after subscribing are collected; the list fills as they fire, so
            // it is read after the clicks.
            List<string> lst = new List<string>();
            s.Token.GeneralEvent.Raised += (sEvent, sParams) => lst.Add(sEvent + ":" + sParams);
            return lst;
        }

        private static string Lines(CScreen s, int iDepositId)
        {
            // Answers the deposit's payment line ids in item 1, sorted and comma-joined, such as
            // "102,103".
            return System.Convert.ToString(s.mdb.Scalar("select group_concat(iInvoiceTenderLineId) from (select iInvoiceTenderLineId from DepositLines where iItemId = 1 and iDepositId = @p0 order by iInvoiceTenderLineId)", iDepositId));
        }

        [Fact]
        public void ListsLinesTicked_PostDatedChequeUnticked()
        {
            using (CScreen s = new CScreen("Deposit_Create"))
            {
                s.mdb.Execute("insert into InvoiceTender (iItemId, iInvoiceInternalKey, iLineId, iTenderId, cAmount, iCurrency, cExchangeRate, sDetails, dtValue) values (1, 100, 104, 2, 300, 0, 1, 'שיק 3003', @p0)", System.DateTime.Today.AddDays(30));
                s.Show();
                Assert.Equal("101", s.Doc.GetElementById("chk;1;0;0").GetAttribute("name"));
                Assert.Equal("True", s.Doc.GetElementById("chk;2;0;0").GetAttribute("checked"));
                Assert.Equal("True", s.Doc.GetElementById("chk;2;0;1").GetAttribute("checked"));
                Assert.Equal("104", s.Doc.GetElementById("chk;2;0;2").GetAttribute("name"));
                // The post-dated cheque is listed but not ticked, so the cheque total is 1200 +
                // 800 = 2000, without its 300.
                Assert.Equal("False", s.Doc.GetElementById("chk;2;0;2").GetAttribute("checked"));
                Assert.Equal("₪2,000.00", s.Doc.GetElementById("SumcAmount;2;0").InnerText);
                Assert.Equal("₪500.00", s.Doc.GetElementById("SumcAmount;1;0").InnerText);
            }
        }

        [Fact]
        public void TickAllAndOne_Sums()
        {
            using (CScreen s = new CScreen("Deposit_Create").Show())
            {
                // On a fully ticked group, the select-all box unticks every row, leaving a total
                // of 0.
                s.Click("chkAll;2;0");
                Assert.Equal("False", s.Doc.GetElementById("chk;2;0;0").GetAttribute("checked"));
                Assert.Equal("₪0.00", s.Doc.GetElementById("SumcAmount;2;0").InnerText);
                s.Click("chk;2;0;1");
                Assert.Equal("₪800.00", s.Doc.GetElementById("SumcAmount;2;0").InnerText);
            }
        }

        [Fact]
        public void DepositOfTheTickedCheques_GoneOnNextStart()
        {
            string sDbFile;
            using (CScreen s = new CScreen("Deposit_Create").Show())
            {
                List<string> lstEvents = Events(s);
                sDbFile = s.sDbFile;
                // Cash is left out, and both cheques are ticked again before printing.
                s.Click("chkAll;1;0");
                s.Click("chkAll;2;0");
                s.Click("chk;2;0;0");
                s.Click("chk;2;0;1");
                s.Click("btPrint");
                // This expects one deposit holding the two cheques, announced once by its id, with
                // the dialog closing with OK.
                Assert.Equal("1", s.mdb.ExecuteScaler("select count(*) from DepositHeader"));
                Assert.Equal("102,103", Lines(s, 1));
                Assert.Equal(new[] { "btShowDeposit:1" }, lstEvents);
                Assert.Equal(DialogResult.OK, s.form.DialogResult);
            }
            // Reopened on the same database file, the cash line is still offered while the
            // deposited cheques no longer appear.
            using (CScreen s = CScreen.Again(sDbFile, "Deposit_Create").Show())
            {
                Assert.NotNull(s.Doc.GetElementById("chk;1;0;0"));
                Assert.Null(s.Doc.GetElementById("chk;2;0;0"));
            }
        }

        [Fact]
        public void SeparateDeposits_CashThenCheques_OnlyWhenBothTicked()
        {
            using (CScreen s = new CScreen("Deposit_Create"))
            {
                // Cash in a currency whose id is above 3 goes into the cash deposit too.
                s.mdb.Execute("insert into Currencies (iItemId, iCurrencyId, sCurrencySymbol, sShortDesc, sDesc, cExchangeRate) values (1, 11, '£', 'GBP', 'GBP', 4.5)");
                // Adds cash (tender 1) of 50 in currency 11 at rate 4.5.
                s.mdb.Execute("insert into InvoiceTender (iItemId, iInvoiceInternalKey, iLineId, iTenderId, cAmount, iCurrency, cExchangeRate, sDetails) values (1, 100, 105, 1, 50, 11, 4.5, '')");
                s.Show();
                List<string> lstEvents = Events(s);
                // With separate deposits ticked and everything ticked, cash and cheques go to two
                // deposits, numbered 1 and 2 in that order, and the choice is kept as a parameter.
                s.Doc.GetElementById("bSeparateDeposits").SetAttribute("checked", "checked");
                s.Click("btPrint");
                Assert.Equal("101,105", Lines(s, 1));
                Assert.Equal("102,103", Lines(s, 2));
                // Both headers record user 1 as creator and updater, with the update date equal to
                // the deposit date.
                Assert.Equal("2", s.mdb.ExecuteScaler("select count(*) from DepositHeader where iCreatedBy = 1 and iUpdateBy = 1 and dtUpdate = dtDate"));
                Assert.Equal(new[] { "btShowDeposit:1", "btShowDeposit:2" }, lstEvents);
                Assert.Equal("True", s.mdb.GetParam("bSeparateDeposits"));
            }
            using (CScreen s = new CScreen("Deposit_Create"))
            {
                // Starting with the saved parameter ticks the box; with cash unticked, only one
                // deposit is made, of cheques, and it is numbered 1.
                s.mdb.SetParam("bSeparateDeposits", "True");
                s.Show();
                Assert.Equal("True", s.Doc.GetElementById("bSeparateDeposits").GetAttribute("checked"));
                s.Click("chkAll;1;0");
                s.Click("btPrint");
                Assert.Equal("1", s.mdb.ExecuteScaler("select count(*) from DepositHeader"));
                Assert.Equal("102,103", Lines(s, 1));
            }
        }

        [Fact]
        public void NothingTicked_NoDeposit_CloseCancels()
        {
            using (CScreen s = new CScreen("Deposit_Create").Show())
            {
                s.Click("chkAll;1;0");
                s.Click("chkAll;2;0");
                s.Click("btPrint");
                // Printing with nothing ticked writes no deposit, and closing afterwards leaves
                // the dialog cancelled.
                Assert.Equal("0", s.mdb.ExecuteScaler("select count(*) from DepositHeader"));
                s.Click("btClose");
                Assert.Equal(DialogResult.Cancel, s.form.DialogResult);
            }
        }
    }
}
