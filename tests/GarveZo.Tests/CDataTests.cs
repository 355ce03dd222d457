/*
 * Calls CData's report functions directly on a new database, since a CScreen built with no
 * arguments starts the program but opens no screen, and checks the XML or DataSets they return.
 * Doc, Line and Pay insert document headers, their lines and their payment lines, all tied
 * together by iInvoiceInternalKey. Each test seeds its own rows, and Xml and Dec read the output
 * with XPath. A line's cAmount includes VAT and cVat is a rate: for example, 234 at 17 is 200 net
 * and 34 VAT.
 */
using System;
using System.Data;
using System.Linq;
using System.Xml;
using EZCommon;
using EZdb;
using Xunit;

namespace GarveZo.Tests
{
    /// <summary>
    /// CData's reports, called as a caller would on a new database, over rows put in by hand.
    /// </summary>
    public class CDataTests
    {
        /// <summary>
        /// Each report here runs from dtMar to dtMar.AddMonths(1), so every row dated in the next
        /// month falls outside it.
        /// </summary>
        static readonly DateTime dtMar = new DateTime(2024, 3, 1);

        static void Doc(CMdb mdb, int iKey, int iType, string sdtCreated)
        {
            // @p0 fills both iInternalKey and iInvoiceId, so each seeded document's number equals
            // its key.
            mdb.Execute("INSERT INTO InvoiceHeader (iItemId, iInvoiceInternalKey, iInvoiceId, iInvoiceType, iResItemId, iHPIndex, dtCreated) VALUES (1, @p0, @p0, @p1, 1, 0, @p2)",
                iKey, iType, sdtCreated);
        }

        /// <summary>
        /// iItemKey and iQty default to 0 and 1, so the sales tests need only an amount and a rate.
        /// The restaurant test passes both.
        /// </summary>
        static void Line(CMdb mdb, int iKey, int iLineId, decimal cAmount, decimal cVat, int iItemKey = 0, int iQty = 1)
        {
            mdb.Execute("INSERT INTO InvoiceLines (iItemId, iInvoiceInternalKey, iLineId, cAmount, cVat, iItemInternalKey, iQty) VALUES (1, @p0, @p1, @p2, @p3, @p4, @p5)",
                iKey, iLineId, cAmount, cVat, iItemKey, iQty);
        }

        static void Pay(CMdb mdb, int iKey, int iLineId, int iTenderId, decimal cAmount, string sDetails = null)
        {
            // Every payment here has currency 0 at rate 1. sDetails stays null unless a voucher
            // test passes one.
            mdb.Execute("INSERT INTO InvoiceTender (iItemId, iInvoiceInternalKey, iLineId, iTenderId, iCurrency, cAmount, cExchangeRate, sDetails) VALUES (1, @p0, @p1, @p2, 0, @p3, 1, @p4)",
                iKey, iLineId, iTenderId, cAmount, sDetails);
        }

        static XmlDocument Xml(string s)
        {
            XmlDocument x = new XmlDocument();
            x.LoadXml(s);
            return x;
        }

        static decimal Dec(XmlNode n, string sPath)
        {
            // Parses with the current culture. A missing node makes SelectSingleNode return null,
            // and reading InnerText on it then throws.
            return decimal.Parse(n.SelectSingleNode(sPath).InnerText);
        }

