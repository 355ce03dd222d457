using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using EZBrain.CreditCard;
using EzModel.Data.Types;
using Xunit;

namespace GarveZo.Tests
{
    /// <summary>
    /// Card payments on the invoice screen ("GarveZo.exe frmInvoice"): a card picked, typed or
    /// swiped into a payment row, cleared at issue through EZCredit and the ZCredit stand-in (the
    /// seed's item has no Gold bit: the action is CancelLastTransaction, which cancels the terminal's
    /// last charge), slips, drawer, and the receipt for the charges cleared before a failure.
    /// </summary>
    public class frmInvoice_CreditCardTests
    {
        private const string sVisa = "4111111111111111";



        /// <summary>
        /// A walk-in client and one line: the reserve's ticket (50, no VAT) times iQty.
        /// </summary>
        private static void Document(CScreen s, string sQty)
        {
            s.Type("tbsUserFullName", "ישראל ישראלי");
            s.Click("ddliItemInternalKey;0");
            s.Doc.GetElementById("ddliItemInternalKey;0").SetAttribute("value", "1~2~2");
            s.Click("ddliItemInternalKey;0");
            s.Type("tbsDesc;0", "כרטיס לשמורה");
            s.Type("tbiQty;0", sQty);
            s.Type("tbcUnitPrice;0", "50");
        }

        /// <summary>
        /// Payment row n paid by card (in NIS); a card number and expiry typed into it when given.
        /// </summary>
        private static void CardRow(CScreen s, int n, string sAmount, string sCardNo, string sExp)
        {
            s.Choose("TenderId;" + n, "3");
            s.Choose("ddliTenderCurrency;" + n, "0");
            s.Type("TendercPrice;" + n, sAmount);
            if (sCardNo != null)
            {
                s.Type("tbs;5;" + n, sCardNo);
                s.Type("tbs;6;" + n, sExp);
            }
        }

        /// <summary>
        /// Clicks the button: messages are answered OK, the card dialog's OK is pressed (and the
        /// dialog cancelled when it stays open after a refusal), a shown slip is closed. The
        /// messages' texts, and "slip" for each slip shown.
        /// </summary>
        private static string ClickAnswering(CScreen s, string sId)
        {
            var lst = new List<string>();
            var lstPressed = new List<Form>();
            Timer t = new Timer { Interval = 50 };
            t.Tick += (o, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (!f.Visible)
                        continue;
                    if (f is EZMiscForms.CMsg)
                    {
                        lst.Add(CScreen.FindControl(f, c => c is Label).Text);
                        f.DialogResult = DialogResult.OK;
                        return;
                    }
                    if (f is EZResMgr.frmSimpleHtml)
                    {
                        lst.Add("slip");
                        f.DialogResult = DialogResult.Cancel;
                    }
                }
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    if (f is EZResMgr.Forms.EZCredit && f.Visible)
                    {
                        if (lstPressed.Contains(f))
                            f.DialogResult = DialogResult.Cancel;
                        else
                        {
                            lstPressed.Add(f);
                            Button bt = (Button)CScreen.FindControl(f, c => c.Name == "btOK");
                            f.BeginInvoke(new Action(() => bt.PerformClick()));
                        }
                    }
            };
            t.Start();
            s.Click(sId, 2500);
            t.Stop();
            return string.Join(";", lst);
        }



        private static string Journal(CScreen s)
        {
            string sFile = Path.Combine(s.Token.sDataDir, "EZCredit.txt");
            return File.Exists(sFile) ? File.ReadAllText(sFile) : "";
        }

        /// <summary>
        /// A charge made earlier at the terminal (from another station): its approval number.
        /// </summary>
        private static string EarlierCharge(string sTerminal, string sAction = "Regular", string sAuthNum = "")
        {
            return ZCreditTerminal.Commit(new ZCreditCommitRequest { TerminalNumber = sTerminal, Password = "pwd", Action = sAction, CardNumber = "5555555555554444",
                ExpDate_MMYY = "1230", TransactionSum = 80, Currency = 0, NumberOfPayments = 1, AuthNum = sAuthNum }).ApprovalNumber;
        }

