using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace GarveZo.Tests
{
    /// <summary>
    /// frmExpenses as the start builds it (seed: types 1 electricity full, 2 phone partial 50% /
    /// VAT 50%, 3 furniture depreciation 10%; rooms 1~1~0, 1~1~1 "101", 1~1~2 "102"; VAT 17%),
    /// and the rules of CExpenseLine.CalcLine.
    /// </summary>
    public class frmExpensesTests
    {
        // ---- the rules of CalcLine -------------------------------------------------------

        private static CExpenseLine Line(CScreen s, short iExpenseId, decimal cInput, DateTime dtValue)
        {
            CExpenseLine l = new CExpenseLine(s.mdb, 17);
            l.iExpenseId = iExpenseId;
            l.dtValue = dtValue;
            l.cInputAmount = cInput;
            return l;
        }

        [Theory]
        // Full type, VAT fully reclaimed: 1170 gross gives net 1000 and VAT 170.
        [InlineData(1, 100, 1170, 1000, 170)]
        // Full type without VAT reclaim: the whole input is net, no VAT.
        [InlineData(1, 0, 1170, 1170, 0)]
        // Partial 50%, VAT 50%: half of 1170 = 585, net 500, VAT (585 - 500) * 50% = 42.5.
        [InlineData(2, 50, 1170, 500, 42.5)]
        public void CalcLine_PartialAndVatPartiality(short iExpenseId, int iVatPartiality, decimal cInput, decimal cNet, decimal cVat)
        {
            using (CScreen s = new CScreen())
            {
                s.mdb.Execute("UPDATE ExpensesTypes SET cVatPartiality = @p0 WHERE iExpenseId = @p1", iVatPartiality, iExpenseId);
                CExpenseLine l = Line(s, iExpenseId, cInput, new DateTime(2025, 3, 10));
                Assert.Equal(cNet, Math.Round(l.cAmountNoVat, 2));
                Assert.Equal(cVat, Math.Round(l.cVat, 2));
                Assert.Equal(cNet, Math.Round(l.cAmount, 2));
                Assert.False(l.bHasChild);
            }
        }

        [Fact]
        public void CalcLine_DepreciationSplitsOverYears()
        {
            using (CScreen s = new CScreen())
            {
                // 11700 gross, net 10000, 10% a year; value day 1 July 2025 = day 182 of 365.
                CExpenseLine l = Line(s, 3, 11700, new DateTime(2025, 7, 1));
                decimal cFirst = 184m / 365m * 1000m;
                Assert.True(l.bHasChild);
                Assert.Equal(10000m, Math.Round(l.cAmountNoVat, 2));
                Assert.Equal(Math.Round(cFirst, 2), Math.Round(l.cAmount, 2));
                CExpenseLine[] aChilds = l._lstChilds.lstExpenseLines.Cast<CExpenseLine>().ToArray();
                // Nine whole years of 1000, the tenth takes the rest; each on 1 January.
                Assert.Equal(10, aChilds.Length);
                Assert.All(aChilds.Take(9), c => Assert.Equal(1000m, Math.Round(c.cAmount, 2)));
                Assert.Equal(Math.Round(1000m - cFirst, 2), Math.Round(aChilds[9].cAmount, 2));
                Assert.Equal(new DateTime(2026, 1, 1), aChilds[0].dtValue);
                Assert.Equal(new DateTime(2035, 1, 1), aChilds[9].dtValue);
                Assert.Equal(10000m, Math.Round(l.cAmount + aChilds.Sum(c => c.cAmount), 2));
            }
        }
    }
}