        [Fact]
        public void RptMaam_SumsSalesLessCreditsAndInputsAndGroupsVouchersByCompany()
        {
            CScreen s = new CScreen();
            Doc(s.mdb, 1, 0, "2024-03-05 10:00:00");
            Line(s.mdb, 1, 1, 234m, 17m);       // net 200, VAT 34
            Line(s.mdb, 1, 2, 50m, 0m);         // exempt
            Doc(s.mdb, 2, 3, "2024-03-06 10:00:00");
            Line(s.mdb, 2, 1, -117m, 17m);      // credit: net -100, VAT -17
            Doc(s.mdb, 3, 0, "2024-04-01 00:00:00");
            Line(s.mdb, 3, 1, 1170m, 17m);      // next month
            // The second row has iParentLineId 1. The inputs VAT asserted below is 10, not 10 + 5,
            // so only the parent row counts.
            s.mdb.Execute("INSERT INTO tblExpenses (iItemId, iHPIndex, iLineId, iParentLineId, dtValue, cAmountNoVat, cVat, cAmount) VALUES " +
                "(1, 0, 1, 0, '2024-03-07', 100, 10, 110), (1, 0, 2, 1, '2024-03-07', 20, 5, 25)");   // the second: a depreciation year
            // The 3 before the dash matches iVoucherId 3 in VoucherTypes below, and the part after
            // ";" is the voucher number the vouchers report lists.
            Pay(s.mdb, 1, 1, 5, 100m, "3-Gift;A100");
            Pay(s.mdb, 1, 2, 5, 50m, "3-Gift;A101");
            s.mdb.Execute("INSERT INTO VoucherTypes (iItemId, iVoucherId, sDesc, iCompanyId) VALUES (1, 3, 'Gift', 5)");
            s.mdb.Execute("INSERT INTO Clients (iItemId, iClientId, sFullName) VALUES (1, 5, 'Isracard')");

            // Document 3 lies in the next month, so its 1170 line is excluded.
            XmlDocument x = Xml(CData.sXmlRptMaam(s.Token, s.mdb, false, 1, 0, "VAT", dtMar, dtMar.AddMonths(1)));
            XmlNodeList tables = x.SelectNodes("/NewDataSet/Table");
            Assert.Equal(2, tables.Count);
            Assert.Equal(17m, Dec(tables[0], "cSumVat"));              // sales: 34 - 17
            // Exempt is the 50 line at rate 0. Taxable is the net 200 less the credit's net 100,
            // which is 100. Both are compared as raw text.
            Assert.Equal("50", tables[0].SelectSingleNode("cSumPatur").InnerText);
            Assert.Equal("100", tables[0].SelectSingleNode("cSumHayav").InnerText);
            Assert.Equal(-10m, Dec(tables[1], "cSumVat"));             // inputs, deducted
            // The total is the sales VAT less the inputs VAT: 17 - 10 = 7.
            Assert.Equal(7m, Dec(x, "/NewDataSet/cTotalVat"));
            // This test seeds no business number, so it comes from the new database's own setup.
            Assert.Equal("512345678", x.SelectSingleNode("/NewDataSet/HPNumber").InnerText);

            x = Xml(CData.sXmlRptVouchers(s.Token, s.mdb, false, 1, 0, "Vouchers", dtMar, dtMar.AddMonths(1)));
            XmlNode company = x.SelectSingleNode("/NewDataSet/Company");
            Assert.Equal("Isracard", company.SelectSingleNode("sCompanyName").InnerText);
            Assert.Equal("Gift", company.SelectSingleNode("VoucherType/sVoucherName").InnerText);
            // Both vouchers of type 3 fall under that type's company (iCompanyId 5), in the order
            // of their numbers.
            Assert.Equal(new[] { "A100", "A101" }, company.SelectNodes("VoucherType/Table/sVoucherNo").Cast<XmlNode>().Select(n => n.InnerText));
        }

        [Fact]
        public void Calc_bHasTenderLines_MarksTheDocumentsWithPaymentLines()
        {
            CScreen s = new CScreen();
            Doc(s.mdb, 1, 1, "2024-03-05 10:00:00");
            Pay(s.mdb, 1, 1, 1, 100m);
            Doc(s.mdb, 2, 0, "2024-03-05 11:00:00");

            // Document 1 has a payment line and document 2 has none, so the flags asserted below
            // are 1 and 0. The run also stamps the dtLastbHasTenderLines parameter.
            CData.Calc_bHasTenderLines(s.mdb);

            Assert.Equal(1, Convert.ToInt32(s.mdb.Scalar("SELECT bHasTenderLines FROM InvoiceHeader WHERE iInvoiceInternalKey = 1")));
            Assert.Equal(0, Convert.ToInt32(s.mdb.Scalar("SELECT bHasTenderLines FROM InvoiceHeader WHERE iInvoiceInternalKey = 2")));
            // The five-minute window only proves the stamp was written by this run, not its exact
            // time.
            Assert.True(s.mdb.GetdtParam("dtLastbHasTenderLines") > DateTime.Now.AddMinutes(-5));
        }