        /// <summary>
        /// Today's Z report (CData): bVerified and iVerifiedStatus of the card line with this validation number.
        /// </summary>
        private static string Verified(CScreen s, string sValidation)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(CData.sXmlRptZ(s.Token, s.mdb, false, 1, 1, 0, "Z", DateTime.Today, DateTime.Today.AddDays(1), false, EZMiscForms.eLocation_t.All, false));
            XmlNode node = doc.SelectSingleNode("//*[sValidationNumber='" + sValidation + "']");
            return node["bVerified"].InnerText + "," + node["iVerifiedStatus"].InnerText;
        }

        [Fact]
        public void TypedCard_SentAsCancelLastTransaction_CancelsTheTerminalsLastCharge_SlipShownAndFiled_ZReportChecksTheTerminalsList()
        {
            using (CScreen s = new CScreen("frmInvoice").Show())
            {
                string sCharge = EarlierCharge(EzCreditService.EzTerminalNumber);
                int iJournal = Journal(s).Length;
                Document(s, "1");
                CardRow(s, 0, "50", sVisa, "12/30");
                Assert.Equal("slip", ClickAnswering(s, "btUpdate"));
                Assert.Equal(DialogResult.OK, s.form.DialogResult);
                string[] asDetails = s.mdb.ExecuteScaler("select sDetails from InvoiceTender where iInvoiceInternalKey = 309 and iTenderId = 3 and cAmount = 50").Split(';');
                // company 2 (Visa), one payment, nothing charged, the masked number, expiry, the cancel's approval number.
                Assert.Equal("2,1,0,XXXXXXXXXXXX1111,1230", string.Join(",", asDetails[0], asDetails[2], asDetails[3], asDetails[5], asDetails[6]));
                Assert.Matches("^[0-9]{7}$", asDetails[9]);
                // One request reached the item's terminal: the cancel of its last charge, no new charge.
                Assert.Matches("^[0-9: -]+;0880001;CancelLastTransaction;1111;50;0;1;000;" + asDetails[9] + ";" + sCharge + "\r?\n$", Journal(s).Substring(iJournal));
                Assert.Contains(asDetails[9], File.ReadAllText(Path.Combine(s.Token.sDataDir, "EZreditSlip.dat")));

                // The Z report finds the card line in that terminal's own list: a cancel (status 2).
                Assert.Equal("1,2", Verified(s, asDetails[9]));
            }
        }

        [Fact]
        public void CardWithWrongCheckDigit_Refused_NothingWritten_RowStaysOpen()
        {
            using (CScreen s = new CScreen("frmInvoice").Show())
            {
                Document(s, "1");
                CardRow(s, 0, "50", "4111111111111112", "12/30");
                Assert.Equal("Invalid card number (003)", ClickAnswering(s, "btUpdate"));
                Assert.Equal("308", s.mdb.ExecuteScaler("select max(iInvoiceInternalKey) from InvoiceHeader"));
                Assert.Equal(DialogResult.None, s.form.DialogResult);
                Assert.Equal("", s.Doc.GetElementById("TendercPrice;0").GetAttribute("sValidationNumber"));
            }
        }

        [Fact]
        public void PosPrinterSet_SlipDocumentAndDrawer_InPosPrinterFile()
        {
            string sDbFile;
            using (CScreen s0 = new CScreen())
            {
                sDbFile = s0.sDbFile;
                s0.mdb.Execute("INSERT INTO Params (iItemId, sName, sValue) VALUES (1, 'sPosPrinterName', @p0)", "Kupa" + Guid.NewGuid().ToString("N"));
            }
            using (CScreen s = CScreen.Again(sDbFile, "frmInvoice").Show())
            {
                EarlierCharge(EzCreditService.EzTerminalNumber);
                string sPrinter = s.Token.PrintSettings.sPosPrinterName;
                Document(s, "2");
                s.Choose("TenderId;0", "1");
                s.Choose("ddliTenderCurrency;0", "0");
                s.Type("TendercPrice;0", "40");
                CardRow(s, 1, "60", sVisa, "12/30");
                Assert.Equal("", ClickAnswering(s, "btUpdate"));
                string sValidation = s.mdb.ExecuteScaler("select sDetails from InvoiceTender where iInvoiceInternalKey = 309 and iTenderId = 3").Split(';')[9];
                string sPos = File.ReadAllText(Path.Combine(s.Token.sDataDir, "PosPrinter.txt"));
                Assert.Contains("מספר אישור: " + sValidation, sPos);
                Assert.Contains("סכום: 60.00", sPos);
                // The document headed with its type's name as the screen's type list shows it.
                Assert.Contains("חשבונית מס קבלה 2", sPos);
                Assert.Contains("[cash drawer opened]", sPos.Substring(sPos.IndexOf(sValidation)));
            }
        }

        [Fact]
        public void SecondCard_NothingLeftToCancel_Refused_ReceiptForTheClearedCard_Msg189_NotSentAgain()
        {
            using (CScreen s = new CScreen("frmInvoice").Show())
            {
                string sCharge = EarlierCharge(EzCreditService.EzTerminalNumber);
                int iJournal = Journal(s).Length;
                Document(s, "1");
                CardRow(s, 0, "30", sVisa, "12/30");
                CardRow(s, 1, "20", "5555555555554444", "12/30");
                // The first card cancelled the terminal's last charge: none is left for the second.
                Assert.Equal("No transaction to cancel (904)", ClickAnswering(s, "btUpdate"));
                Assert.NotEqual("", s.Doc.GetElementById("TendercPrice;0").GetAttribute("sValidationNumber"));
                Assert.DoesNotContain("display:none", s.Doc.GetElementById("btCCCleared_CreateReciept").GetAttribute("style"));
                CScreen.Pump(() => false, 3000);
                Assert.Contains(s.mdb.Msg(189, s.Token.eLang), ClickAnswering(s, "btCCCleared_CreateReciept"));
                Assert.Equal("1,30", s.mdb.ExecuteScaler("select iInvoiceType||','||cAmount from InvoiceHeader where iInvoiceInternalKey = 309"));
                Assert.Equal("3,30", s.mdb.ExecuteScaler("select group_concat(iTenderId||','||cAmount, ';') from InvoiceTender where iInvoiceInternalKey = 309"));
                // The cancel and the refusal, each once, and never a charge.
                string[] asSent = Journal(s).Substring(iJournal).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => string.Join(";", l.Trim().Split(';').Skip(1))).ToArray();
                Assert.Equal(new[] { "0880001;CancelLastTransaction;1111;30;0;1;000;" + s.Doc.GetElementById("TendercPrice;0").GetAttribute("sValidationNumber") + ";" + sCharge,
                    "0880001;CancelLastTransaction;4444;20;0;1;904;" }, asSent);
            }
        }

        [Fact]
        public void ClientsStoredCard_Picked_ShownInTheRow_ClearedAtIssue()
        {
            string sDbFile;
            using (CScreen s0 = new CScreen())
            {
                sDbFile = s0.sDbFile;
                s0.mdb.Execute("UPDATE Clients SET sRemark2 = @p0 WHERE iClientId = 2", "4^" + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("378282246310005")) + "^1129^123456789^1234");
            }
            using (CScreen s = CScreen.Again(sDbFile, "frmInvoice").Show())
            {
                Document(s, "1");
                // The client picked from the name search's list.
                ((frmInvoice)s.form).bt_Click("lst;2");
                CScreen.When<EZCommon.SelectionForm>(f => true, f => { f.Selected = 0; f.DialogResult = DialogResult.OK; });
                EarlierCharge(EzCreditService.EzTerminalNumber);
                CardRow(s, 0, "50", null, null);
                Assert.Contains("XXXX0005", s.Doc.GetElementById("TenderLineCell;Col;1;Row;0").InnerHtml);
                Assert.Equal("slip", ClickAnswering(s, "btUpdate"));
                Assert.Equal("4", s.mdb.ExecuteScaler("select iCardId from InvoiceTender where iInvoiceInternalKey = 309"));
                Assert.Contains(";CancelLastTransaction;0005;50;0;1;000;", Journal(s));
            }
        }

        [Fact]
        public void Instalments_SplitIntoFirstAndOtherPayments()
        {
            using (CScreen s = new CScreen("frmInvoice").Show())
            {
                Document(s, "2");
                CardRow(s, 0, "100", null, null);
                s.Doc.GetElementById("tbs;1;0").SetAttribute("value", "1");
                s.Doc.GetElementById("tbs;1;0").RaiseEvent("onchange");
                Assert.Equal("", s.Doc.GetElementById("tbs;2;0").GetAttribute("disabled").Replace("False", ""));
                s.Doc.GetElementById("tbs;2;0").SetAttribute("value", "3");
                s.Doc.GetElementById("tbs;2;0").RaiseEvent("onchange");
                Assert.Equal("33.34,33.33", s.Value("tbs;3;0") + "," + s.Value("tbs;4;0"));
            }
        }

        [Fact]
        public void Swipe_FillsNumberAndExpiry_IsracardThroughTheTokenRequest_ItsFullNumberSentAtIssue()
        {
            using (CScreen s = new CScreen("frmInvoice").Show())
            {
                frmInvoice f = (frmInvoice)s.form;
                Document(s, "1");
                CardRow(s, 0, "25", null, null);
                CardRow(s, 1, "25", null, null);
                s.Doc.GetElementById("tbs;5;0").SetAttribute("value", ";" + sVisa + "=30121010000000000000?");
                f.On_KeyDown("tbs;5;0", "13");
                Assert.Equal(sVisa + ",12/30", s.Value("tbs;5;0") + "," + s.Value("tbs;6;0"));
                s.Doc.GetElementById("tbs;5;1").SetAttribute("value", ";123456789=30111010000000000000?");
                f.On_KeyDown("tbs;5;1", "13");
                Assert.Equal("XXXXX6789,11/30,123456789", s.Value("tbs;5;1") + "," + s.Value("tbs;6;1") + "," + s.Doc.GetElementById("tbs;5;1").GetAttribute("CCNumber"));
                Assert.Contains(";GetToken;6789;0;0;0;000;", Journal(s));

                // The Isracard row pays it all: the terminal gets the full number the row keeps.
                s.Type("TendercPrice;0", "0");
                s.Type("TendercPrice;1", "50");
                EarlierCharge(EzCreditService.EzTerminalNumber);
                Assert.Equal("slip", ClickAnswering(s, "btUpdate"));
                Assert.Contains(";CancelLastTransaction;6789;50;0;1;000;", Journal(s));
            }
        }
    }
}
