using System.Windows.Forms;
using Xunit;

namespace GarveZo.Tests
{
    /// <summary>
    /// The invoice screen on reservation orders of the seed: "frmInvoice order|client n".
    /// </summary>
    public class frmInvoice_OrdersTests
    {
        private static string Value(CScreen s, string sId)
        {
            HtmlElement h = s.Doc.GetElementById(sId);
            return h == null ? null : h.GetAttribute("value");
        }

        private static string Lines(CScreen s)
        {
            var lst = new System.Collections.Generic.List<string>();
            for (int i = 0; Value(s, "tbsDesc;" + i) is string sDesc && sDesc != ""; i++)
                lst.Add(sDesc + "," + Value(s, "tbcPrice;" + i));
            return string.Join(";", lst);
        }

        private static void Type(CScreen s, string sId, string sValue)
        {
            s.Doc.GetElementById(sId).SetAttribute("value", sValue);
            s.Doc.GetElementById(sId).RaiseEvent("onblur");
        }

        private static void Choose(CScreen s, string sId, string sValue)
        {
            s.Doc.GetElementById(sId).SetAttribute("value", sValue);
            s.Click(sId);
        }

        /// <summary>
        /// Answers the messages with eAnswer while act runs; the messages' texts.
        /// </summary>
        private static string Answering(DialogResult eAnswer, System.Action act)
        {
            var lst = new System.Collections.Generic.List<string>();
            Timer t = new Timer { Interval = 50 };
            t.Tick += (o, e) =>
            {
                foreach (Form f in new System.Collections.Generic.List<Form>(System.Linq.Enumerable.OfType<Form>(Application.OpenForms)))
                    if (f is EZMiscForms.CMsg && f.Visible)
                    {
                        lst.Add(CScreen.FindControl(f, c => c is Label).Text);
                        f.DialogResult = eAnswer;
                    }
            };
            t.Start();
            act();
            t.Stop();
            return string.Join(";", lst);
        }

        /// <summary>
        /// Pays the amount in cash and issues the document; the new document's key.
        /// </summary>
        private static string Issue(CScreen s, string sCash)
        {
            Choose(s, "TenderId;0", "1");
            Type(s, "TendercPrice;0", sCash);
            Answering(DialogResult.OK, () => s.Click("btUpdate", 1500));
            return s.mdb.ExecuteScaler("select max(iInvoiceInternalKey) from InvoiceHeader");
        }

        private static string Row(CScreen s, string sSql)
        {
            return s.mdb.ExecuteScaler(sSql);
        }

        [Fact]
        public void Order_TwoRoomsAndExtra_LinesAndBalance_IssuedJoinedToTheOrder_Paid()
        {
            using (CScreen s = new CScreen("frmInvoice", "order", "161").Show())
            {
                Assert.Equal("חדר 101,400.00;חדר 102,500.00;ארוחת בוקר,120.00", Lines(s));
                Assert.Equal("משה אברהם", Value(s, "tbsUserFullName"));
                Assert.Equal("1,020.00₪", s.Doc.GetElementById("lblReservationTotal").InnerHtml);
                Assert.Equal("1,020.00₪", s.Doc.GetElementById("tdBalance").InnerHtml);
                Assert.Equal("1", Value(s, "ddlInvoiceType"));
                Choose(s, "ddlInvoiceType", "2");
                string sKey = Issue(s, "1020");
                Assert.Equal("161,161,1020", Row(s, "select iOrderId||','||iClientId||','||cAmount from InvoiceHeader where iInvoiceInternalKey = " + sKey));
                Assert.Equal("3", Row(s, "select count(*) from InvoiceLines where iInvoiceInternalKey = " + sKey));
                Assert.Equal("1020,1", Row(s, "select cPaid||','||bPaid from Orders where iItemId = 1 and iOrderId = 161"));
            }
        }

        [Fact]
        public void Client_TwoUnpaidOrders_OneInvoiceCoversBoth()
        {
            CScreen s = new CScreen("frmInvoice", "client", "162");
            using (s)
            {
                Assert.Equal("", Answering(DialogResult.OK, () => s.Show()));
                Assert.Equal("הזמנה 162 - חדר 101,600.00;הזמנה 163 - חדר 102,350.00", Lines(s));
                Choose(s, "ddlInvoiceType", "2");
                string sKey = Issue(s, "950");
                Assert.Equal("162,950", Row(s, "select iClientId||','||cAmount from InvoiceHeader where iInvoiceInternalKey = " + sKey));
                Assert.Equal("הזמנה 162 - חדר 101;הזמנה 163 - חדר 102", Row(s, "select group_concat(sDesc, ';') from InvoiceLines where iInvoiceInternalKey = " + sKey));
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
                    Answering(eAnswer, () => s.Show()));
                Assert.Equal(sLines, Lines(s));
                Choose(s, "ddlInvoiceType", "2");
                string sKey = Issue(s, sAmount);
                Assert.Equal("164," + sAmount, Row(s, "select iOrderId||','||cAmount from InvoiceHeader where iInvoiceInternalKey = " + sKey));
                Assert.Equal(sLines.Split(',')[0], Row(s, "select group_concat(sDesc, ';') from InvoiceLines where iInvoiceInternalKey = " + sKey));
            }
        }
    }
}