        [Fact]
        public void RecieptsDeposits_CarriesTheOpeningBalanceThroughReceiptsAndDeposits()
        {
            CScreen s = new CScreen();
            Doc(s.mdb, 1, 1, "2024-02-20 10:00:00");
            Pay(s.mdb, 1, 1, 1, 100m);          // cash, not deposited before March
            Pay(s.mdb, 1, 2, 2, 500m);          // cheque, deposited in February
            Doc(s.mdb, 2, 1, "2024-03-05 10:00:00");
            Pay(s.mdb, 2, 3, 1, 200m);
            Pay(s.mdb, 2, 4, 2, 300m);
            Doc(s.mdb, 3, 1, "2024-03-15 10:00:00");
            Pay(s.mdb, 3, 5, 1, 50m);
            // Deposit 1 falls before the month, and deposit 2 falls within it.
            s.mdb.Execute("INSERT INTO DepositHeader (iItemId, iDepositId, iResItemId, iHPIndex, dtDate) VALUES (1, 1, 1, 0, '2024-02-25 09:00:00'), (1, 2, 1, 0, '2024-03-10 09:00:00')");
            s.mdb.Execute("INSERT INTO DepositLines (iItemId, iDepositId, iLineId, iInvoiceTenderLineId) VALUES (1, 1, 1, 2), (1, 2, 2, 1), (1, 2, 3, 3), (1, 2, 4, 4)");

            XmlDocument x = Xml(CData.xmlRptRecieptsDeposits(s.Token, s.mdb, false, 1, 1, "Deposits", 0, dtMar, dtMar.AddMonths(1)));

            XmlNodeList tables = x.SelectNodes("/NewDataSet/Table");
            // Seven rows come out in this order. The tables indexes below rely on it.
            Assert.Equal("3 0 0 1 2 0 3", string.Join(" ", tables.Cast<XmlNode>().Select(t => t.SelectSingleNode("iLineType").InnerText)));
            const string sCash = "CashStateNode[iTenderId=1 and iCurrency=0]/fcAmount";
            // The opening cash is the earlier 100, still undeposited when the month starts. The
            // earlier cheque was already deposited, so it is not carried over.
            Assert.Equal(100m, Dec(tables[0], sCash));
            Assert.Equal(300m, Dec(tables[2], "fcCheck_0"));
            Assert.Equal(3, tables[3].SelectNodes("Details").Count);
            // The in-month deposit holds three lines: 100 + 200 + 300 = 600.
            Assert.Equal(600m, tables[3].SelectNodes("Details/fcAmount").Cast<XmlNode>().Sum(n => decimal.Parse(n.InnerText)));
            Assert.Equal(0m, Dec(tables[4], sCash));                  // all deposited
            Assert.Equal(50m, Dec(tables[6], sCash));
        }

