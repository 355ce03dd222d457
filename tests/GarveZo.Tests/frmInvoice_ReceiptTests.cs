/*
 * Drives the invoice screen through receipts that close a client's open documents. It checks the
 * screen fields, the stored header and InvoiceJoin rows, and what later starts on the same
 * database file show. Each test opens a CScreen, calls Receipt to choose the receipt type while a
 * 50 ms timer answers the dialogs that open, then calls Issue to pay in cash and save, with a
 * second timer answering messages. Both helpers start their timer before the triggering action,
 * because the dialogs block that action until they are answered, and stop it afterwards. The
 * collected message texts come back joined by semicolons for the asserts.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace GarveZo.Tests
{
    /// <summary>
    /// A receipt on the invoice screen ("GarveZo.exe frmInvoice", a walk-in): the receipt type
    /// offers a regular receipt (Msg 149) or one closing the client's open documents (Msg 150),
    /// picks the client from the list and the documents in InvoiceSelection. In the seed client 1's
    /// open documents there are price offer 4001 (307, 1500) and quote 5001 (308, 300).
    /// </summary>
    public class frmInvoice_ReceiptTests
    {

        /// <summary>
        /// Looks up an element by id in the WebBrowser found on form f. It returns null when the
        /// browser has no document yet, so the timer's checks skip a dialog whose page hasn't
        /// loaded and retry on a later tick.
        /// </summary>
        private static HtmlElement Element(Form f, string sId)
        {
            HtmlDocument d = ((WebBrowser)CScreen.FindControl(f, c => c is WebBrowser)).Document;
            return d == null ? null : d.GetElementById(sId);
        }

        /// <summary>
        /// Chooses the receipt type answering the options with iOption (1: Msg 149, 2: Msg 150),
        /// picks client 1 from the list and ticks the dialog's rows asRows (none: OK with nothing
        /// ticked); other messages are answered OK. The messages' texts.
        /// </summary>
        private static string Receipt(CScreen s, int iOption, params string[] asRows)
        {
            var lst = new System.Collections.Generic.List<string>();
            // The timer ticks on the UI thread while Pump keeps messages flowing, so it can answer
            // the modal dialogs opened by the onchange handler; each tick handles every visible
            // form it finds.
            Timer t = new Timer { Interval = 50 };
            t.Tick += (o, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToList())
                    if (f is EZMiscForms.CMsg)
                    {
                        Label lbl = (Label)CScreen.FindControl(f, c => c is Label);
                        // A message whose label is hidden is the options prompt and is recorded as
                        // "options"; a message with a visible label records its text.
                        lst.Add(lbl.Visible ? lbl.Text : "options");
                        // A message with a visible label is always accepted; the options prompt
                        // gets OK for option 1 (Msg 149) and No for option 2 (Msg 150).
                        f.DialogResult = lbl.Visible || iOption == 1 ? DialogResult.OK : DialogResult.No;
                    }
                    else if (f is EZMiscForms.frmList && Element(f, "lst;1") != null)
                        Element(f, "lst;1").InvokeMember("click");
                    else if (f is InvoiceSelection && Element(f, "btOk") != null)
                    {
                        // The rows are ticked before OK so that the dialog returns them; with no
                        // rows given, OK returns nothing chosen.
                        foreach (string sRow in asRows)
                            Element(f, "chk_" + sRow).InvokeMember("click");
                        Element(f, "btOk").InvokeMember("click");
                    }
            };
            t.Start();
            // Setting the value fires no handler, so onchange is raised explicitly to start the
            // receipt flow.
            s.Doc.GetElementById("ddlInvoiceType").SetAttribute("value", "1");
            s.Doc.GetElementById("ddlInvoiceType").RaiseEvent("onchange");
            // Pumps for 1500 ms with no end condition, which gives the timer time to answer each
            // dialog in turn.
            CScreen.Pump(() => false, 1500);
            t.Stop();
            return string.Join(";", lst);
        }

        /// <summary>
        /// Pays row 0 in cash and issues the document answering every message OK; the messages' texts.
        /// </summary>
        private static string Issue(CScreen s)
        {
            // Puts tender 1 into row 0 before clicking it, so the row's click handler sees the
            // chosen tender.
            s.Doc.GetElementById("TenderId;0").SetAttribute("value", "1");
            s.Click("TenderId;0");
            var lst = new System.Collections.Generic.List<string>();
            Timer t = new Timer { Interval = 50 };
            t.Tick += (o, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f is EZMiscForms.CMsg).ToList())
                {
                    lst.Add(CScreen.FindControl(f, c => c is Label).Text);
                    f.DialogResult = DialogResult.OK;
                }
            };
            t.Start();
            // The btUpdate click issues the document, and any message raised while issuing is
            // answered OK by the timer.
            s.Click("btUpdate", 1500);
            t.Stop();
            return string.Join(";", lst);
        }


        [Fact]
        public void ReceiptClosingTwoDocuments_RemarkAndAmount_IssuedJoinedToBoth_NotOpenOnNextStart()
        {
            string sDbFile;
            using (CScreen s = new CScreen("frmInvoice").Show())
            {
                sDbFile = s.sDbFile;
                // Option 2 ticks both of client 1's open documents: 1500 + 300 = 1800 fills the
                // first tender row, and the remark lists 4001 and 5001.
                Assert.Equal("options", Receipt(s, 2, "0", "1"));
                Assert.Equal("ישראל כהן", s.Value("tbsUserFullName"));
                Assert.Equal("תשלום חשבונית4001;5001", s.Value("tbsRemark"));
                Assert.Equal("1,800.00", s.Value("TendercPrice;0"));
                Assert.Equal("", Issue(s));
                // The new header, internal key 309, stores receipt type 1, its number, amount 1800
                // and client 1.
                Assert.Equal("1,2003,1800,1", s.mdb.ExecuteScaler("select iInvoiceType||','||iInvoiceId||','||cAmount||','||iClientId from InvoiceHeader where iInvoiceInternalKey = 309"));
                // Each closed base document, 307 and 308, gets an active join line to receipt 309,
                // listed in line order.
                Assert.Equal("307:309,308:309", s.mdb.ExecuteScaler("select group_concat(iBaseInvInternalKey||':'||iInvInternalKey) from (select * from InvoiceJoin where iLineStatus = 1 order by iLineId)"));
            }
            using (CScreen s = CScreen.Again(sDbFile, "InvoiceJoinReciepts", "1").Show())
                Assert.Null(s.Doc.GetElementById("chkReciept_2"));
            using (CScreen s = CScreen.Again(sDbFile))
            {
                // Client 1's open-invoices selection has no first row, because both documents are
                // now closed.
                s.form = new InvoiceSelection(s.Token, s.mdb, s.Token.Item, 0, 1, eDlgInvoiceSelection_t.OpenInvoices);
                s.Show();
                Assert.Null(s.Doc.GetElementById("chk_0"));
            }
        }

        [Fact]
        public void Withholding_PaymentIsTheTotalLessThePercentage_StoredForTheTotalWithTheWithheld()
        {
            using (CScreen s = new CScreen("frmInvoice").Show())
            {
                // A 5% withholding: 5% of 1800 is 90, which leaves 1800 - 90 = 1710 to pay in
                // cash.
                s.mdb.SetParam(1, "cNikuyMasBaMakor", "5");
                Receipt(s, 2, "0", "1");
                Assert.Equal("1,710.00", s.Value("TendercPrice;0"));
                Assert.Equal("90.00", s.Value("cNikuyMasBaMakor"));
                // The button toggles the withholding: the first click clears the 90, and the
                // second click restores 90 and 1710.
                s.Click("bNikuyMasBaMakor");
                Assert.Equal("", s.Value("cNikuyMasBaMakor"));
                s.Click("bNikuyMasBaMakor");
                Assert.Equal(new[] { "1,710.00", "90.00" }, new[] { s.Value("TendercPrice;0"), s.Value("cNikuyMasBaMakor") });
                Assert.Equal("", Issue(s));
                // The receipt closes 1,800: 1,710 paid and 90 withheld.
                Assert.Equal("1800,90", s.mdb.ExecuteScaler("select cAmount||','||cNikuyMasBaMakor from InvoiceHeader where iInvoiceInternalKey = 309"));
                // The printout adds up: the withheld tax beside the payment.
                string sPrint = System.Text.RegularExpressions.Regex.Replace(System.IO.File.ReadAllText(System.IO.Path.Combine(s.Token.sDataDir, "Invoice_309.htm")), @"\s*<[^>]+>\s*", "|");
                // Markup is collapsed to pipes, so the check reads the total of 1800, cash 1710
                // and withheld 90 in that order.
                Assert.Contains("סה\"כ: 1800.00||||אמצעי תשלום||מטבע||סכום||||מזומן||ש\"ח||1710.00||||ניכוי מס במקור||||90.00|", sPrint);
            }
        }

        [Fact]
        public void NoDocumentChosen_OrARegularReceipt_NothingFilled_LinesHidden()
        {
            using (CScreen s = new CScreen("frmInvoice").Show())
            {
                // Option 2 with nothing ticked keeps the client's name but fills no remark or
                // amount, and no line rows appear.
                Receipt(s, 2);
                Assert.Equal(new[] { "ישראל כהן", "", "" }, new[] { s.Value("tbsUserFullName"), s.Value("tbsRemark"), s.Value("TendercPrice;0") });
                Assert.Null(s.Doc.GetElementById("tbsDesc;0"));
            }
            using (CScreen s = new CScreen("frmInvoice").Show())
            {
                // A regular receipt leaves even the client name empty.
                Receipt(s, 1);
                Assert.Equal(new[] { "", "" }, new[] { s.Value("tbsUserFullName"), s.Value("TendercPrice;0") });
                Assert.Null(s.Doc.GetElementById("tbsDesc;0"));
            }
        }

        [Fact]
        public void ClosingWithEarlierReceipts_Msg1143_YesDeducts_TheyPayTheFirstDocument()
        {
            using (CScreen s = new CScreen("frmInvoice", "order", "165"))
            {
                // Showing a screen started from an order raises messages, and they are answered OK
                // here.
                CScreen.Answering(DialogResult.OK, () => s.Show());
                // Order 165's advance receipt 116 (300) against client 165's price offer 4000 (171, 700).
                Assert.Equal("options;" + s.mdb.Msg(1143, s.Token.eLang), Receipt(s, 2, "0"));
                // OK on Msg 1143 deducts receipt 116 from the price offer, 700 - 300 = 400, so 400
                // is left to pay.
                Assert.Equal(new[] { "תשלום חשבונית4000", "400.00" }, new[] { s.Value("tbsRemark"), s.Value("TendercPrice;0") });
                Assert.Equal("", Issue(s));
                Assert.Equal("1,400,165", s.mdb.ExecuteScaler("select iInvoiceType||','||cAmount||','||iClientId from InvoiceHeader where iInvoiceInternalKey = 309"));
                // Price offer 171 is joined both to the new receipt 309 and to the earlier receipt
                // 116.
                Assert.Equal("171:309,171:116", s.mdb.ExecuteScaler("select group_concat(iBaseInvInternalKey||':'||iInvInternalKey) from (select * from InvoiceJoin where iLineStatus = 1 order by iLineId)"));
            }
        }

        [Fact]
        public void ReceiptWithDetails_OrderLinesRebuilt_EarlierReceiptAndCreditNoteNegativeLocked()
        {
            // The first CScreen only prepares the database file, so the detail parameter is
            // already set when the invoice screen loads from that file.
            CScreen s0 = new CScreen();
            s0.mdb.SetParam(1, "bPrintRecieptDetails", "True");
            using (CScreen s = CScreen.Again(s0.sDbFile, "frmInvoice", "order", "171"))
            {
                CScreen.Answering(DialogResult.OK, () => s.Show());
                Assert.Equal("options", Receipt(s, 1));
                // The order line of 600, less earlier receipt 200 and credit note 100, leaves 300
                // to pay.
                string sLines = "חדר 102,600.00;שולם - קבלה 1998,-200.00;זיכוי - חשבונית זיכוי 3000,-100.00";
                Assert.Equal(sLines, string.Join(";", Enumerable.Range(0, 3).Select(i => s.Value("tbsDesc;" + i) + "," + s.Value("tbcPrice;" + i))));
                // Only the order line's price stays editable; the deducted lines are read-only.
                Assert.Equal(new[] { "False", "True", "True" }, Enumerable.Range(0, 3).Select(i => s.Doc.GetElementById("tbcPrice;" + i).GetAttribute("readOnly")));
                Assert.Equal(new[] { "הזמנה מספר: 171", "300.00" }, new[] { s.Value("tbsRemark"), s.Value("TendercPrice;0") });
                Assert.Equal("", Issue(s));
                // The stored lines equal the screen lines with ".00" dropped and commas turned
                // into colons, after the header amount of 300.
                Assert.Equal("300:" + sLines.Replace(".00", "").Replace(",", ":"), s.mdb.ExecuteScaler("select cAmount||':'||(select group_concat(sDesc||':'||cAmount, ';') from InvoiceLines L where L.iInvoiceInternalKey = H.iInvoiceInternalKey) from InvoiceHeader H where iInvoiceInternalKey = 309"));
            }
        }

        [Fact]
        public void ClientStart_OpensWithTheClient_ReceiptClosesTheChosenDocuments()
        {
            using (CScreen s = new CScreen("frmInvoice", "client", "172").Show())
            {
                // Starting with a client fills the client name before any receipt is chosen.
                Assert.Equal("דנה לוי", s.Value("tbsUserFullName"));
                Assert.Equal("options", Receipt(s, 2, "0", "1"));
                Assert.Equal(new[] { "תשלום חשבונית3999;5000", "1,000.00" }, new[] { s.Value("tbsRemark"), s.Value("TendercPrice;0") });
                Assert.Equal("", Issue(s));
                Assert.Equal("1,1000,172", s.mdb.ExecuteScaler("select iInvoiceType||','||cAmount||','||iClientId from InvoiceHeader where iInvoiceInternalKey = 309"));
                // The two chosen documents, 172 and 173, are each joined to receipt 309.
                Assert.Equal("172:309,173:309", s.mdb.ExecuteScaler("select group_concat(iBaseInvInternalKey||':'||iInvInternalKey) from (select * from InvoiceJoin where iLineStatus = 1 order by iLineId)"));
            }
        }
    }
}
