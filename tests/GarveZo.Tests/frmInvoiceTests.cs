using System.Windows.Forms;
using Xunit;

namespace GarveZo.Tests
{
    /// <summary>
    /// The invoice screen, started as "GarveZo.exe frmInvoice [word numbers]" on the seed.
    /// </summary>
    public class frmInvoiceTests
    {
        private static string Value(CScreen s, string sId)
        {
            HtmlElement h = s.Doc.GetElementById(sId);
            return h == null ? null : h.GetAttribute("value");
        }

        private static void Type(CScreen s, string sId, string sValue)
        {
            s.Doc.GetElementById(sId).SetAttribute("value", sValue);
            s.Doc.GetElementById(sId).RaiseEvent("onblur");
        }

        /// <summary>
        /// Picks a dropdown's option: the screen reads a dropdown on its click.
        /// </summary>
        private static void Choose(CScreen s, string sId, string sValue)
        {
            s.Doc.GetElementById(sId).SetAttribute("value", sValue);
            s.Click(sId);
        }

        /// <summary>
        /// Item line n: a room of the seed, its description, quantity, unit price and discount.
        /// </summary>
        private static void Line(CScreen s, int n, string sDesc, string sQty, string sUnitPrice, string sDiscount)
        {
            // The list fills on the first click; choosing a room ticks the line.
            s.Click("ddliItemInternalKey;" + n);
            s.Doc.GetElementById("ddliItemInternalKey;" + n).SetAttribute("value", "1~1~" + (n + 1));
            s.Click("ddliItemInternalKey;" + n);
            Type(s, "tbsDesc;" + n, sDesc);
            Type(s, "tbiQty;" + n, sQty);
            Type(s, "tbcUnitPrice;" + n, sUnitPrice);
            Type(s, "tbcDiscount;" + n, sDiscount);
        }

        /// <summary>
        /// Payment row n: its method, then amount and currency.
        /// </summary>
        private static void Payment(CScreen s, int n, string sTenderId, string sAmount, string sCurrency)
        {
            Choose(s, "TenderId;" + n, sTenderId);
            Choose(s, "ddliTenderCurrency;" + n, sCurrency);
            Type(s, "TendercPrice;" + n, sAmount);
        }

        [Fact]
        public void Explore()
        {
            using (CScreen s = new CScreen("frmInvoice").Show())
            {
                Type(s, "tbsUserFullName", "ישראל ישראלי");
                Line(s, 0, "חדר 101", "2", "100", "10");
                Line(s, 1, "חדר 102", "1", "50", "0");
                Payment(s, 0, "1", "100", "0");
                Payment(s, 1, "2", "35", "1");
                // The cheque: bank, branch, account, number, date.
                string[] asCheque = { "12", "345", "678901", "1001", System.DateTime.Today.ToString("dd/MM/yyyy") };
                for (int k = 0; k < asCheque.Length; k++)
                    Type(s, "tbs;" + k + ";1", asCheque[k]);
                System.IO.File.WriteAllText("/tmp/x/page.htm", s.Doc.Body.OuterHtml);
                System.IO.File.WriteAllText("/tmp/x/dbg.txt", string.Join("|", Value(s, "tbcPriceAfterVat"), Value(s,"TendercPrice;0"), Value(s,"TenderId;1"), Value(s,"TendercPrice;1"), Value(s,"TendercPrice;2"), Value(s,"cTenderPriceTotal")));
                var lst = new System.Collections.Generic.List<string>();
                Timer t = new Timer { Interval = 50 };
                t.Tick += (o, e) => { foreach (Form f in Application.OpenForms) if (f is EZMiscForms.CMsg && f.Visible) { lst.Add(CScreen.FindControl(f, c => c is Label).Text); f.DialogResult = DialogResult.OK; } };
                t.Start();
                s.Click("btUpdate", 1500);
                t.Stop();
                System.IO.File.WriteAllText("/tmp/x/dbg2.txt", string.Join("|", s.mdb.ExecuteScaler("select group_concat(iInvoiceInternalKey||','||iInvoiceType||','||iInvoiceId||','||cAmount||','||iClientId) from InvoiceHeader where iInvoiceInternalKey = 309"), s.mdb.ExecuteScaler("select group_concat(iLineId||','||sDesc||','||iQty||','||cAmount||','||cVat||','||iCurrency, ';') from InvoiceLines where iInvoiceInternalKey = 309"), s.mdb.ExecuteScaler("select group_concat(iTenderId||','||cAmount||','||iCurrency||','||cExchangeRate||','||sDetails, ';') from InvoiceTender where iInvoiceInternalKey = 309"), string.Join(",", System.IO.Directory.GetFiles(s.Token.sDataDir)), s.form.DialogResult, string.Join(";", lst)));
            }
        }

        [Fact]
        public void Opens_WithBusinessName_LineZero_PaymentRowZero()
        {
            using (CScreen s = new CScreen("frmInvoice").Show())
            {
                Assert.Equal("מלון הים בע\"מ - 512345678", s.Doc.GetElementById("lblInvoiceBusinessName").InnerText);
                Assert.NotNull(s.Doc.GetElementById("tbsDesc;0"));
                Assert.NotNull(s.Doc.GetElementById("TenderId;0"));
                Assert.Equal("2", Value(s, "ddlInvoiceType"));
            }
        }
    }
}