        [Fact]
        public void MonthlyPayments_IndexesTheCpiLinkedPaymentsAndFiltersByApartmentAndOwner()
        {
            CScreen s = new CScreen();
            // The order's cCPI is 100 and the last CPI is 105, so indexed rent is 1000 × 1.05 =
            // 1050.
            s.mdb.SetParam("cLastCPI", "105");
            s.mdb.Execute("INSERT INTO Orders (iItemId, iOrderId, iStatus, iClientId, cCPI) VALUES (1, 10, 1, 7, 100)");
            s.mdb.Execute("INSERT INTO Clients (iItemId, iClientId, sFullName) VALUES (1, 7, 'Dana')");
            s.mdb.Execute("INSERT INTO SubItems (iItemId, iSubItemId, sName, iQty) VALUES (1, 5, 'Apt', 1)");
            s.mdb.Execute("INSERT INTO tblSIRoomsNames (iItemId, iSubItemId, iRoomId, sRoomName, iPropertyOwnerClientId) VALUES (1, 5, 3, 'Apt 3', 8)");
            s.mdb.Execute("INSERT INTO Reservations (iItemId, iLineId, iOrderId, iLineType, iSubItemId, iRoomId, dtStart, iLineStatus) VALUES (1, 1, 10, 0, 5, 3, '2024-01-15 00:00:00', 1)");
            s.mdb.Execute("INSERT INTO Adds (iItemId, iLineId, iOrderId, iLineType, iResLineId, iExtraId, sDesc) VALUES (1, 1, 10, 0, 1, 9, 'Parking')");
            s.mdb.Execute("INSERT INTO ItemExtrasPriceList (iItemId, iExtraId, sDesc, bCPI) VALUES (1, 9, 'Parking', 0)");
            // Three rent payments of 1000 use ref type 1, and only index 0 is billed, by invoice
            // 900. The single 200 of ref type 2 is the parking extra, whose bCPI is 0, so it is
            // not indexed.
            s.mdb.Execute("INSERT INTO ResMonthlyPayments (iItemId, iOrderId, iRefType, iRefId, iPaymentIndex, cAmount, iInvoiceInternalKey) VALUES " +
                "(1, 10, 1, 1, 0, 1000, 900), (1, 10, 1, 1, 1, 1000, 0), (1, 10, 1, 1, 2, 1000, 0), (1, 10, 2, 1, 1, 200, 0)");
            s.mdb.Execute("INSERT INTO InvoiceHeader (iItemId, iInvoiceInternalKey, iInvoiceId, iInvoiceType) VALUES (1, 900, 44, 0)");

            XmlDocument x = Xml(CData.xmlResMonthlyPaymentsBalance(s.Token, s.mdb, 1, 10, eOrderLineType_t.Reservation, "Balance"));
            XmlNode order = x.SelectSingleNode("/NewDataSet/Order");
            // 3 × 1000 + 200 = 3200 before indexing, and 3 × 1050 + 200 = 3350 after.
            Assert.Equal(3200m, Dec(order, "cTotal"));
            Assert.Equal(3350m, Dec(order, "cTotal_PlusCPI"));       // rent 3 x 1050, parking not linked
            Assert.Equal("44", order.SelectSingleNode("Table/iInvoiceId").InnerText);
            Assert.Equal(new DateTime(2024, 2, 1).ToShortDateString(), order.SelectNodes("Table/dtPayment")[1].InnerText);

            // The window holds payment index 1: the 1050 rent and the 200 parking. Room 3 and
            // owner 8 match the seeded room, while room 4 or owner 9 below match nothing.
            DataSet ds = CData.dsMonthlyPayments(s.Token, s.mdb, false, 1, "", new DateTime(2024, 2, 1), dtMar, 3, 8);
            Assert.Equal(new[] { 1050.0, 200.0 }, ds.Tables[0].Rows.Cast<DataRow>().Select(r => Convert.ToDouble(r["cAmountAfterCPI"])));
            Assert.Equal(2, ds.Tables["MoreInfo"].Rows.Count);
            Assert.Empty(CData.dsMonthlyPayments(s.Token, s.mdb, false, 1, "", new DateTime(2024, 2, 1), dtMar, 4, 0).Tables[0].Rows);
            Assert.Empty(CData.dsMonthlyPayments(s.Token, s.mdb, false, 1, "", new DateTime(2024, 2, 1), dtMar, 0, 9).Tables[0].Rows);

            // Over the whole range all four payments count. The 1000 billed is index 0, the only
            // payment with an invoice.
            DataRow apt = CData.dsMonthlyPayments_AptMng(s.Token, s.mdb, false, 1, "", new DateTime(2024, 1, 1), new DateTime(2024, 4, 1)).Tables[0].Rows[0];
            Assert.Equal(4, Convert.ToInt32(apt["iPayments"]));
            Assert.Equal(3350.0, Convert.ToDouble(apt["cAmountAfterCPI"]));
            Assert.Equal(1000.0, Convert.ToDouble(apt["cBilled"]));
        }

