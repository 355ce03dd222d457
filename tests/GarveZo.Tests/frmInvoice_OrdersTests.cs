/*
 * Tests that open the invoice screen on a reservation order ("order n") or on a client's unpaid
 * orders ("client n"). Each test answers the opening dialogs with a chosen DialogResult and
 * usually switches the type to 2. It then checks the lines, totals and balance panel, and after
 * issuing reads the header, joins and the orders' paid fields. Lines reads the grid's descriptions
 * and prices, and Issue pays cash in row 0 and clicks btUpdate. Some tests first change the
 * database through a bare CScreen and then reopen the screen on that file with CScreen.Again, and
 * one reopens the file of an earlier session.
 */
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
            // Reading stops at the first row whose description is empty or whose Value is not a
            // string. With no rows filled the result is "", and otherwise it looks like
            // "desc,price;desc,price".
            for (int i = 0; s.Value("tbsDesc;" + i) is string sDesc && sDesc != ""; i++)
                lst.Add(sDesc + "," + s.Value("tbcPrice;" + i));
            return string.Join(";", lst);
        }




        /// <summary>
        /// Pays the amount in cash and issues the document; the new document's key.
        /// </summary>
        private static int Issue(CScreen s, string sCash)
        {
            // Row 0 is set to tender 1 and given the whole amount, so the tests pass the
            // document's total as sCash.
            s.Choose("TenderId;0", "1");
            s.Type("TendercPrice;0", sCash);
            CScreen.Answering(DialogResult.OK, () => s.Click("btUpdate", 1500));
            // The new document's key is taken as the largest key in InvoiceHeader, not read from
            // the screen.
            return s.mdb.ExecuteIntScalar("select max(iInvoiceInternalKey) from InvoiceHeader");
        }


        [Fact]
        public void Order_OpensAsAReceipt_Balance_LinesOnInvoiceReceipt_JoinedToTheOrder_Paid()
        {
            CScreen s = new CScreen("frmInvoice", "order", "161");
            using (s)
            {
                // The order opens as a receipt, which asks plain receipt (1) or closing invoices.
                CScreen.Answering(DialogResult.OK, () => s.Show());
                // The type stays 1 because the opening dialog was answered OK.
                Assert.Equal("1", s.Value("ddlInvoiceType"));
                Assert.Equal("משה אברהם", s.Value("tbsUserFullName"));
                Assert.Equal("1,020.00₪", s.Doc.GetElementById("lblReservationTotal").InnerHtml);
                Assert.Equal("1,020.00₪", s.Doc.GetElementById("tdBalance").InnerHtml);
                // An invoice-receipt brings back the two rooms and the extra, all ticked.
                s.Choose("ddlInvoiceType", "2");
                Assert.Equal("חדר 101,400.00;חדר 102,500.00;ארוחת בוקר,120.00", Lines(s));
                // The total is 1,020.00 = 400 + 500 + 120.
                Assert.Equal("1,020.00", s.Value("tbcPrice"));
                // The lines the receipt's markup rebuilt still count: untick the second and back.
                s.Click("chkYesno;1");
                // Unticking row 1 drops its 500, leaving 520.00; ticking it again restores
                // 1,020.00.
                Assert.Equal("520.00", s.Value("tbcPrice"));
                s.Click("chkYesno;1");
                Assert.Equal("1,020.00", s.Value("tbcPrice"));
                int iKey = Issue(s, "1020");
                // The header stores type 2, order 161, client 161 and amount 1020.
                Assert.Equal("2,161,161,1020", s.mdb.Scalar("select iInvoiceType||','||iOrderId||','||iClientId||','||cAmount from InvoiceHeader where iInvoiceInternalKey = @p0", iKey));
                // The order is fully paid: cPaid 1020 and bPaid 1.
                Assert.Equal("1020,1", s.mdb.ExecuteScaler("select cPaid||','||bPaid from Orders where iItemId = 1 and iOrderId = 161"));
            }
        }

        [Fact]
        public void SwitchedFromTheReceipt_EveryFieldOfTheRebuiltLinesRecomputes()
        {
            using (CScreen s = new CScreen("frmInvoice", "order", "161"))
            {
                // The receipt's markup rebuilt the lines: quantity, discount, unit price and row 0's no-VAT box count.
                CScreen.Answering(DialogResult.OK, () => s.Show());
                s.Choose("ddlInvoiceType", "2");
                s.Type("tbiQty;1", "2");
                // A quantity of 2 on row 1 gives 2 × 500 = 1,000, and the total becomes 400 +
                // 1,000 + 120 = 1,520.
                Assert.Equal("1,000.00|1,520.00", s.Value("tbcPrice;1") + "|" + s.Value("tbcPrice"));
                s.Type("tbcDiscount;2", "50");
                // A discount of 50 works as a percent: row 2 goes from 120 to 60, and the total to
                // 1,460.
                Assert.Equal("60.00|1,460.00", s.Value("tbcPrice;2") + "|" + s.Value("tbcPrice"));
                s.Type("tbcUnitPrice;1", "300");
                // A unit price of 300 × 2 gives 600, and the total becomes 400 + 600 + 60 = 1,060.
                Assert.Equal("600.00|1,060.00", s.Value("tbcPrice;1") + "|" + s.Value("tbcPrice"));
                // The VAT is taken out of prices that include 17%: 1,060 × 17 / 117 = 154.02.
                Assert.Equal("154.02", s.Value("tbcVat"));
                s.Click("chkNoVat;0");
                // Ticking no-VAT on row 0 takes its 400 out of the VAT base: 660 × 17 / 117 =
                // 95.90.
                Assert.Equal("95.90", s.Value("tbcVat"));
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
                // Lines from several orders are each prefixed with their order number.
                Assert.Equal("הזמנה 162 - חדר 101,600.00;הזמנה 163 - חדר 102,350.00", Lines(s));
                int iKey = Issue(s, "950");
                // A bill covering two orders is stored with order 0, client 162 and amount 950 =
                // 600 + 350.
                Assert.Equal("0,162,950", s.mdb.Scalar("select iOrderId||','||iClientId||','||cAmount from InvoiceHeader where iInvoiceInternalKey = @p0", iKey));
                // Each order is paid only its own part, 600 and 350, and both are marked paid.
                Assert.Equal("162:600:1;163:350:1", s.mdb.ExecuteScaler("select group_concat(iOrderId||':'||cPaid||':'||bPaid, ';') from Orders where iOrderId in (162, 163)"));
            }
        }

        [Fact]
        public void Client_UnpaidOrdersInTwoCurrencies_Msg117_NothingLoaded()
        {
            CScreen s = new CScreen("frmInvoice", "client", "169");
            using (s)
            {
                // Message 117 is the only message, and the grid stays empty.
                Assert.Equal(s.mdb.Msg(117, s.Token.eLang), CScreen.Answering(DialogResult.OK, () => s.Show()));
                Assert.Equal("", Lines(s));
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
                // Each answer produces a different message sequence: No gives 283 and then 1146,
                // while OK stops after 283.
                Assert.Equal(string.Join(";", System.Linq.Enumerable.Select(sMsgs.Split(','), n => s.mdb.Msg(int.Parse(n), s.Token.eLang))),
                    CScreen.Answering(eAnswer, () => s.Show()));
                s.Choose("ddlInvoiceType", "2");
                Assert.Equal(sLines, Lines(s));
                int iKey = Issue(s, sAmount);
                Assert.Equal("164," + sAmount, s.mdb.Scalar("select iOrderId||','||cAmount from InvoiceHeader where iInvoiceInternalKey = @p0", iKey));
                // Split(',')[0] keeps only the description; it works here because each case has
                // one line.
                Assert.Equal(sLines.Split(',')[0], s.mdb.Scalar("select group_concat(sDesc, ';') from InvoiceLines where iInvoiceInternalKey = @p0", iKey));
            }
        }

        [Theory]
        [InlineData(DialogResult.No, "טל טורס", "False", "חדר 101 - דני כהן,600.00;ארוחת ערב,100.00", "819.00")]
        [InlineData(DialogResult.OK, "דני כהן", "True", "מע\"מ,119.00", "119.00")]
        public void AgentOrderBeforeVat_NonVatToVatOffered_NoBillsTheOrder_YesTheVatToTheBookingClient(DialogResult eAnswer, string sClient, string sVat100, string sLines, string sTotal)
        {
            CScreen s = new CScreen("frmInvoice", "order", "166");
            using (s)
            {
                // The agency pays, without VAT, the order's prices before VAT: the balance adds the VAT.
                // Yes: the agency is VAT-exempt, so the order's VAT (17% of 700) goes to the booking client.
                Assert.Equal(s.mdb.Msg(1983, s.Token.eLang), CScreen.Answering(eAnswer, () => s.Show()));
                Assert.Equal(sClient, s.Value("tbsUserFullName"));
                Assert.Equal(sVat100, s.Doc.GetElementById("bVat100").GetAttribute("checked"));
                Assert.Equal("819.00₪", s.Doc.GetElementById("lblReservationTotal").InnerHtml);
                s.Choose("ddlInvoiceType", "2");
                Assert.Equal(sLines, Lines(s));
                Assert.Equal(sTotal, s.Value("tbcPrice"));
            }
        }

        [Fact]
        public void AgentOrderBeforeVat_TwoRooms_YesTheVatOfBoth()
        {
            CScreen s0 = new CScreen();
            // A second room, 300, on order 166: the VAT line is 17% of 600 + 300 + 100.
            s0.mdb.Execute("INSERT INTO Reservations (iItemId, iLineId, iOrderId, iLineType, iSubItemId, iRoomId, iClientId, dtStart, dtEnd, iLineStatus, iStatus, cPrice)" +
                " VALUES (1, 1663, 166, 0, 2, 0, 166, date('now', '-2 days'), date('now', '-2 days'), 1, 1, 300)");
            // The second screen opens on the database file where s0 added the 300 room, so the VAT
            // line becomes 17% × 1,000 = 170.00.
            using (CScreen s = CScreen.Again(s0.sDbFile, "frmInvoice", "order", "166"))
            {
                CScreen.Answering(DialogResult.OK, () => s.Show());
                s.Choose("ddlInvoiceType", "2");
                Assert.Equal("מע\"מ,170.00", Lines(s));
            }
        }

        [Theory]
        [InlineData(DialogResult.OK, "הזמנה 162 - חדר 101,600.00;הזמנה 163 - חדר 102,350.00", "950", "0", "162:600:1;163:350:1")]
        [InlineData(DialogResult.No, "חדר 102,350.00", "350", "163", "162:0:0;163:350:1")]
        public void OrderOfAClientWithOtherUnpaidOrders_AllOffered_YesCombines_NoTheOrder(DialogResult eAnswer, string sLines, string sTotal, string sOrderId, string sPaid)
        {
            CScreen s = new CScreen("frmInvoice", "order", "163");
            using (s)
            {
                // Message 106 offers the client's other unpaid order. OK combines 162 and 163,
                // while No bills 163 alone and leaves 162 unpaid (0:0).
                Assert.Equal(s.mdb.Msg(106, s.Token.eLang), CScreen.Answering(eAnswer, () => s.Show()));
                s.Choose("ddlInvoiceType", "2");
                Assert.Equal(sLines, Lines(s));
                Assert.Equal(sTotal + ".00", s.Value("tbcPrice"));
                // The combined bill is the client's, not the order's it was opened from: each order
                // its lines bill is paid its part.
                int iKey = Issue(s, sTotal);
                // A combined bill is stored with order 0, while a bill for one order keeps that
                // order's number.
                Assert.Equal(sOrderId + "," + sTotal, s.mdb.Scalar("select iOrderId||','||cAmount from InvoiceHeader where iInvoiceInternalKey = @p0", iKey));
                Assert.Equal(sPaid, s.mdb.ExecuteScaler("select group_concat(iOrderId||':'||cPaid||':'||bPaid, ';') from Orders where iOrderId in (162, 163)"));
            }
        }

        [Fact]
        public void OrderInDollars_Balance_InBothCurrencies_FollowsTheRateTyped()
        {
            CScreen s = new CScreen("frmInvoice", "order", "168");
            using (s)
            {
                CScreen.Answering(DialogResult.OK, () => s.Show());
                System.Func<string, string> Html = sId => s.Doc.GetElementById(sId).InnerHtml;
                // 500$ at today's 3.7; the invoice's 700₪ paid 189.19$ of it.
                Assert.Equal("500.00$|189.19$<br>700.00₪|310.81$<br>1,150.00₪", Html("lblReservationTotal") + "|" + Html("tbResBalance") + "|" + Html("tdBalance"));
                s.Type("tbcExchangeRate;1", "4");
                // Typing rate 4 recomputes only the shekel side: 310.81 × 4 = 1,243.24₪.
                Assert.Equal("310.81$<br>1,243.24₪", Html("tdBalance"));
            }
        }

        [Fact]
        public void OrderInvoicesReport_Printed_ReservationFormEventRaised()
        {
            CScreen s = new CScreen("frmInvoice", "order", "168");
            using (s)
            {
                CScreen.Answering(DialogResult.OK, () => s.Show());
                System.DateTime dtBefore = System.DateTime.Now.AddSeconds(-1);
                // The handler is registered before the click so it handles the report window the
                // click opens. It waits up to 5000 ms for the body to load before printing.
                CScreen.When<EZResMgr.frmSimpleHtml>(f => true, f =>
                {
                    WebBrowser wb = (WebBrowser)CScreen.FindControl(f, c => c is WebBrowser);
                    CScreen.Pump(() => wb.Document != null && wb.Document.Body != null && wb.Document.Body.InnerHtml.Length > 0, 5000);
                    ((Button)CScreen.FindControl(f, c => c.Name == "btPrint")).PerformClick();
                    f.Close();
                });
                s.Click("btOrderInvoices", 500);
                // Only print files written since dtBefore count; the second subtracted allows for
                // timestamp granularity. Single fails the test if none or more than one match.
                string sFile = System.Linq.Enumerable.Single(System.IO.Directory.GetFiles(s.Token.sDataDir, "Print_frmSimpleHtml_*.htm"), f => System.IO.File.GetLastWriteTime(f) >= dtBefore);
                Assert.Matches("מסמכי ההזמנה טיוטא</h3>.*<td>חשבונית</td><td>968</td><td>ג׳ון סמית</td><td>700.00</td>", System.IO.File.ReadAllText(sFile));

                string sEvent = null;
                // The assertion right after the click depends on the event being raised during
                // that click.
                s.Token.GeneralEvent.Raised += (sName, sParams) => sEvent = sName + " " + sParams;
                s.Click("btShowReservationForm_WithShowPaid");
                Assert.Equal("btShowReservationForm_WithShowPaid 1;168;0", sEvent);
            }
        }

        [Fact]
        public void BalancePanelAndOrderInvoicesReport_CountTheClientsInvoiceWithThePartItBilledToTheOrder()
        {
            string sDb;
            using (CScreen s1 = new CScreen("frmInvoice", "client", "162"))
            {
                CScreen.Answering(DialogResult.OK, () => s1.Show());
                s1.Choose("ddlInvoiceType", "2");
                // The first session issues one invoice for orders 162 and 163 (950) on the file
                // that the second session reopens.
                Issue(s1, "950");
                sDb = s1.sDbFile;
            }
            using (CScreen s = CScreen.Again(sDb, "frmInvoice", "order", "162"))
            {
                CScreen.Answering(DialogResult.OK, () => s.Show());
                // The panel: the order's total, what the client's document paid of it, the balance.
                Assert.Equal("600.00₪|600.00₪|0.00₪", s.Doc.GetElementById("lblReservationTotal").InnerHtml + "|" +
                    s.Doc.GetElementById("tbResBalance").InnerHtml + "|" + s.Doc.GetElementById("tdBalance").InnerHtml);
                string sHtml = null;
                CScreen.When<EZResMgr.frmSimpleHtml>(f => true, f =>
                {
                    WebBrowser wb = (WebBrowser)CScreen.FindControl(f, c => c is WebBrowser);
                    CScreen.Pump(() => wb.Document != null && wb.Document.Body != null && wb.Document.Body.InnerHtml.Length > 0, 5000);
                    sHtml = wb.Document.GetElementById("tblOrderInvoices").InnerText;
                    f.Close();
                });
                s.Click("btOrderInvoices", 500);
                // InnerText runs the cells together without separators, so the pattern allows any
                // document number between the type name and the client.
                Assert.Matches("חשבונית מס קבלה\\d+רותי שמעוני600.00", sHtml);
            }
        }

        [Fact]
        public void Order_AdvanceReceiptDeducted_InvoiceReceiptPaysTheRest_TheOrderPaidItsPrice()
        {
            // Order 171: a room of 600, its advance receipt 1998 (174, 200) and a credit note, which pays nothing.
            using (CScreen s = new CScreen("frmInvoice", "order", "171"))
            {
                Assert.Equal(s.mdb.Msg(1149, s.Token.eLang), CScreen.Answering(DialogResult.OK, () => s.Show()));
                // The total shown and the payment asked are the price less the ticked advance; the
                // engine takes that payment, the document bills the price.
                Assert.Equal(new[] { "400.00", "400.00" }, new[] { s.Value("tbcPrice"), s.Value("TendercPrice;0") });
                int iKey = Issue(s, "400");
                // The header bills 600, its tenders total 400, and the join row 174:200 has the
                // new document as base with the receipt's 200 deducted.
                Assert.Equal("2,600,400,174:200", s.mdb.Scalar("select iInvoiceType||','||cAmount||','||(select sum(cAmount) from InvoiceTender as T where T.iInvoiceInternalKey = IH.iInvoiceInternalKey)" +
                    "||','||(select group_concat(iInvInternalKey||':'||cAmount) from InvoiceJoin as IJ where IJ.iBaseInvInternalKey = IH.iInvoiceInternalKey) from InvoiceHeader as IH where iInvoiceInternalKey = @p0", iKey));
                // The advance receipt and the invoice-receipt's own payment, each once.
                Assert.Equal("600,1", s.mdb.ExecuteScaler("select cPaid||','||bPaid from Orders where iItemId = 1 and iOrderId = 171"));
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
                // An invoice bills the whole price and, issued, the receipt pays it.
                CScreen.Answering(DialogResult.OK, () => s.Choose("ddlInvoiceType", "0"));
                Assert.Equal("800.00", s.Value("tbcPrice"));
                // No tender is filled in, because the existing receipt pays the invoice.
                CScreen.Answering(DialogResult.OK, () => s.Click("btUpdate", 1500));
                Assert.Equal("0,165,800", s.mdb.ExecuteScaler("select iInvoiceType||','||iOrderId||','||cAmount from InvoiceHeader where iInvoiceInternalKey = 309"));
                // The new invoice 309 is the base, and the receipt (key 116) is joined to it. Only
                // rows with iLineStatus 1 are read.
                Assert.Equal("309:116", s.mdb.ExecuteScaler("select group_concat(iBaseInvInternalKey||':'||iInvInternalKey) from InvoiceJoin where iLineStatus = 1"));
            }
        }

        [Fact]
        public void ReceiptsOnly_DefaultReceipt_SuggestsThePriceLessWhatWasPaid()
        {
            CScreen s0 = new CScreen();
            // Both parameters are written before the screen reopens on the same file, so it starts
            // as a receipt.
            s0.mdb.SetParam(1, "bRecieptsOnly", "True");
            s0.mdb.SetParam(1, "iDefaultInvoiceType", "1");
            using (CScreen s = CScreen.Again(s0.sDbFile, "frmInvoice", "order", "165").Show())
            {
                Assert.Equal("1", s.Value("ddlInvoiceType"));
                // The suggested payment is 800 − the 300 already paid = 500.00.
                Assert.Equal(new[] { "800.00₪", "300.00₪", "500.00" }, new[] { s.Doc.GetElementById("lblReservationTotal").InnerHtml,
                    s.Doc.GetElementById("tbResBalance").InnerHtml, s.Value("TendercPrice;0") });
            }
        }
    }
}
