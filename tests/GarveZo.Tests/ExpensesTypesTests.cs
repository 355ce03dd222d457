/*
 * Drives the expense-types grid through its HTML document: Value reads a field, Type sets one and
 * raises the event the screen reacts to, and Column reads a column of the row found by
 * description. Element ids end in the row index, as in "tbsDesc;3". The seed gives three types in
 * rows 0 to 2 and one blank row 3. Each test opens its own CScreen, presses btUpdate or btCancel
 * and checks the stored rows. The save test reopens the same database with CScreen.Again.
 */
using System.Windows.Forms;
using Xunit;

namespace GarveZo.Tests
{
    public class ExpensesTypesTests
    {
        private static string Value(CScreen s, string sId) { return s.Doc.GetElementById(sId).GetAttribute("value"); }

        /// <summary>
        /// Setting the value attribute alone raises no event, so the helper follows it with a click
        /// for ids starting with "ddl" and an onblur for any other field, which is when the screen
        /// reads typed text.
        /// </summary>
        private static void Type(CScreen s, string sId, string sValue)
        {
            HtmlElement el = s.Doc.GetElementById(sId);
            el.SetAttribute("value", sValue);
            if (sId.StartsWith("ddl"))
                el.InvokeMember("click");
            else
                el.RaiseEvent("onblur");
        }

        private static object Column(CScreen s, string sColumn, string sDesc)
        {
            // The column name is pasted into the SQL while the description goes in as @p0, so
            // sColumn must be a fixed column name; a description with no row gives null, as the
            // Cancel test expects.
            return s.mdb.Scalar("SELECT " + sColumn + " FROM ExpensesTypes WHERE sDesc = @p0", sDesc);
        }

        [Fact]
        public void Lists_the_items_types_and_one_blank_row()
        {
            using (CScreen s = new CScreen("ExpensesTypes").Show())
            {
                Assert.Equal("חשמל", Value(s, "tbsDesc;0"));
                Assert.Equal("2", Value(s, "ddl;2"));
                Assert.Equal("10.00", Value(s, "tbcDepreciation;2"));
                // Row 2 is of kind 2, and for that kind the partiality field shows dashes instead
                // of a number.
                Assert.Equal("--------------------", Value(s, "tbcPartiality;2"));
                Assert.Equal("", Value(s, "tbsDesc;3"));
                Assert.Null(s.Doc.GetElementById("tbsDesc;4"));
            }
        }

        [Fact]
        public void A_new_type_is_saved_and_listed_on_the_next_start()
        {
            string sDb;
            using (CScreen s = new CScreen("ExpensesTypes").Show())
            {
                sDb = s.sDbFile;
                Type(s, "tbsDesc;3", "ניקיון");
                // A description typed into the blank row makes the screen append a new blank row
                // 4.
                Assert.NotNull(s.Doc.GetElementById("tbsDesc;4"));
                Type(s, "ddl;3", "1");
                Type(s, "tbcPartiality;3", "40");
                s.Doc.GetElementById("btUpdate").InvokeMember("click");
                Assert.Equal(DialogResult.OK, s.form.DialogResult);
                Assert.Equal(1L, System.Convert.ToInt64(Column(s, "iExpenseType", "ניקיון")));
                Assert.Equal(40m, Column(s, "cPartiality", "ניקיון"));
            }
            using (CScreen s = CScreen.Again(sDb, "ExpensesTypes").Show())
                Assert.Equal("ניקיון", Value(s, "tbsDesc;3"));
        }

        [Fact]
        public void Editing_a_type_saves_its_kind_and_clamped_percentages()
        {
            using (CScreen s = new CScreen("ExpensesTypes").Show())
            {
                // Switching row 1 to kind 2 enables depreciation and disables partiality; on save,
                // depreciation 150 is stored as 100, VAT partiality -5 as 0, owner share -1 as
                // 100, and the disabled partiality as 0.
                Type(s, "ddl;1", "2");
                Assert.Equal("False", s.Doc.GetElementById("tbcDepreciation;1").GetAttribute("disabled"));
                Assert.Equal("True", s.Doc.GetElementById("tbcPartiality;1").GetAttribute("disabled"));
                Type(s, "tbcDepreciation;1", "150");
                Type(s, "tbcVatPartiality;1", "-5");
                Type(s, "tbcPropOwner;1", "-1");
                s.Doc.GetElementById("btUpdate").InvokeMember("click");
                Assert.Equal(2L, System.Convert.ToInt64(Column(s, "iExpenseType", "טלפון")));
                Assert.Equal(100m, Column(s, "cDepreciation", "טלפון"));
                Assert.Equal(0m, Column(s, "cPartiality", "טלפון"));
                Assert.Equal(0m, Column(s, "cVatPartiality", "טלפון"));
                Assert.Equal(100m, Column(s, "cPropOwner", "טלפון"));
            }
        }

        [Fact]
        public void A_flagged_row_without_description_is_skipped()
        {
            using (CScreen s = new CScreen("ExpensesTypes").Show())
            {
                // Row 3 gets a VAT value but no description, and row 0 loses its description; the
                // table still has three rows and row 1 keeps its old description, so neither row
                // was added or overwritten.
                Type(s, "tbcVatPartiality;3", "30");
                Type(s, "tbsDesc;0", "");
                s.Doc.GetElementById("btUpdate").InvokeMember("click");
                Assert.Equal(3L, s.mdb.Scalar("SELECT count(*) FROM ExpensesTypes"));
                Assert.Equal("חשמל", s.mdb.Scalar("SELECT sDesc FROM ExpensesTypes WHERE iExpenseId = 1"));
            }
        }

        [Fact]
        public void Cancel_closes_without_saving()
        {
            using (CScreen s = new CScreen("ExpensesTypes").Show())
            {
                Type(s, "tbsDesc;0", "גז");
                s.Doc.GetElementById("btCancel").InvokeMember("click");
                Assert.Equal(DialogResult.Cancel, s.form.DialogResult);
                Assert.Null(Column(s, "sDesc", "גז"));
            }
        }
    }
}