        [Fact]
        public void RestaurantStatistics_PricesBoardMealsAndFiltersBySubDepartment()
        {
            CScreen s = new CScreen();
            s.mdb.Execute("INSERT INTO Extras (iItemId, iExtraId, sDesc, iSubDeptId) VALUES (1, 21, 'Pasta', 2), (1, 22, 'Breakfast', 3)");
            // These two parameters price extra 22 at 25 each when its line amount is 0.
            s.mdb.SetParam(1, eParam.iDefaultInPriceMeal_1.ToString(), "22");
            s.mdb.SetParam(1, eParam.cDefaultInPriceMealValue_1.ToString(), "25");
            Doc(s.mdb, 1, 2, "2024-03-05 10:00:00");
            Line(s.mdb, 1, 1, 80m, 17m, 21, 2);
            Line(s.mdb, 1, 2, 0m, 17m, 22, 3);  // in the board: 3 x 25

            DataSet ds = CData.dsRptRestuarantStatistics(s.Token, s.mdb, false, 1, "", dtMar, dtMar.AddMonths(1), eRptGroupBy_t.ByItem);
            // 80 for the pasta line plus 3 × 25 for the board breakfasts gives 155.
            Assert.Equal(155.0, ds.Tables[0].Rows.Cast<DataRow>().Sum(r => Convert.ToDouble(r["cAmount"])));
            // Sub-department 2 holds only extra 21.
            ds = CData.dsRptRestuarantStatistics(s.Token, s.mdb, false, 1, "", dtMar, dtMar.AddMonths(1), eRptGroupBy_t.BySubDept, 2);
            Assert.Equal("Pasta", ds.Tables[0].Rows.Cast<DataRow>().Single()["sItemName"]);

            ds = CData.dsRptRestuarantStatistics_Qty(s.Token, s.mdb, false, 1, "", dtMar, dtMar.AddMonths(1));
            // Quantities come grouped per item, in name order.
            Assert.Equal(new[] { "Breakfast:3", "Pasta:2" }, ds.Tables[0].Rows.Cast<DataRow>().Select(r => r["sItemName"] + ":" + r["iQty"]));
        }

        [Fact]
        public void RevenueByInv_ListsTheSalesLinesOfThePeriodWithCreditsNegative()
        {
            CScreen s = new CScreen();
            Doc(s.mdb, 1, 0, "2024-03-05 10:00:00");
            Doc(s.mdb, 2, 3, "2024-03-06 10:00:00");
            Doc(s.mdb, 3, 1, "2024-03-07 10:00:00");
            Doc(s.mdb, 4, 0, "2024-04-01 10:00:00");
            Line(s.mdb, 1, 1, 117, 17);
            Line(s.mdb, 2, 1, 58.5m, 17);
            Line(s.mdb, 3, 1, 500, 0);
            Line(s.mdb, 4, 1, 99, 17);
            // Documents 1 and 2 fall in the month. Document 3, of type 1, and document 4, in the
            // next month, are left out. Net amounts are 117 / 1.17 = 100 and the credit's 58.5 /
            // 1.17 = 50, counted as -50, so the sum is 50.
            DataTable dt = CData.dsRptRevenueByInv(s.Token, s.mdb, false, 1, "Rpt", dtMar, dtMar.AddMonths(1), eIncludeCouponsAndMimushim_t.CouponsAndMimushimSeparately, false).Tables[0];
            Assert.Equal(new[] { 1, 2 }, dt.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["iInvoiceInternalKey"])));
            Assert.Equal(50m, dt.Rows.Cast<DataRow>().Sum(r => Convert.ToDecimal(r["cAmountNoVat"])));
        }
    }
}
