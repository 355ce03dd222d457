using System.Windows.Forms;
using Xunit;

namespace GarveZo.Tests
{
    /// <summary>
    /// The invoice screen on reservation orders of the seed: "frmInvoice order|client n".
    /// </summary>
    public class frmInvoice_OrdersTests
    {

        private static string Lines(CScreen s)
        {
            var lst = new System.Collections.Generic.List<string>();
            for (int i = 0; s.Value("tbsDesc;" + i) is string sDesc && sDesc != ""; i++)
                lst.Add(sDesc + "," + s.Value("tbcPrice;" + i));
            return string.Join(";", lst);
        }




        /// <summary>
        /// Pays the amount in cash and issues the document; the new document's key.
        /// </summary>
        private static string Issue(CScreen s, string sCash)
        {
            s.Choose("TenderId;0", "1");
            s.Type("TendercPrice;0", sCash);
            CScreen.Answering(DialogResult.OK, () => s.Click("btUpdate", 1500));
            return s.mdb.ExecuteScaler("select max(iInvoiceInternalKey) from InvoiceHeader");
        }


        [Fact]
        public void Order_OpensAsAReceipt_Balance_LinesOnInvoiceReceipt_JoinedToTheOrder_Paid()
        {
            CScreen s = new CScreen("frmInvoice", "order", "161");
            using (s)
            {
                // The order opens as a receipt, which asks plain receipt (1) or closing invoices.
                CScreen.Answering(DialogResult.OK, () => s.Show());
                Assert.Equal("1", s.Value("ddlInvoiceType"));
                Assert.Equal("משה אברהם", s.Value("tbsUserFullName"));
                Assert.Equal("1,020.00₪", s.Doc.GetElementById("lblReservationTotal").InnerHtml);
                Assert.Equal("1,020.00₪", s.Doc.GetElementById("tdBalance").InnerHtml);
                // An invoice-receipt brings back the two rooms and the extra, all ticked.
                s.Choose("ddlInvoiceType", "2");
                Assert.Equal("חדר 101,400.00;חדר 102,500.00;ארוחת בוקר,120.00", Lines(s));
                Assert.Equal("1,020.00", s.Value("tbcPrice"));
                string sKey = Issue(s, "1020");
                Assert.Equal("2,161,161,1020", s.mdb.ExecuteScaler("select iInvoiceType||','||iOrderId||','||iClientId||','||cAmount from InvoiceHeader where iInvoiceInternalKey = " + sKey));
                Assert.Equal("1020,1", s.mdb.ExecuteScaler("select cPaid||','||bPaid from Orders where iItemId = 1 and iOrderId = 161"));
            }
        }

        [Fact]
        public void Client_TwoUnpaidOrders_OneInvoiceForBoth_BothPaid()
        {
            CScreen s = new CScreen("frmInvoice", "client", "162");
            using (s)
            {
                CScreen.Answering(DialogResult.OK, () => s.Show());
                s.Choose("ddlInvoiceType", "2");
                Assert.Equal("הזמנה 162 - חדר 101,600.00;הזמנה 163 - חדר 102,350.00", Lines(s));
                string sKey = Issue(s, "950");
                Assert.Equal("0,162,950", s.mdb.ExecuteScaler("select iOrderId||','||iClientId||','||cAmount from InvoiceHeader where iInvoiceInternalKey = " + sKey));
                Assert.Equal("162:600:1;163:350:1", s.mdb.ExecuteScaler("select group_concat(iOrderId||':'||cPaid||':'||bPaid, ';') from Orders where iOrderId in (162, 163)"));
            }
        }

        [Theory]
        [InlineData(DialogResult.No, "283,1146", "סוויטה 201,900.00", "900")]
        [InlineData(DialogResult.OK, "283", "מקדמה,250.00", "250")]
        public void Order_DownPaymentOffered_DeclinedTheStay_AcceptedTheDeposit(DialogResult eAnswer, string sMsgs, string sLines, string sAmount)
        {
            CScreen s = new CScreen("frmInvoice", "order", "164");
            using (s)
            {
                Assert.Equal(string.Join(";", System.Linq.Enumerable.Select(sMsgs.Split(','), n => s.mdb.Msg(int.Parse(n), s.Token.eLang))),
                    CScreen.Answering(eAnswer, () => s.Show()));
                s.Choose("ddlInvoiceType", "2");
                Assert.Equal(sLines, Lines(s));
                string sKey = Issue(s, sAmount);
                Assert.Equal("164," + sAmount, s.mdb.ExecuteScaler("select iOrderId||','||cAmount from InvoiceHeader where iInvoiceInternalKey = " + sKey));
                Assert.Equal(sLines.Split(',')[0], s.mdb.ExecuteScaler("select group_concat(sDesc, ';') from InvoiceLines where iInvoiceInternalKey = " + sKey));
            }
        }

        [Fact]
        public void Order_EarlierReceiptListed_DeductedOnTheInvoice_JoinedToIt()
        {
            CScreen s = new CScreen("frmInvoice", "order", "165");
            using (s)
            {
                // The advance receipt 1999 (300) is listed ticked; the type becomes an
                // invoice-receipt (Msg 1149) with the "Invoice + Receipt" option added.
                Assert.Equal(s.mdb.Msg(1149, s.Token.eLang), CScreen.Answering(DialogResult.OK, () => s.Show()));
                Assert.Equal(new[] { "קזז קבלה 1999", "300.00", "True", "2" }, new[] { s.Doc.GetElementById("lblReciept;0").InnerText,
                    s.Value("tbcAdvance;0"), s.Doc.GetElementById("chkAdvance;0").GetAttribute("checked"), s.Value("ddlInvoiceType") });
                Assert.Contains("<option value=\"4\">חשבונית + קבלה</option>", s.Doc.GetElementById("ddlInvoiceType").OuterHtml);
                // An invoice deducts the ticked advance; issued, the receipt pays it.
                CScreen.Answering(DialogResult.OK, () => s.Choose("ddlInvoiceType", "0"));
                Assert.Equal("500.00", s.Value("tbcPrice"));
                CScreen.Answering(DialogResult.OK, () => s.Click("btUpdate", 1500));
                Assert.Equal("0,165,800", s.mdb.ExecuteScaler("select iInvoiceType||','||iOrderId||','||cAmount from InvoiceHeader where iInvoiceInternalKey = 309"));
                Assert.Equal("309:116", s.mdb.ExecuteScaler("select group_concat(iBaseInvInternalKey||':'||iInvInternalKey) from InvoiceJoin where iLineStatus = 1"));
            }
        }

        [Fact]
        public void ReceiptsOnly_DefaultReceipt_SuggestsThePriceLessWhatWasPaid()
        {
            CScreen s0 = new CScreen();
            s0.mdb.SetParam(1, "bRecieptsOnly", "True");
            s0.mdb.SetParam(1, "iDefaultInvoiceType", "1");
            using (CScreen s = CScreen.Again(s0.sDbFile, "frmInvoice", "order", "165").Show())
            {
                Assert.Equal("1", s.Value("ddlInvoiceType"));
                Assert.Equal(new[] { "800.00₪", "300.00₪", "500.00" }, new[] { s.Doc.GetElementById("lblReservationTotal").InnerHtml,
                    s.Doc.GetElementById("tbResBalance").InnerHtml, s.Value("TendercPrice;0") });
            }
        }
    }
}
