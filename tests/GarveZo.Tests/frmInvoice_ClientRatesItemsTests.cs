using System.Windows.Forms;
using Xunit;

namespace GarveZo.Tests
{
    /// <summary>
    /// The invoice screen's client (pick, find, create), exchange rates and touch-screen items.
    /// </summary>
    public class frmInvoice_ClientRatesItemsTests
    {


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

        /// <summary>
        /// Line 0: the seed's breakfast (an extra) at sUnitPrice in currency sCurrency.
        /// </summary>
        private static void Line(CScreen s, string sUnitPrice, string sCurrency)
        {
            s.Click("ddliItemInternalKey;0");
            // Setting the attribute raises no page event, so the click on the next line is what
            // lets the screen act on the new item key.
            s.Doc.GetElementById("ddliItemInternalKey;0").SetAttribute("value", "1~2~1");
            s.Click("ddliItemInternalKey;0");
            s.Type("tbsDesc;0", "ארוחת בוקר");
            // Currency is set the same way: value first, then a click so the screen picks it up.
            s.Doc.GetElementById("ddliLinesCurrency;0").SetAttribute("value", sCurrency);
            s.Click("ddliLinesCurrency;0");
            s.Type("tbcUnitPrice;0", sUnitPrice);
        }

        [Fact]
        public void TypingPartOfAName_ListsTheClient_ChoosingFillsTheFieldsAndNoVat()
        {
            using (CScreen s = new CScreen("frmInvoice").Show())
            {
                Line(s, "117", "0");
                Assert.Equal("17.00", s.Value("tbcVat"));
                Keys(s, "tbsUserFullName", "משה פ");
                // Only the clients matching the typed partial name appear in the list, which is
                // why the other name is absent.
                Assert.Contains("משה פרץ", s.Doc.GetElementById("divLstUserNames").InnerText);
                Assert.DoesNotContain("שרה", s.Doc.GetElementById("divLstUserNames").InnerText);
                s.Click("lst;20");
                // Clicking the listed entry copies all four of the client's fields at once.
                Assert.Equal("משה פרץ|04-6371234|moshe@example.com|012345678", s.Value("tbsUserFullName") + "|" + s.Value("tbsTel") + "|" + s.Value("tbsEmail") + "|" + s.Value("tbsID"));
                // This client's no-VAT flag checks chkbNoVat and takes VAT from 17.00 to 0.00.
                Assert.Equal("True|0.00", s.Doc.GetElementById("chkbNoVat").GetAttribute("checked") + "|" + s.Value("tbcVat"));
            }
        }

        [Fact]
        public void TypedRate_TotalsFollow()
        {
            using (CScreen s = new CScreen("frmInvoice").Show())
            {
                Line(s, "100", "1");
                // Currency 1 at its default rate gives 100 × 3.7 = 370.00; typing rate 4 gives 100
                // × 4 = 400.00.
                Assert.Equal("370.00", s.Value("tbcPriceAfterVat"));
                s.Type("tbcExchangeRate;1", "4");
                Assert.Equal("400.00", s.Value("tbcPriceAfterVat"));
            }
        }

        [Fact]
        public void AutoRates_FromTheBankFeedFile_TotalsFollow_AgainOnTheNextStart()
        {
            CScreen s = new CScreen("frmInvoice");
            string sFeed = System.IO.Path.Combine(s.Token.sDataDir, "BankIsraelRates.xml");
            // Each rate is per UNIT, so EUR at 425.00 per 100 becomes 4.25 per unit, while USD
            // stays 3.900.
            System.IO.File.WriteAllText(sFeed, "<CURRENCIES><CURRENCY><UNIT>1</UNIT><CURRENCYCODE>USD</CURRENCYCODE><RATE>3.900</RATE></CURRENCY>" +
                "<CURRENCY><UNIT>100</UNIT><CURRENCYCODE>EUR</CURRENCYCODE><RATE>425.00</RATE></CURRENCY></CURRENCIES>");
            // sFeedFile is static, so it has to be set before Show for the screen to read this
            // file.
            EZMiscForms.CBankIsraelRates.sFeedFile = sFeed;
            using (s.Show())
            {
                Line(s, "100", "1");
                s.Click("chkbAutoRates", 600);
                Assert.Equal("3.900|4.25|390.00", s.Value("tbcExchangeRate;1") + "|" + s.Value("tbcExchangeRate;2") + "|" + s.Value("tbcPriceAfterVat"));
            }
            // The database file is reused, so the checked auto-rates box and the feed's rate must
            // both come back on the new screen.
            s = CScreen.Again(s.sDbFile, "frmInvoice");
            EZMiscForms.CBankIsraelRates.sFeedFile = sFeed;
            using (s.Show())
            {
                Assert.Equal("True", s.Doc.GetElementById("chkbAutoRates").GetAttribute("checked"));
                Assert.Equal("3.900", s.Value("tbcExchangeRate;1"));
            }
        }

