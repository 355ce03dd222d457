/*
 * Checks the Z report of one cash register for a single day. Pay seeds one document with one
 * payment line per call. Fill runs CRptZ2.Fill for that day and register. The tests then read
 * either the report's totals or the text Print appends to PosPrinter.txt in the data folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using EZdb;
using Xunit;

namespace GarveZo.Tests
{
    public class CRptZ2Tests
    {
        static readonly DateTime dtDay = new DateTime(2024, 3, 10);

        /// <summary>
        /// A document of 10 March 2024 at cash register iCashReg with one payment line.
        /// </summary>
        static void Pay(CMdb mdb, int iKey, int iCashReg, int iTenderId, short iCurrency, decimal cAmount, decimal cRate, short iCardId = 0)
        {
            // The key fills iInvoiceId here and iLineId in the tender row, so each call needs a
            // distinct key.
            mdb.Execute("INSERT INTO InvoiceHeader (iItemId, iInvoiceInternalKey, iInvoiceType, iInvoiceId, iResItemId, iHPIndex, iCashRegistrNo, dtCreated) VALUES (1, @p0, 1, @p0, 1, 0, @p1, '2024-03-10 12:00:00')",
                iKey, iCashReg);
            mdb.Execute("INSERT INTO InvoiceTender (iItemId, iInvoiceInternalKey, iLineId, iTenderId, iCurrency, cAmount, cExchangeRate, iCardId) VALUES (1, @p0, @p0, @p1, @p2, @p3, @p4, @p5)",
                iKey, iTenderId, (int)iCurrency, cAmount, cRate, (int)iCardId);
        }

        static CRptZ2 Fill(CScreen s, short iCashReg)
        {
            CRptZ2 rpt = new CRptZ2(s.Token, s.mdb);
            rpt.Fill(false, 1, 1, 0, "Z", dtDay, dtDay.AddDays(1), false, EZMiscForms.eLocation_t.All, 0, 0, iCashReg,
                EZBrain.eCashRegHistory_ActionType_t.ActionRptZ, 7, true);
            return rpt;
        }

        [Fact]
        public void Print_WritesTheZReportOfTheRegisterToThePosPrinter()
        {
            CScreen s = new CScreen();
            Pay(s.mdb, 1001, 2, 1, 0, 500m, 1m);      // cash in shekels
            Pay(s.mdb, 1002, 2, 1, 1, 370m, 3.7m);    // cash: 100 dollars
            Pay(s.mdb, 1003, 2, 2, 0, 1200m, 1m);     // a cheque
            Pay(s.mdb, 1004, 3, 1, 0, 999m, 1m);      // another register's
            // This row on register 2 supplies the time printed on the date line.
            s.mdb.Execute("INSERT INTO CashRegisterHistory (iItemId, iLineId, iCashRegisterNo, iActionType, dtCreated) VALUES (1, 7, 2, 1, '2024-03-10 23:30:00')");
            CRptZ2 rpt = Fill(s, 2);
            // The declared 550 is set off against the 500 of shekel cash, giving the difference of
            // 50 asserted below.
            rpt.cCashierDeclaration = 550m;

            string sFile = Path.Combine(s.Token.sDataDir, "PosPrinter.txt");
            // The file may already hold earlier prints, so only the bytes written after iStart are
            // read.
            int iStart = File.Exists(sFile) ? File.ReadAllBytes(sFile).Length : 0;
            rpt.Print();
            byte[] ab = File.ReadAllBytes(sFile);
            // Trimming removes the padding at both ends of each line, while the spacing inside a
            // line is still compared exactly.
            string[] asLines = Encoding.UTF8.GetString(ab, iStart, ab.Length - iStart).Split('\n').Select(l => l.Trim()).ToArray();

            Assert.Contains("דוח Z 7 - 7", asLines);
            Assert.Contains("מלון הים בע\"מ", asLines);
            Assert.Contains("512345678", asLines);
            Assert.Contains("תאריך: " + dtDay.ToShortDateString() + " 23:30", asLines);
            Assert.Contains("מזומן     ₪  1   " + 500m.ToString("N2"), asLines);
            // 370 at rate 3.7 prints as 100 in dollars.
            Assert.Contains("מזומן     $  1   " + 100m.ToString("N2"), asLines);
            Assert.Contains("צ'ק       ₪  1   " + 1200m.ToString("N2"), asLines);
            // 500 + 370 + 1200 = 2070 in shekels over 3 payments. Register 3's 999 is left out.
            Assert.Contains("סה\"כ:     ₪  3   " + 2070m.ToString("N2"), asLines);
            // Only the shekel cash is compared with the declaration.
            Assert.Contains("הפרש:     ₪    " + 50m.ToString("N2"), asLines);
            Assert.Contains("*** סוף ***", asLines);
        }

        [Fact]
        public void Fill_PricesCouponsByTheirTypeAndCountsOnlyCountryCashAsCash()
        {
            CScreen s = new CScreen();
            Pay(s.mdb, 2001, 0, 1, 0, 100m, 1m);
            // Coupon lines carry amount 0. Their price comes from the coupon type, card 1.
            Pay(s.mdb, 2002, 0, 10, 0, 0m, 1m, 1);    // two dinner coupons, 25 each
            Pay(s.mdb, 2003, 0, 10, 0, 0m, 1m, 1);
            Pay(s.mdb, 2004, 0, 1, 2, 400m, 4m);      // 100 euros

            CRptZ2 rpt = Fill(s, 0);

            // 100 cash + 25 + 25 for the coupons + 400 for the euros, converted at rate 4, gives
            // 550. cTotalCash is only the 100 in currency 0.
            Assert.Equal(550m, rpt.cSum());
            Assert.Equal(100m, rpt.cTotalCash);
        }
    }
}
