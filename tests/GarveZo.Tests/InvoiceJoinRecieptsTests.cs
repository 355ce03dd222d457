/*
 * Drives the screen that links client 1's receipts and credits to its open invoices, and the
 * InvoiceSelection dialog the invoice screen opens. Key reads a checkbox's iInvoiceInternalKey and
 * gives null for an id not on the page, so a trailing null in an expected array checks that the
 * list ends there. Tests tick boxes with Click, read the total labels, confirm a link with a
 * preset answer and read InvoiceJoin, and catch the print event through Token.GeneralEvent.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using EZResMgr;
using Xunit;

namespace GarveZo.Tests
{
    /// <summary>
    /// Linking receipts to invoices, started as "GarveZo.exe InvoiceJoinReciepts 1" on the seed:
    /// client 1 has invoices 301 (1000) and 302 (500), receipt 303 (975), credit invoice 304 (-200),
    /// price offer 307 (1500) and quote 308 (300); client 2 has invoice 305 and receipt 306.
    /// </summary>
    public class InvoiceJoinRecieptsTests
    {
        private static string Key(CScreen s, string sId)
        {
            HtmlElement h = s.Doc.GetElementById(sId);
            return h == null ? null : h.GetAttribute("iInvoiceInternalKey");
        }

        [Fact]
        public void ListsTheClientsOpenInvoicesReceiptsAndCredits()
        {
            using (CScreen s = new CScreen("InvoiceJoinReciepts", "1").Show())
            {
                // Only 301, 302 and credit 304 are listed as invoices; 304 also appears among the
                // receipts, where its cAmount is 200, not -200.
                Assert.Equal(new[] { "301", "302", "304", null }, new[] { Key(s, "chkInvoice_0"), Key(s, "chkInvoice_1"), Key(s, "chkInvoice_2"), Key(s, "chkInvoice_3") });
                Assert.Equal(new[] { "303", "304", null }, new[] { Key(s, "chkReciept_0"), Key(s, "chkReciept_1"), Key(s, "chkReciept_2") });
                Assert.Equal("200", s.Doc.GetElementById("chkReciept_1").GetAttribute("cAmount"));
            }
        }

        [Fact]
        public void TickAndTickAll_Sums()
        {
            using (CScreen s = new CScreen("InvoiceJoinReciepts", "1").Show())
            {
                s.Click("chkInvoice_1");
                s.Click("chkReciept_0");
                Assert.Equal("500.00", s.Doc.GetElementById("lblTotalInvoices").InnerText);
                Assert.Equal("975.00", s.Doc.GetElementById("lblTotalReciepts").InnerText);
                // Ticking all invoices sums 1000 + 500 - 200 = 1,300.00, the credit counting as
                // negative.
                s.Click("chkAllInvoices");
                Assert.Equal("1,300.00", s.Doc.GetElementById("lblTotalInvoices").InnerText);
            }
        }

        [Fact]
        public void LinkTwoInvoicesToAReceipt_AfterTheQuestion_GoneOnNextStart()
        {
            string sDbFile;
            using (CScreen s = new CScreen("InvoiceJoinReciepts", "1").Show())
            {
                sDbFile = s.sDbFile;
                s.Click("chkInvoice_0");
                s.Click("chkInvoice_1");
                s.Click("chkReciept_0");
                // The answer is set before btOK because the link is made only once the screen's
                // question is answered.
                CScreen.Answer(DialogResult.OK);
                s.Click("btOK");
                // Ordered by iLineId, the rows give one base:receipt pair per ticked invoice, both
                // to receipt 303 and both with iLineStatus 1.
                Assert.Equal("301:303,302:303", s.mdb.ExecuteScaler("select group_concat(iBaseInvInternalKey || ':' || iInvInternalKey) from (select * from InvoiceJoin where iItemId = 1 and iLineStatus = 1 order by iLineId)"));
                Assert.Equal(DialogResult.OK, s.form.DialogResult);
            }
            using (CScreen s = CScreen.Again(sDbFile, "InvoiceJoinReciepts", "1").Show())
            {
                // On the next start 301, 302 and 303 are gone, leaving only credit 304 on both
                // sides.
                Assert.Equal("304", Key(s, "chkInvoice_0"));
                Assert.Equal("304", Key(s, "chkReciept_0"));
            }
        }

        [Fact]
        public void PrintRaisesTheEvent()
        {
            using (CScreen s = new CScreen("InvoiceJoinReciepts", "1").Show())
            {
                List<string> lst = new List<string>();
                s.Token.GeneralEvent.Raised += (sEvent, sParams) => lst.Add(sEvent + ":" + sParams);
                s.Click("btPrintInvoice2_0");
                Assert.Equal(new[] { "btPrintInvoice:1;303" }, lst);
            }
        }

        [Fact]
        public void InvoiceSelection_AsTheInvoiceScreenOpensIt_ReturnsTheTickedDocuments()
        {
            using (CScreen s = new CScreen())
            {
                // Built directly for client 1 in OpenInvoices mode and assigned to s.form before
                // Show; it lists only price offer 307 and quote 308.
                InvoiceSelection dlg = new InvoiceSelection(s.Token, s.mdb, s.Token.Item, 0, 1, eDlgInvoiceSelection_t.OpenInvoices);
                s.form = dlg;
                s.Show();
                Assert.Equal(new[] { "307", "308", null }, new[] { Key(s, "chk_0"), Key(s, "chk_1"), Key(s, "chk_2") });
                s.Click("chk_0");
                Assert.Equal("1,500.00", s.Doc.GetElementById("cAmount_0").InnerText);
                Assert.Equal("1,500.00", s.Doc.GetElementById("lblTotal").InnerText);
                s.Click("btOk");
                Assert.Equal(DialogResult.OK, dlg.DialogResult);
                CInvoice inv = (CInvoice)Assert.Single(dlg.lstInoices);
                // lstInoices holds exactly one CInvoice: key 307, amount 1500 as decimal, item id
                // 1 as short.
                Assert.Equal(new object[] { 307, 1500m, (short)1 }, new object[] { inv.iInvoiceInternalKey, inv.cAmount, inv.iItemId });
            }
        }
    }
}