        [Fact]
        public void TwoItemsOnTheTouchScreen_TwoPricedLines()
        {
            using (CScreen s = new CScreen("frmInvoice").Show())
            {
                // The handler fires when the cash register opens: two presses of Extra1 and one of
                // Extra2, then OK.
                CScreen.When<EZResMgr.Forms.CashRegister>(f => true, f =>
                {
                    foreach (string sButton in new[] { "btExtra1", "btExtra2", "btExtra1", "btOK" })
                        ((Button)f.Controls.Find(sButton, true)[0]).PerformClick();
                });
                // `?? ""` covers a null Style, which counts as shown.
                Assert.DoesNotContain("none", s.Doc.GetElementById("AddMultipleResAdds").Style ?? "");
                s.Click("btAddMultipleResAdds", 500);
                // Extra1 pressed twice becomes one line with quantity 2: 2 × 60.00 = 120.00.
                Assert.Equal("1~2~1|ארוחת בוקר|2|60.00|120.00", s.Value("ddliItemInternalKey;0") + "|" + s.Value("tbsDesc;0") + "|" + s.Value("tbiQty;0") + "|" + s.Value("tbcUnitPrice;0") + "|" + s.Value("tbcPrice;0"));
                Assert.Equal("1~2~2|כרטיס לשמורה|1|50.00|50.00", s.Value("ddliItemInternalKey;1") + "|" + s.Value("tbsDesc;1") + "|" + s.Value("tbiQty;1") + "|" + s.Value("tbcUnitPrice;1") + "|" + s.Value("tbcPrice;1"));
                // 120.00 + 50.00 = 170.00, and no VAT is added on top.
                Assert.Equal("170.00", s.Value("tbcPriceAfterVat"));
            }
        }

        [Fact]
        public void NewClientMadeInTheEditor_SavedWithTheDocument()
        {
            using (CScreen s = new CScreen("frmInvoice").Show())
            {
                // Read before the client exists, this is the id the editor's new client should
                // receive.
                string sNewId = s.mdb.ExecuteScaler("select max(iClientId) + 1 from Clients where iItemId = 1");
                CScreen.When<EZResMgr.frmEdtClient>(f => true, f =>
                {
                    f.Controls.Find("tbsFullName", true)[0].Text = "יוסי חדש";
                    ((Button)f.Controls.Find("btOK", true)[0]).PerformClick();
                });
                s.Click("btAddClient", 500);
                Assert.Equal("יוסי חדש", s.Value("tbsUserFullName"));
                Line(s, "100", "0");
                s.Type("tbsEmail", "yossi@example.com");
                s.Doc.GetElementById("TenderId;0").SetAttribute("value", "1");
                s.Click("TenderId;0");
                s.Type("TendercPrice;0", "100");
                s.Click("btUpdate", 1500);
                // Invoice key 309 is the one issued here; the header must point at the new client,
                // and the email typed afterwards must reach that client's row.
                Assert.Equal(sNewId + ",יוסי חדש,yossi@example.com", s.mdb.ExecuteScaler("select H.iClientId||','||C.sFullName||','||C.sEmailAdd from InvoiceHeader H join Clients C on C.iItemId = 1 and C.iClientId = H.iClientId where iInvoiceInternalKey = 309"));
                // Exactly one row proves that saving the document did not insert the client a
                // second time.
                Assert.Equal("1", s.mdb.ExecuteScaler("select count(*) from Clients where sFullName = 'יוסי חדש'"));
            }
        }

        [Fact]
        public void EnterOnTheName_PicksFromTheClientList_FillsTheFields()
        {
            using (CScreen s = new CScreen("frmInvoice").Show())
            {
                s.Doc.GetElementById("tbsUserFullName").SetAttribute("value", "פרץ");
                // The handler waits until the list's browser has loaded entry lst;21, then clicks
                // that entry.
                CScreen.When<EZMiscForms.frmList>(f => ((WebBrowser)CScreen.FindControl(f, c => c is WebBrowser)).Document?.GetElementById("lst;21") != null,
                    f => ((WebBrowser)CScreen.FindControl(f, c => c is WebBrowser)).Document.GetElementById("lst;21").InvokeMember("click"));
                // The page's Enter in the name box.
                ((frmInvoice)s.form).OnEnter_Click("tbsUserFullName");
                // The client picked this way has no no-VAT flag, so chkbNoVat stays unchecked.
                Assert.Equal("שרה פרץ|04-6371234|False", s.Value("tbsUserFullName") + "|" + s.Value("tbsTel") + "|" + s.Doc.GetElementById("chkbNoVat").GetAttribute("checked"));
            }
        }

        [Fact]
        public void TypedPhone_FillsItsClient_NextClientOfThatPhone()
        {
            using (CScreen s = new CScreen("frmInvoice").Show())
            {
                // A typed phone fills in the first client listed under that number.
                s.Type("tbsTel", "04-6371234");
                Assert.Equal("משה פרץ", s.Value("tbsUserFullName"));
                s.Click("btNextClientByTel");
                Assert.Equal("שרה פרץ", s.Value("tbsUserFullName"));
                // The next-client button goes through the clients sharing the phone and wraps back
                // to the first after the last.
                s.Click("btNextClientByTel");
                Assert.Equal("משה פרץ", s.Value("tbsUserFullName"));
            }
        }
    }
}
