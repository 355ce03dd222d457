using System.Windows.Forms;
using Xunit;

namespace GarveZo.Tests
{
    /// <summary>
    /// The invoice screen's client (pick, find, create), exchange rates and touch-screen items.
    /// </summary>
    public class frmInvoice_ClientRatesItemsTests
    {
        private static string Value(CScreen s, string sId)
        {
            return s.Doc.GetElementById(sId).GetAttribute("value");
        }

        private static void Type(CScreen s, string sId, string sValue)
        {
            s.Doc.GetElementById(sId).SetAttribute("value", sValue);
            s.Doc.GetElementById(sId).RaiseEvent("onblur");
        }

        /// <summary>
        /// Types sText into the field key by key: the page's keypress handler hands the screen
        /// (window.external) each key before it takes effect.
        /// </summary>
        private static void Keys(CScreen s, string sId, string sText)
        {
            HtmlElement h = s.Doc.GetElementById(sId);
            foreach (char c in sText)
            {
                ((frmInvoice)s.form).On_KeyPress(sId, ((int)c).ToString());
                h.SetAttribute("value", h.GetAttribute("value") + c);
            }
        }

        [Fact]
        public void TypingPartOfAName_ListsTheClient_ChoosingFillsTheFieldsAndNoVat()
        {
            using (CScreen s = new CScreen("frmInvoice").Show())
            {
                Keys(s, "tbsUserFullName", "משה פ");
                Assert.Contains("משה פרץ", s.Doc.GetElementById("divLstUserNames").InnerText);
                Assert.DoesNotContain("שרה", s.Doc.GetElementById("divLstUserNames").InnerText);
                s.Click("lst;20");
                Assert.Equal("משה פרץ|04-6371234|moshe@example.com|012345678", Value(s, "tbsUserFullName") + "|" + Value(s, "tbsTel") + "|" + Value(s, "tbsEmail") + "|" + Value(s, "tbsID"));
                Assert.Equal("True", s.Doc.GetElementById("chkbNoVat").GetAttribute("checked"));
            }
        }

        /// <summary>
        /// Line 0: the seed's breakfast (an extra) at sUnitPrice in currency sCurrency.
        /// </summary>
        private static void Line(CScreen s, string sUnitPrice, string sCurrency)
        {
            s.Click("ddliItemInternalKey;0");
            s.Doc.GetElementById("ddliItemInternalKey;0").SetAttribute("value", "1~2~1");
            s.Click("ddliItemInternalKey;0");
            Type(s, "tbsDesc;0", "ארוחת בוקר");
            s.Doc.GetElementById("ddliLinesCurrency;0").SetAttribute("value", sCurrency);
            s.Click("ddliLinesCurrency;0");
            Type(s, "tbcUnitPrice;0", sUnitPrice);
        }

        [Fact]
        public void TypedRate_TotalsFollow()
        {
            using (CScreen s = new CScreen("frmInvoice").Show())
            {
                Line(s, "100", "1");
                Assert.Equal("370.00", Value(s, "tbcPriceAfterVat"));
                Type(s, "tbcExchangeRate;1", "4");
                Assert.Equal("400.00", Value(s, "tbcPriceAfterVat"));
            }
        }

        [Fact]
        public void AutoRates_FromTheBankFeedFile_TotalsFollow_AgainOnTheNextStart()
        {
            string sFeed = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "BankIsraelRates_" + System.Guid.NewGuid().ToString("N") + ".xml");
            System.IO.File.WriteAllText(sFeed, "<CURRENCIES><CURRENCY><UNIT>1</UNIT><CURRENCYCODE>USD</CURRENCYCODE><RATE>3.900</RATE></CURRENCY>" +
                "<CURRENCY><UNIT>100</UNIT><CURRENCYCODE>EUR</CURRENCYCODE><RATE>425.00</RATE></CURRENCY></CURRENCIES>");
            CScreen s = new CScreen("frmInvoice");
            EZMiscForms.CBankIsraelRates.sFeedFile = sFeed;
            using (s.Show())
            {
                Line(s, "100", "1");
                s.Click("chkbAutoRates", 600);
                Assert.Equal("3.900|4.25|390.00", Value(s, "tbcExchangeRate;1") + "|" + Value(s, "tbcExchangeRate;2") + "|" + Value(s, "tbcPriceAfterVat"));
            }
            s = CScreen.Again(s.sDbFile, "frmInvoice");
            EZMiscForms.CBankIsraelRates.sFeedFile = sFeed;
            using (s.Show())
            {
                Assert.Equal("True", s.Doc.GetElementById("chkbAutoRates").GetAttribute("checked"));
                Assert.Equal("3.900", Value(s, "tbcExchangeRate;1"));
            }
        }
    }
}
