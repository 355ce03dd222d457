/*
 * Checks the screen that assigns hash-export account codes to the head office's sales segments and
 * branches. Value gives null for an id not on the page, so a null marks where a list ends. Codes
 * typed into the rows are saved by btUpdate as item 1 params whose names end in the segment or
 * branch id, then read back after reopening with CScreen.Again; btCancel leaves them unsaved.
 */
using System.Windows.Forms;
using Xunit;

namespace GarveZo.Tests
{
    public class frmHashExport_AccClientTests
    {
        static string Value(CScreen s, string sId)
        {
            HtmlElement el = s.Doc.GetElementById(sId);
            return el == null ? null : el.GetAttribute("value");
        }

        [Fact]
        public void ShowsSegmentsAndBranchesOfTheHeadOffice()
        {
            using (CScreen s = new CScreen("frmHashExport_AccClient").Show())
            {
                Assert.Equal("לקוחות פרטיים", Value(s, "tbsDesc;0"));
                Assert.Equal("חברות וקבוצות", Value(s, "tbsDesc;1"));
                Assert.Equal("", Value(s, "tbsDesc;2"));
                // Row 1 carries segment 2 in iSalesSegment, the id its saved param name ends with.
                Assert.Equal("2", s.Doc.GetElementById("tbsDesc;1").GetAttribute("iSalesSegment"));
                // The head office itself is no branch: its branch (item 2) is the first row.
                Assert.Equal("מלון הים - אילת", Value(s, "tbsBrDesc;0"));
                Assert.Equal("", Value(s, "tbsBrDesc;1"));
                Assert.Null(Value(s, "tbsBrDesc;2"));
            }
        }

        [Fact]
        public void SavedCodesShowOnNextStart()
        {
            string sDb;
            using (CScreen s = new CScreen("frmHashExport_AccClient").Show())
            {
                sDb = s.sDbFile;
                s.Doc.GetElementById("tbsBarcode;1").SetAttribute("value", "30002");
                s.Doc.GetElementById("tbsBrBarcode2;0").SetAttribute("value", "40012");
                s.Doc.GetElementById("btUpdate").InvokeMember("click");
                Assert.Equal(DialogResult.OK, s.form.DialogResult);
                // tbsBarcode;1 is saved under the SaleSeg_MustVat name with segment 2, and the
                // branch's second field tbsBrBarcode2;0 under Branch_NoNeedVat with branch item 2.
                Assert.Equal("30002", s.mdb.GetParam(1, "HashAccClient_SaleSeg_MustVat_2"));
                Assert.Equal("40012", s.mdb.GetParam(1, "HashAccClient_Branch_NoNeedVat_2"));
            }
            using (CScreen s = CScreen.Again(sDb, "frmHashExport_AccClient").Show())
            {
                Assert.Equal("30002", Value(s, "tbsBarcode;1"));
                Assert.Equal("40012", Value(s, "tbsBrBarcode2;0"));
                // The branch's first code field, never typed into, comes back empty.
                Assert.Equal("", Value(s, "tbsBrBarcode;0"));
            }
        }

        [Fact]
        public void CancelSavesNothing()
        {
            using (CScreen s = new CScreen("frmHashExport_AccClient").Show())
            {
                s.Doc.GetElementById("tbsBarcode;0").SetAttribute("value", "30001");
                s.Doc.GetElementById("btCancel").InvokeMember("click");
                Assert.Equal(DialogResult.Cancel, s.form.DialogResult);
                Assert.Equal("", s.mdb.GetParam(1, "HashAccClient_SaleSeg_MustVat_1"));
            }
        }
    }
}
