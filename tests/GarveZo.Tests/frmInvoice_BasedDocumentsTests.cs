/*
 * Tests that open the invoice screen on a base document named in its arguments, check what the
 * screen preloads (type, whether it is locked, client, remark, lines, payment), issue it, and read
 * back the stored rows. Line reads one grid row through its row-indexed element ids, and Answering
 * runs an action while a 50 ms timer dismisses every message box and touch list that opens. Issue
 * clicks btUpdate under Answering, and the tests expect it to return "" when no message appears.
 * Issued then queries the header, lines and joins of key 309, the key every test expects the new
 * document to get.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace GarveZo.Tests
{
    /// <summary>
    /// The invoice screen opened on a base document (credit, service invoice, delivery notes,
    /// coupons, property-owner lines, a pre-sale coupon, an opening credit) and issued on the seed.
    /// </summary>
    public class frmInvoice_BasedDocumentsTests
    {


        /// <summary>
        /// Line n as "item|description|qty|price".
        /// </summary>
        private static string Line(CScreen s, int n)
        {
            // Each field id is its name, a semicolon and the row index, so row 1's quantity is
            // "tbiQty;1". The four values are joined in the order item, description, quantity,
            // price, giving strings such as "1~2~1|...|2|117.00".
            return string.Join("|", new[] { "ddliItemInternalKey;", "tbsDesc;", "tbiQty;", "tbcPrice;" }.Select(sId => s.Value(sId + n)));
        }

        /// <summary>
        /// Runs the action answering every message box with OK and picking the first item of every
        /// touch list; the messages' texts.
        /// </summary>
        private static string Answering(System.Action act)
        {
            // Holds each message box's text in the order the boxes were seen, so callers can
            // assert the sequence of messages.
            List<string> lst = new List<string>();
            // This timer ticks through the UI message loop, so it still fires while act() is
            // blocked in a modal dialog's own loop.
            Timer t = new Timer { Interval = 50 };
            t.Tick += (o, e) =>
            {
                // The open forms are copied first because answering a box closes it, and the loop
                // must not walk a collection that is changing.
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    if (f.Visible && f is EZMiscForms.CMsg)
                    {
                        // The first Label found on the box is taken as its message text.
                        lst.Add(CScreen.FindControl(f, c => c is Label).Text);
                        // Setting DialogResult closes the modal box, and the waiting ShowDialog
                        // returns OK.
                        f.DialogResult = DialogResult.OK;
                    }
                    else if (f.Visible && f is EZMiscForms.Forms.DlgTouchScreen_SelectItemFromList)
                        ((Button)CScreen.FindControl(f, c => c.Name == "btItem0")).PerformClick();
            };
            // The timer runs only while act() runs, so no later dialog is answered by it.
            t.Start();
            act();
            t.Stop();
            // With no message shown the result is "", which is what the issue assertions compare
            // against.
            return string.Join(";", lst);
        }

        private static string Issue(CScreen s)
        {
            return Answering(() => s.Click("btUpdate", 1500));
        }

        private static void PayCash(CScreen s, string sAmount)
        {
            // The tender type is set on the element and then clicked, so the screen handles the
            // choice before the amount is typed into the same row.
            s.Doc.GetElementById("TenderId;0").SetAttribute("value", "1");
            s.Click("TenderId;0");
            s.Type("TendercPrice;0", sAmount);
        }

        /// <summary>
        /// The issued document (key 309): type, number, amount, client; its lines; its links.
        /// </summary>
        private static string[] Issued(CScreen s)
        {
            // Three strings come back: the header as "type,number,amount,client", the lines as
            // "desc,qty,amount" joined by ";", and each "base:new" pair from InvoiceJoin. The join
            // query is not limited to key 309, so it lists every join of item 1.
            return new[]
            {
                s.mdb.ExecuteScaler("select iInvoiceType||','||iInvoiceId||','||cAmount||','||iClientId from InvoiceHeader where iItemId = 1 and iInvoiceInternalKey = 309"),
                s.mdb.ExecuteScaler("select group_concat(sDesc||','||iQty||','||cAmount, ';') from InvoiceLines where iItemId = 1 and iInvoiceInternalKey = 309"),
                s.mdb.ExecuteScaler("select group_concat(iBaseInvInternalKey||':'||iInvInternalKey) from InvoiceJoin where iItemId = 1")
            };
        }

        /// <summary>
        /// A credit opened on invoice 181 carries its lines over, and issuing it stores every
        /// amount negated and links the credit back to invoice 181.
        /// </summary>
        [Fact]
        public void Credit_FromInvoice_TypeLocked_CancelLinesAndTender_IssuedNegatedLinkedToIt()
        {
            using (CScreen s = new CScreen("frmInvoice", "credit", "181").Show())
            {
                Assert.Equal(new[] { "3", "True", "אורי גולן", "ביטול חשבונית מספר 1004" },
                    new[] { s.Value("ddlInvoiceType"), s.Doc.GetElementById("ddlInvoiceType").GetAttribute("disabled"), s.Value("tbsUserFullName"), s.Value("tbsRemark") });
                // The row price 175.50 is 3 × 65.00 = 195.00 less the 10% discount (19.50).
                Assert.Equal("1~2~1|ביטול - ארוחת בוקר|3|175.50", Line(s, 0));
                // The stored line discount (the whole line's money) shown as a percent of the unit price.
                Assert.Equal(new[] { "65.00", "10.00" }, new[] { s.Value("tbcUnitPrice;0"), s.Value("tbcDiscount;0") });
                Assert.Equal("1~2~2|ביטול - כרטיס לשמורה|2|117.00", Line(s, 1));
                // The base's transfer, with the credit's payment area ticked.
                Assert.Equal(new[] { "4", "292.50", "True" }, new[] { s.Value("TenderId;0"), s.Value("TendercPrice;0"), s.Doc.GetElementById("bInvoiceCreadit_ShowTenderArea").GetAttribute("checked") });
                Assert.Equal("", Issue(s));
                // The stored amounts are negated: 175.5 + 117 = 292.5, stored as -292.5. The join
                // 181:309 ties the credit to the invoice it cancels.
                Assert.Equal(new[] { "3,3002,-292.5,181", "ביטול - ארוחת בוקר,3,-175.5;ביטול - כרטיס לשמורה,2,-117", "181:309" }, Issued(s));
                // The tender row is negated as well: tender 4 at -292.5.
                Assert.Equal("4,-292.5", s.mdb.ExecuteScaler("select group_concat(iTenderId||','||cAmount, ';') from InvoiceTender where iItemId = 1 and iInvoiceInternalKey = 309"));
            }
        }

        [Fact]
        public void OrderSwitchedToCredit_Msg92Yes_TheOrdersLastInvoiceCreditedAndIssued()
        {
            using (CScreen s = new CScreen("frmInvoice", "order", "168"))
            {
                // Opening on an order raises a dialog, so Show runs under Answering and that
                // dialog is accepted with OK.
                CScreen.Answering(DialogResult.OK, () => s.Show());
                s.Doc.GetElementById("ddlInvoiceType").SetAttribute("value", "3");
                // The change event is raised inside Answering, and Pump waits 1000 ms so the
                // dialogs it raises appear and are answered. Messages 114 and 92 must come in that
                // order.
                Assert.Equal(s.mdb.Msg(114, s.Token.eLang) + ";" + s.mdb.Msg(92, s.Token.eLang),
                    Answering(() => { s.Doc.GetElementById("ddlInvoiceType").RaiseEvent("onchange"); CScreen.Pump(() => false, 1000); }));
                Assert.Equal("1~1~1|ביטול - חדר 101|1|700.00", Line(s, 0));
                // The room line's description is marked as from the reservation.
                Assert.Contains("IsFromReservation", s.Doc.GetElementById("tbsDesc;0").GetAttribute("name"));
                Assert.Equal("", Issue(s));
                Assert.Equal(new[] { "3,3002,-700,168", "ביטול - חדר 101,1,-700", "168:309" }, Issued(s));
            }
        }

        [Fact]
        public void WalkInSwitchedToCredit_NoBaseInvoice_Msg114()
        {
            using (CScreen s = new CScreen("frmInvoice").Show())
            {
                s.Doc.GetElementById("ddlInvoiceType").SetAttribute("value", "3");
                // With no base document, only message 114 appears when the type is switched to
                // credit.
                Assert.Equal(s.mdb.Msg(114, s.Token.eLang), Answering(() => { s.Doc.GetElementById("ddlInvoiceType").RaiseEvent("onchange"); CScreen.Pump(() => false, 1000); }));
            }
        }

        [Fact]
        public void ServiceInvoice_InvoiceReceiptOfItsLines_IssuedLinkedToIt()
        {
            using (CScreen s = new CScreen("frmInvoice", "service", "182").Show())
            {
                Assert.Equal(new[] { "2", "על פי חשבון עסקה מספר 1" }, new[] { s.Value("ddlInvoiceType"), s.Value("tbsRemark") });
                Assert.Equal("1~2~1|ארוחת בוקר|2|117.00", Line(s, 0));
                // A cash payment of 117 matches the single line's total.
                PayCash(s, "117");
                Assert.Equal("", Issue(s));
                // The issued document is type 2, number 2, for client 181, and is joined to the
                // service invoice as 182:309.
                Assert.Equal(new[] { "2,2,117,181", "ארוחת בוקר,2,117", "182:309" }, Issued(s));
            }
        }

        [Fact]
        public void ServiceInvoice_Cancelled_Type7Locked_IssuedLinkedToIt()
        {
            using (CScreen s = new CScreen("frmInvoice", "service", "182", "cancel").Show())
            {
                // The "cancel" argument fixes the type at 7 and disables the type list.
                Assert.Equal(new[] { "7", "True" }, new[] { s.Value("ddlInvoiceType"), s.Doc.GetElementById("ddlInvoiceType").GetAttribute("disabled") });
                Assert.Equal("", Issue(s));
                Assert.Equal(new[] { "7,1,117,181", "ארוחת בוקר,2,117", "182:309" }, Issued(s));
            }
        }

        [Fact]
        public void DeliveryNotes_InvoiceOfTheirLines_JoinedToEach()
        {
            using (CScreen s = new CScreen("frmInvoice", "deliveries", "183", "184").Show())
            {
                Assert.Equal(new[] { "0", "מסעדת הנמל" }, new[] { s.Value("ddlInvoiceType"), s.Value("tbsUserFullName") });
                Assert.Equal("1~2~1|תעודת משלוח 1 - ארוחת בוקר|2|120.00", Line(s, 0));
                // Row 1's price is disabled on lines that come from a delivery note.
                Assert.Equal("True", s.Doc.GetElementById("tbcPrice;1").GetAttribute("disabled"));
                Assert.Equal("", Issue(s));
                // Two notes merge into one invoice: 120 + 60 = 180. Each note gets its own join
                // row, 183:309 and 184:309.
                Assert.Equal(new[] { "0,1005,180,182", "תעודת משלוח 1 - ארוחת בוקר,2,120;תעודת משלוח 2 - ארוחת בוקר,1,60", "183:309,184:309" }, Issued(s));
            }
        }

        [Fact]
        public void CouponList_InvoiceToTheCouponCompany_CouponsMarkedWithIt()
        {
            using (CScreen s = new CScreen("frmInvoice", "coupons", "181", "182").Show())
            {
                Assert.Equal("נופשונית בע\"מ", s.Value("tbsUserFullName"));
                // The coupon rows of a single order show up as separate invoice lines: 50 + 25 =
                // 75.
                Assert.Equal("1~1~1|שובר: A-1001 הזמנה: 181|2|50.00", Line(s, 0));
                Assert.Equal("1~1~2|שובר: A-1002 הזמנה: 181|1|25.00", Line(s, 1));
                Assert.Equal("", Issue(s));
                Assert.Equal("0,1005,75,183", Issued(s)[0]);
                // Coupons are linked through their own ResCoupons rows and not through
                // InvoiceJoin. This query reads every coupon row regardless of item.
                Assert.Equal("181:309,182:309", s.mdb.ExecuteScaler("select group_concat(iTblLineId||':'||iInvoiceInternalKey) from ResCoupons"));
            }
        }

        [Fact]
        public void PropertyOwnerMonthlyLines_InvoiceToTheOwner_ChargesMarked_NotOfferedAgain()
        {
            string sDbFile;
            using (CScreen s = new CScreen("frmInvoice", "owners", "182").Show())
            {
                // The database file is kept so the second screen can reopen the same data after
                // the first one is disposed.
                sDbFile = s.sDbFile;
                Assert.Equal("1~2~1|ניקיון חודשי|1|400.00", Line(s, 1));
                Assert.Equal("", Issue(s));
                // The two monthly lines of 400 give 800, and no InvoiceJoin row is written (the
                // third field is "").
                Assert.Equal(new[] { "0,1005,800,181", "ניקיון חודשי,1,400;ניקיון חודשי,1,400", "" }, Issued(s));
                // Each line keeps its charge (the extra and the payment index), and the charges are marked.
                Assert.Equal("20:181:0;20:181:1", s.mdb.ExecuteScaler("select group_concat(iRefType||':'||iRefId||':'||iRefId2, ';') from InvoiceLines where iItemId = 1 and iInvoiceInternalKey = 309"));
                // Both of the order's monthly payments now carry key 309, which is why the second
                // screen does not offer them again.
                Assert.Equal("309,309", s.mdb.ExecuteScaler("select group_concat(iInvoiceInternalKey) from ResMonthlyPayments where iItemId = 1 and iOrderId = 182"));
            }
            // Opened again, the owner's charges are offered no more: only the one blank line.
            using (CScreen s = CScreen.Again(sDbFile, "frmInvoice", "owners", "182").Show())
            {
                // A blank row shows item "0" and price 0.00. The absence of a row 1 element proves
                // the grid has only one row.
                Assert.Equal("0|||0.00", Line(s, 0));
                Assert.Null(s.Doc.GetElementById("tbsDesc;1"));
            }
        }

        [Fact]
        public void PreSaleCoupon_ItsLine_SoldAsInvoiceReceipt()
        {
            using (CScreen s = new CScreen("frmInvoice", "coupon", "1", "1").Show())
            {
                Assert.Equal(new[] { "2", "1~3~1|ארוחת ערב|1|25.00" }, new[] { s.Value("ddlInvoiceType"), Line(s, 0) });
                s.Type("tbsUserFullName", "ישראל ישראלי");
                PayCash(s, "25");
                Assert.Equal("", Issue(s));
                // Only the first six characters are compared: type 2, number 2 and amount 25.
                Assert.Equal("2,2,25", Issued(s)[0].Substring(0, 6));
            }
        }

        [Fact]
        public void AddCouponByHand_CompanyThenType_FillsTheLastLine()
        {
            using (CScreen s = new CScreen("frmInvoice").Show())
            {
                // Answering picks the first entry of each touch list the button opens, and the
                // choices fill row 0.
                Answering(() => s.Click("btAddCoupon", 1500));
                Assert.Equal("1~3~1|ארוחת ערב|1|25.00", Line(s, 0));
            }
        }

        [Fact]
        public void OpeningCredit_Type11LockedWithTheClient_Issued()
        {
            using (CScreen s = new CScreen("frmInvoice", "new", "181").Show())
            {
                // A document with type 11 opens with the type list disabled and the client of 181
                // filled in.
                Assert.Equal(new[] { "11", "True", "אורי גולן" }, new[] { s.Value("ddlInvoiceType"), s.Doc.GetElementById("ddlInvoiceType").GetAttribute("disabled"), s.Value("tbsUserFullName") });
                s.Click("ddliItemInternalKey;0");
                s.Doc.GetElementById("ddliItemInternalKey;0").SetAttribute("value", "1~2~1");
                s.Click("ddliItemInternalKey;0");
                s.Type("tbsDesc;0", "יתרת פתיחה");
                s.Type("tbiQty;0", "1");
                s.Type("tbcUnitPrice;0", "500");
                Assert.Equal("", Issue(s));
                // The opening credit is stored as type 11, number 1, amount 500 = 1 × 500, for
                // client 181.
                Assert.Equal("11,1,500,181", Issued(s)[0]);
            }
        }
    }
}
