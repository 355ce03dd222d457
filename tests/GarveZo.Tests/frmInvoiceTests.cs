using System.Windows.Forms;
using Xunit;

namespace GarveZo.Tests
{
    /// <summary>
    /// The invoice screen, started as "GarveZo.exe frmInvoice [word numbers]" on the seed.
    /// </summary>
    public class frmInvoiceTests
    {
        private static string Value(CScreen s, string sId)
        {
            HtmlElement h = s.Doc.GetElementById(sId);
            return h == null ? null : h.GetAttribute("value");
        }

        [Fact]
        public void Opens_WithBusinessName_LineZero_PaymentRowZero()
        {
            using (CScreen s = new CScreen("frmInvoice").Show())
            {
                Assert.Equal("מלון הים בע\"מ - 512345678", s.Doc.GetElementById("lblInvoiceBusinessName").InnerText);
                Assert.NotNull(s.Doc.GetElementById("tbsDesc;0"));
                Assert.NotNull(s.Doc.GetElementById("TenderId;0"));
                Assert.Equal("2", Value(s, "ddlInvoiceType"));
            }
        }
    }
}
