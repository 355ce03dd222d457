/*
 * Checks the item barcodes screen: listing its rows, filtering by sales segment, cancelling,
 * saving values that reappear on a restart from the same database file, and exporting a CSV. Rows
 * reads the page's numbered inputs up to the first missing one. Val returns null for a missing
 * element instead of throwing.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace GarveZo.Tests
{
    public class frmItemBarcodesTests
    {
        static ComboBox FileBox(Form f)
        {
            // The save dialog's file-name box is found as a combo box with the editable DropDown
            // style.
            return (ComboBox)CScreen.FindControl(f, c => c is ComboBox && ((ComboBox)c).DropDownStyle == ComboBoxStyle.DropDown);
        }

        static string Val(CScreen s, string sId)
        {
            HtmlElement el = s.Doc.GetElementById(sId);
            return el == null ? null : el.GetAttribute("value");
        }

        // The page's rows as "key desc code", in order.
        static string[] Rows(CScreen s)
        {
            // Indices stop at the first absent row, with a cap of 50 rows.
            return Enumerable.Range(0, 50).TakeWhile(i => s.Doc.GetElementById("tbsInternalKey;" + i) != null)
                .Select(i => Val(s, "tbsInternalKey;" + i) + " " + Val(s, "tbsDesc;" + i) + " " + Val(s, "tbsBarcode;" + i)).ToArray();
        }

        [Fact]
        public void List_FilterBySegment_Cancel()
        {
            using (CScreen s = new CScreen("frmItemBarcodes").Show())
            {
                string[] rows = Rows(s);
                Assert.Equal(8, rows.Length);
                Assert.Equal("1-1-1 חדר 101 ", rows[0]);
                Assert.Equal("חדר", Val(s, "tbsRoomType;0"));
                Assert.Equal("1-20-2 חברות וקבוצות ", rows[7]);
                Assert.Equal(3, s.Doc.GetElementById("ddliSalesSegment").Children.Count);
                // A segment leaves out extras and segments, and codes are per segment.
                s.mdb.Execute("insert into ItemBarcodes values (1, '1-1', 1, 'S1', '', '')");
                HtmlElement ddl = s.Doc.GetElementById("ddliSalesSegment");
                ddl.SetAttribute("value", "1");
                ddl.RaiseEvent("onchange");
                // With segment 1 chosen, four rows remain, and only 1-1-1 shows the code S1 that
                // was inserted for that segment.
                Assert.Equal(new[] { "1-1-1 חדר 101 S1", "1-1-2 חדר 102 ", "1-1-3 סוויטה 201 ", "1-10-1 מסעדה " }, Rows(s));
                s.Doc.GetElementById("btCancel").InvokeMember("click");
                // Cancel closes the form with DialogResult.Cancel.
                Assert.Equal(DialogResult.Cancel, s.form.DialogResult);
            }
        }

        [Fact]
        public void Save_ShownOnNextStart()
        {
            string sDb;
            using (CScreen s = new CScreen("frmItemBarcodes").Show())
            {
                sDb = s.sDbFile;
                // The values are set without raising change events, yet btUpdate still saves them,
                // and lblRemark confirms the save.
                s.Doc.GetElementById("tbsBarcode;0").SetAttribute("value", "4001");
                s.Doc.GetElementById("tbsProfitCenter;3").SetAttribute("value", "PC2");
                s.Doc.GetElementById("tbsAccIncome_MustVat").SetAttribute("value", "40000");
                s.Doc.GetElementById("btUpdate").InvokeMember("click");
                Assert.Equal("הנתונים נשמרו", s.Doc.GetElementById("lblRemark").InnerText);
            }
            using (CScreen s = CScreen.Again(sDb, "frmItemBarcodes").Show())
            {
                Assert.Equal("4001", Val(s, "tbsBarcode;0"));
                Assert.Equal("PC2", Val(s, "tbsProfitCenter;3"));
                Assert.Equal("40000", Val(s, "tbsAccIncome_MustVat"));
                // Segment 0 holds two ItemBarcodes rows after the save.
                Assert.Equal(2, s.mdb.ExecuteIntScalar("select count(*) from ItemBarcodes where iSalesSegment = 0"));
            }
        }

        [Fact]
        public void Export_WritesLinePerItem()
        {
            string sFile;
            using (CScreen s = new CScreen("frmItemBarcodes"))
            {
                // A name with a comma and quotes is quoted, its quotes doubled.
                s.mdb.Execute("update SubItems set sName = @p0 where iItemId = 1 and iSubItemId = 1", "חדר 101, \"ים\"");
                s.Show();
                sFile = Path.Combine(s.Token.sDataDir, "items.csv");
                // Answers the save dialog with the file name.
                CScreen.When<Form>(f => FileBox(f) != null && f.AcceptButton is Button, f =>
                {
                    // The path goes into the file-name box before the accept button is clicked, so
                    // the export writes to the data directory.
                    FileBox(f).Text = sFile;
                    ((Button)f.AcceptButton).PerformClick();
                });
                // The export click opens the save dialog that When answers.
                s.Doc.GetElementById("btExportXls").InvokeMember("click");
            }
            string[] lines = File.ReadAllLines(sFile);
            // One header line plus eight item lines, matching the eight rows listed on the page.
            Assert.Equal(9, lines.Length);
            Assert.Equal("iItemType,iItemInternalKey,iRoomId,iItemId,sDesc,sBarcode,sBarcode2,sProfitCenter", lines[0]);
            // The name with a comma is quoted and its quotes are doubled; the empty barcodes and
            // profit center stay blank.
            Assert.Equal("1,1,0,1,\"חדר 101, \"\"ים\"\"\",,,", lines[1]);
        }
    }
}
