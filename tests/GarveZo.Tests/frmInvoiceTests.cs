/*
 * Drives the invoice screen on the seed through CScreen. Line fills an item row and Payment a
 * payment row. Lines and Payments build a two-line document paid in shekel cash and a dollar
 * cheque, and OneRoomInvoice builds a single-room invoice with no payment. Documents are issued
 * with btUpdate inside CScreen.Answering, which answers OK to the screen's messages and returns
 * their text, "" when none came. Checks read InvoiceHeader, InvoiceLines and InvoiceTender at key
 * 309, the one after the seed's highest 308, and the printed Invoice_<key>.htm in the data folder;
 * CScreen.Again covers numbering, credits and stored settings.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace GarveZo.Tests
{
    /// <summary>
    /// The invoice screen, started as "GarveZo.exe frmInvoice [word numbers]" on the seed.
    /// </summary>
    public class frmInvoiceTests
    {



        /// <summary>
        /// Item line n: an item of the seed (item~1~room or item~2~extra), its description,
        /// quantity, unit price and discount.
        /// </summary>
        private static void Line(CScreen s, int n, string sKey, string sDesc, string sQty, string sUnitPrice, string sDiscount)
        {
            // The list fills on the first click; choosing an item ticks the line.
            s.Click("ddliItemInternalKey;" + n);
            s.Doc.GetElementById("ddliItemInternalKey;" + n).SetAttribute("value", sKey);
            s.Click("ddliItemInternalKey;" + n);
            s.Type("tbsDesc;" + n, sDesc);
            s.Type("tbiQty;" + n, sQty);
            s.Type("tbcUnitPrice;" + n, sUnitPrice);
            s.Type("tbcDiscount;" + n, sDiscount);
        }

        /// <summary>
        /// Payment row n: its method, then amount and currency.
        /// </summary>
        private static void Payment(CScreen s, int n, string sTenderId, string sAmount, string sCurrency)
        {
            // Method and currency first, amount last, so the typed amount replaces whatever sum
            // the screen puts into the row itself, such as the amount still due.
            s.Choose("TenderId;" + n, sTenderId);
            s.Choose("ddliTenderCurrency;" + n, sCurrency);
            s.Type("TendercPrice;" + n, sAmount);
        }

        /// <summary>
        /// A walk-in client and two lines: a room, 2 x 100 less 10%, and the reserve's ticket, 50
        /// with no VAT.
        /// </summary>
        private static void Lines(CScreen s)
        {
            s.Type("tbsUserFullName", "ישראל ישראלי");
            Line(s, 0, "1~1~1", "חדר 101", "2", "100", "10");
            Line(s, 1, "1~2~2", "כרטיס לשמורה", "1", "50", "0");
        }

        /// <summary>
        /// The payments: cash in shekels, a cheque in dollars with its bank details.
        /// </summary>
        private static void Payments(CScreen s, string sCash, string sChequeUsd)
        {
            Payment(s, 0, "1", sCash, "0");
            Payment(s, 1, "2", sChequeUsd, "1");
            // The cheque's five detail fields in payment row 1, tbs;0;1 to tbs;4;1, the last being
            // today's date as dd/MM/yyyy.
            string[] asCheque = { "12", "345", "678901", "1001", System.DateTime.Today.ToString("dd/MM/yyyy") };
            for (int k = 0; k < asCheque.Length; k++)
                s.Type("tbs;" + k + ";1", asCheque[k]);
        }

        private static void Document(CScreen s, string sCash, string sChequeUsd)
        {
            Lines(s);
            Payments(s, sCash, sChequeUsd);
        }

        [Fact]
        public void InvoiceReceipt_TwoLinesTwoPayments_Written_Printed_NextNumberOnNextStart()
        {
            string sDbFile;
            using (CScreen s = new CScreen("frmInvoice").Show())
            {
                sDbFile = s.sDbFile;
                // Set up before the click: the calendar the date button opens gets a fixed date
                // and closes with OK.
                CScreen.When<EZMiscForms.frmCalendar1>(f => true, f => { f.dt = new System.DateTime(2026, 1, 5); f.DialogResult = DialogResult.OK; });
                s.Click("btdtValue", 500);
                Lines(s);
                // The invoice-receipt's first payment row gets the amount due.
                Assert.Equal("230.00", s.Value("TendercPrice;0"));
                // The client's no-VAT box, then the room's own box (VAT again): the room keeps
                // its discount.
                s.Click("chkbNoVat");
                s.Click("chkNoVat;0");
                // Row 0 is 2 × 100 less 10% = 180.00, keeping its 10% discount; row 1 stays ticked
                // as no-VAT, while row 0, unticked again, carries VAT.
                Assert.Equal(new[] { "180.00", "10", "True", "False" }, new[] { s.Value("tbcPrice;0"), s.Value("tbcDiscount;0"),
                    s.Doc.GetElementById("chkNoVat;1").GetAttribute("checked"), s.Doc.GetElementById("chkNoVat;0").GetAttribute("checked") });
                // 100 paid in cash: the rest goes to the next row.
                s.Choose("TenderId;0", "1");
                s.Type("TendercPrice;0", "100");
                // After 100 cash in row 0, the remaining 230 - 100 = 130.00 is put into row 1.
                Assert.Equal("130.00", s.Value("TendercPrice;1"));
                Payments(s, "100", "35");
                Assert.Equal("230.00", s.Value("tbcPriceAfterVat"));
                // The dollar cheque counts at rate 3.7, 35 × 3.7 = 129.50, so 100 + 129.50 =
                // 229.50 is paid against 230.00 due; issuing still succeeds with no message.
                Assert.Equal("229.50", s.Value("cTenderPriceTotal"));
                Assert.Equal("", CScreen.Answering(DialogResult.OK, () => s.Click("btUpdate", 1500)));
                Assert.Equal(DialogResult.OK, s.form.DialogResult);
                // Stored as type 2, the type the screen opens with, number 2, amount 230, with the
                // typed name as a Clients row.
                Assert.Equal("2,2,230,ישראל ישראלי", s.mdb.ExecuteScaler("select iInvoiceType||','||iInvoiceId||','||cAmount||','||C.sFullName from InvoiceHeader H join Clients C on C.iClientId = H.iClientId where iInvoiceInternalKey = 309"));
                // VAT comes out of the room line only, at its stored rate 17: 180 × 17 / 117 =
                // 26.15; the ticket line has rate 0.
                Assert.Equal("2026-01-05,26.15,0,0,0,0,1", s.mdb.ExecuteScaler("select date(dtCreated)||','||round(cVat, 2)||','||cDiscount||','||bPriceWithNoVat||','||iAttribution||','||iCurrency||','||cExchangeRate from InvoiceHeader where iInvoiceInternalKey = 309"));
                // The line's cDiscount holds the money discount, 2 × 100 × 10% = 20, not the 10
                // percent typed.
                Assert.Equal("חדר 101,2,180,17,100,20;כרטיס לשמורה,1,50,0,50,0", s.mdb.ExecuteScaler("select group_concat(sDesc||','||iQty||','||cAmount||','||cVat||','||cUnitPrice||','||cDiscount, ';') from InvoiceLines where iInvoiceInternalKey = 309"));
                // The cheque is stored in shekels, 129.5, with currency 1 and rate 3.7; cash is
                // currency 0 at rate 1.
                Assert.Equal("1,100,0,1;2,129.5,1,3.7", s.mdb.ExecuteScaler("select group_concat(iTenderId||','||cAmount||','||iCurrency||','||cExchangeRate, ';') from InvoiceTender where iInvoiceInternalKey = 309"));
                // The printout: business name and HP number, type and number, date, client,
                // lines, VAT, total, the payments by their names and currencies.
                string sPrint = System.Text.RegularExpressions.Regex.Replace(System.IO.File.ReadAllText(System.IO.Path.Combine(s.Token.sDataDir, "Invoice_309.htm")), @"\s*<[^>]+>\s*", "|");
                // The regex turns each tag with its surrounding whitespace into "|", so "|חדר
                // 101||2||180.00|" checks description, quantity and price as neighbouring cells.
                foreach (string sShown in new[] { "מלון הים בע\"מ", "512345678", "חשבונית מס קבלה 2", "05/01/2026", "ישראל ישראלי", "|חדר 101||2||180.00|",
                    "|כרטיס לשמורה||1||50.00|", "מע\"מ: 26.15", "סה\"כ: 230.00", "|מזומן||ש\"ח||100.00|", "|צ'ק||דולר||35.00|" })
                    Assert.Contains(sShown, sPrint);
                // The print written on issue carries no copy mark.
                Assert.DoesNotContain("העתק", sPrint);
            }
            using (CScreen s = CScreen.Again(sDbFile, "frmInvoice").Show())
            {
                Document(s, "100", "35");
                CScreen.Answering(DialogResult.OK, () => s.Click("btUpdate", 1500));
                // The reopened screen issues key 310 as number 3, after the first document.
                Assert.Equal("3", s.mdb.ExecuteScaler("select iInvoiceId from InvoiceHeader where iInvoiceInternalKey = 310"));
            }
        }

        [Fact]
        public void Draft_PrintedMarked_NothingWritten()
        {
            using (CScreen s = new CScreen("frmInvoice").Show())
            {
                Document(s, "100", "35");
                // The draft goes to Invoice_0.htm and nothing is stored: the highest key is still
                // 308.
                CScreen.Answering(DialogResult.OK, () => s.Click("btPrintDraft", 1500));
                string sDraft = System.IO.File.ReadAllText(System.IO.Path.Combine(s.Token.sDataDir, "Invoice_0.htm"));
                Assert.Contains("טיוטה", sDraft);
                // A draft, not a copy, with the payment rows typed.
                Assert.DoesNotContain("העתק", sDraft);
                Assert.Contains("מזומן", sDraft);
                Assert.Contains("דולר", sDraft);
                Assert.Contains("חדר 101", sDraft);
                Assert.Equal("308", s.mdb.ExecuteScaler("select max(iInvoiceInternalKey) from InvoiceHeader"));
            }
        }

        [Fact]
        public void PaymentsOtherThanTheTotal_OrNoClient_RefusedWithTheirTexts_NothingWritten()
        {
            using (CScreen s = new CScreen("frmInvoice").Show())
            {
                Document(s, "100", "50");
                // 100 cash plus 50 dollars (185 at rate 3.7) makes 285 against 230 due, so issuing
                // is refused with this message.
                Assert.Equal("סכום התשלומים אינו שווה לסכום לתשלום", CScreen.Answering(DialogResult.OK, () => s.Click("btUpdate", 1500)));
                s.Type("tbsUserFullName", "");
                // The screen takes no second issue within 3 seconds of the last.
                CScreen.Pump(() => false, 3100);
                // With the name cleared, the refusal names the missing client; neither attempt
                // writes a header or closes the form.
                Assert.Equal("חובה - לקוח", CScreen.Answering(DialogResult.OK, () => s.Click("btUpdate", 1500)));
                Assert.Equal("308", s.mdb.ExecuteScaler("select max(iInvoiceInternalKey) from InvoiceHeader"));
                Assert.Equal(DialogResult.None, s.form.DialogResult);
            }
        }

        [Fact]
        public void InvoiceAndReceipt_EachIssuedOnce()
        {
            using (CScreen s = new CScreen("frmInvoice").Show())
            {
                OneRoomInvoice(s);
                Assert.Equal("", CScreen.Answering(DialogResult.OK, () => s.Click("btUpdate", 1500)));
                // Both documents get key 309 because each new CScreen starts on its own database.
                Assert.Equal("0,100,0", s.mdb.ExecuteScaler("select iInvoiceType||','||cAmount||','||(select count(*) from InvoiceTender T where T.iInvoiceInternalKey = H.iInvoiceInternalKey) from InvoiceHeader H where iInvoiceInternalKey = 309"));
            }
            using (CScreen s = new CScreen("frmInvoice").Show())
            {
                // A receipt asks plain receipt (1) or closing open invoices.
                CScreen.Answering(DialogResult.OK, () => s.Choose("ddlInvoiceType", "1"));
                s.Type("tbsUserFullName", "ישראל ישראלי");
                Payment(s, 0, "1", "70", "0");
                Assert.Equal("", CScreen.Answering(DialogResult.OK, () => s.Click("btUpdate", 1500)));
                Assert.Equal("1,70,1", s.mdb.ExecuteScaler("select iInvoiceType||','||cAmount||','||(select count(*) from InvoiceTender T where T.iInvoiceInternalKey = H.iInvoiceInternalKey) from InvoiceHeader H where iInvoiceInternalKey = 309"));
            }
        }

        [Fact]
        public void Date_Spoiler_Cpi_Cancel_Size()
        {
            string sDbFile;
            using (CScreen s = new CScreen("frmInvoice").Show())
            {
                sDbFile = s.sDbFile;
                CScreen.When<EZMiscForms.frmCalendar1>(f => true, f => { f.dt = new System.DateTime(2026, 1, 5); f.DialogResult = DialogResult.OK; });
                s.Click("btdtValue", 500);
                // The chosen date shows in tbsdtValue in the current culture's short date format.
                Assert.Equal(new System.DateTime(2026, 1, 5).ToShortDateString(), s.Value("tbsdtValue"));
                s.Click("btSpoiler;divClientMore");
                Assert.Equal("True", s.Doc.GetElementById("divClientMore").GetAttribute("Shown"));
                s.Click("btSpoiler;divClientMore");
                Assert.Equal("False", s.Doc.GetElementById("divClientMore").GetAttribute("Shown"));
                // Written to the param by hand; the next start is expected to open 900 wide from
                // it.
                s.mdb.SetParam("frmInvoiceSize", "900,640,10,20");
                // Typing a CPI stores it as cLastCPI, and after it the form is found disposed or
                // hidden.
                s.Type("tbcCPI", "104.5");
                Assert.Equal("104.5", s.mdb.GetParam("cLastCPI"));
                Assert.True(s.form.IsDisposed || !s.form.Visible);
            }
            using (CScreen s = CScreen.Again(sDbFile, "frmInvoice").Show())
            {
                Assert.Equal(900, s.form.Width);
                s.Click("btCancel", 300);
                Assert.Equal(DialogResult.Cancel, s.form.DialogResult);
            }
        }

        [Fact]
        public void PricesBeforeVat_VatAddedOnTop_Issued_StoredAsSuch_CreditInTheSameMode()
        {
            string sDbFile;
            using (CScreen s = new CScreen("frmInvoice").Show())
            {
                sDbFile = s.sDbFile;
                // Choosing 1 puts prices before VAT: the 100 room gets 17 added, 117.00 in all.
                s.Choose("ddlVatIncluded", "1");
                OneRoomInvoice(s);
                Assert.Equal("117.00", s.Value("tbcPriceAfterVat"));
                Assert.Equal("17.00", s.Value("tbcVat"));
                Assert.Equal("", CScreen.Answering(DialogResult.OK, () => s.Click("btUpdate", 1500)));
                // The line keeps its price as the screen shows it, before VAT.
                Assert.Equal("117,100,100,17,1", s.mdb.ExecuteScaler("select H.cAmount||','||L.cAmount||','||L.cUnitPrice||','||H.cVat||','||H.bPriceWithNoVat from InvoiceHeader H join InvoiceLines L on L.iInvoiceInternalKey = H.iInvoiceInternalKey where H.iInvoiceInternalKey = 309"));
                // Printed as the screen showed it: the line before VAT, then VAT and total.
                string sPrint = System.Text.RegularExpressions.Regex.Replace(System.IO.File.ReadAllText(System.IO.Path.Combine(s.Token.sDataDir, "Invoice_309.htm")), @"\s*<[^>]+>\s*", "|");
                foreach (string sShown in new[] { "|חדר 101||1||100.00|", "מע\"מ: 17.00", "סה\"כ: 117.00" })
                    Assert.Contains(sShown, sPrint);
            }
            // The extra arguments "credit" and "309" open the screen as a credit of invoice 309.
            using (CScreen s = CScreen.Again(sDbFile, "frmInvoice", "credit", "309").Show())
            {
                // The credit takes the invoice's prices-before-VAT mode from its header, its line's
                // unit price and price, and credits what the invoice billed.
                Assert.Equal(new[] { "1", "100.00", "100.00", "117.00" }, new[] { s.Value("ddlVatIncluded"), s.Value("tbcUnitPrice;0"), s.Value("tbcPrice;0"), s.Value("tbcPriceAfterVat") });
                Assert.Equal("", CScreen.Answering(DialogResult.OK, () => s.Click("btUpdate", 1500)));
                // The credit is type 3 with all amounts negated, keeping bPriceWithNoVat 1.
                Assert.Equal("3,-117,-100,-17,1", s.mdb.ExecuteScaler("select H.iInvoiceType||','||H.cAmount||','||L.cAmount||','||H.cVat||','||H.bPriceWithNoVat from InvoiceHeader H join InvoiceLines L on L.iInvoiceInternalKey = H.iInvoiceInternalKey where H.iInvoiceInternalKey = 310"));
            }
        }

        [Fact]
        public void CreditOfAnInvoiceReceipt_LinesKeepTheirDiscounts_TheBasesPaymentsRepaidWithTheirDetails()
        {
            string sDbFile;
            using (CScreen s = new CScreen("frmInvoice").Show())
            {
                sDbFile = s.sDbFile;
                s.Type("tbsUserFullName", "ישראל ישראלי");
                // Row 0 is 2 × 300 less 10% = 540 and row 1 is 2 × 50 = 100, 640 in all. It is
                // paid in one row by method 4, whose first two detail fields get 12 and 98765.
                Line(s, 0, "1~1~1", "חדר 101", "2", "300", "10");
                Line(s, 1, "1~2~2", "כרטיס לשמורה", "2", "50", "0");
                Payment(s, 0, "4", "640", "0");
                s.Type("tbs;0;0", "12");
                s.Type("tbs;1;0", "98765");
                Assert.Equal("", CScreen.Answering(DialogResult.OK, () => s.Click("btUpdate", 1500)));
            }
            using (CScreen s = CScreen.Again(sDbFile, "frmInvoice", "credit", "309").Show())
            {
                // The credit shows the same unit prices, quantities, discounts and prices; row 1's
                // zero discount shows as an empty field.
                Assert.Equal("300.00,2,10.00,540.00;50.00,2,,100.00", string.Join(";", new[] { 0, 1 }.Select(n => string.Join(",", new[] { "tbcUnitPrice;", "tbiQty;", "tbcDiscount;", "tbcPrice;" }.Select(sId => s.Value(sId + n))))));
                Assert.Equal("", CScreen.Answering(DialogResult.OK, () => s.Click("btUpdate", 1500)));
                Assert.Equal("3,-640", s.mdb.ExecuteScaler("select iInvoiceType||','||cAmount from InvoiceHeader where iInvoiceInternalKey = 310"));
                // Repaid as -640 by the same method, the details stored joined by ";".
                Assert.Equal("4,-640,12;98765", s.mdb.ExecuteScaler("select group_concat(iTenderId||','||cAmount||','||sDetails, ';') from InvoiceTender where iInvoiceInternalKey = 310"));
            }
        }

        /// <summary>
        /// An invoice (no payments) for a walk-in and one room at 100.
        /// </summary>
        private static void OneRoomInvoice(CScreen s)
        {
            s.Choose("ddlInvoiceType", "0");
            s.Type("tbsUserFullName", "ישראל ישראלי");
            Line(s, 0, "1~1~1", "חדר 101", "1", "100", "0");
        }

        [Fact]
        public void EarlierReceiptOfTheOrder_Reprinted_ThroughTheHostsEvent()
        {
            // Started with "order" and "165", the screen asks something while it starts, so Show
            // runs inside Answering.
            CScreen s = new CScreen("frmInvoice", "order", "165");
            using (s)
            {
                CScreen.Answering(DialogResult.OK, () => s.Show());
                string sEvent = null;
                s.Token.GeneralEvent.Raised += (sName, sParams) => sEvent = sName + " " + sParams;
                // Row 0's print button raises btPrintInvoice to the host with parameters 1;116.
                s.Click("btPrintInvoice;0");
                Assert.Equal("btPrintInvoice 1;116", sEvent);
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
                Assert.Equal("2", s.Value("ddlInvoiceType"));
            }
        }
    }
}
