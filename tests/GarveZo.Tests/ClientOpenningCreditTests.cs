/*
 * Drives the client opening-credit screen through its page. Each row's fields have ids ending in
 * ";row". Clients and dates are picked through modal list and calendar forms, which When timers
 * answer; those timers are registered before the click that opens the form. Save and Cancel press
 * the page's buttons. One test reopens the same database with CScreen.Again to check both what was
 * stored and how saved rows are shown again.
 */
using System;
using System.Data;
using System.Windows.Forms;
using EZMiscForms;
using Xunit;

namespace GarveZo.Tests
{
    public class ClientOpenningCreditTests
    {
        static CScreen Open(string sDbFile = null)
        {
            // Show pumps until the page has loaded, so every test starts on a complete document.
            return (sDbFile == null ? new CScreen("ClientOpenningCredit") : CScreen.Again(sDbFile, "ClientOpenningCredit")).Show();
        }

        static HtmlElement ListRow(Form f, string sId)
        {
            HtmlDocument doc = ((WebBrowser)CScreen.FindControl(f, c => c is WebBrowser)).Document;
            // The list form's browser may not have its document yet. Returning null lets the When
            // predicate keep waiting.
            return doc == null ? null : doc.GetElementById(sId);
        }

        /// <summary>Clicks the row's find button and picks the client in the list.</summary>
        static void PickClient(CScreen s, int iRow, int iClientId)
        {
            string sId = "lst;" + iClientId;
            // The act waits until the list page holds the row lst;<client>, then clicks it. It
            // must be armed before the find click below, because that click opens the list
            // modally.
            CScreen.When<frmList>(f => ListRow(f, sId) != null, f => ListRow(f, sId).InvokeMember("click"));
            s.Doc.GetElementById("btFind;" + iRow).InvokeMember("click");
        }

        static void PickDate(CScreen s, int iRow, DateTime dt)
        {
            // Sets the calendar's date and presses OK, so the dialog closes with that date.
            CScreen.When<frmCalendar1>(f => true, f =>
            {
                ((MonthCalendar)CScreen.FindControl(f, c => c is MonthCalendar)).SetDate(dt);
                ((Button)CScreen.FindControl(f, c => c.Name == "btOK")).PerformClick();
            });
            s.Doc.GetElementById("btdtStart;" + iRow).InvokeMember("click");
        }

        static void Type(CScreen s, string sId, string sValue)
        {
            HtmlElement el = s.Doc.GetElementById(sId);
            el.SetAttribute("value", sValue);
            // Setting the value does not run the page's handler, so onblur is raised to let the
            // screen read the field.
            el.RaiseEvent("onblur");
        }

        static void Save(CScreen s)
        {
            s.Doc.GetElementById("btUpdate").InvokeMember("click");
        }

        [Fact]
        public void PickedClientWithOrderDateAndAmountsIsSavedAndListedAfterRestart()
        {
            string sDbFile;
            DateTime dt = DateTime.Today.AddDays(-20);
            using (CScreen s = Open())
            {
                sDbFile = s.sDbFile;
                PickClient(s, 0, 1);
                Assert.Equal("ישראל כהן", s.Doc.GetElementById("tbsClientName;0").GetAttribute("value"));
                HtmlElement ddl = s.Doc.GetElementById("ddlOrderId;0");
                ddl.SetAttribute("value", "101");
                // onchange is raised so the screen takes order 101. Setting the value alone would
                // not tell it.
                ddl.RaiseEvent("onchange");
                PickDate(s, 0, dt);
                Type(s, "tbcInvoice;0", "1234.5");
                Type(s, "tbcReciept;0", "200");
                Type(s, "tbsRemark;0", "יתרה מהמערכת הקודמת");
                Save(s);
                // A successful save closes the screen with OK.
                Assert.Equal(DialogResult.OK, s.form.DialogResult);
            }
            using (CScreen s = Open(sDbFile))
            {
                DataRow dr = s.mdb.ds("SELECT * FROM ClientOpeningCredits").Tables[0].Rows[0];
                // The stored row must hold exactly the client, order, picked date, amounts and
                // remark entered above.
                Assert.Equal(new object[] { 1, 101, dt, 1234.5m, 200m, "יתרה מהמערכת הקודמת" },
                    new object[] { dr["iClientId"], dr["iOrderId"], dr["dtValue"], dr["cInvoice"], dr["cReciept"], dr["sRemark"] });
                HtmlElement el = s.Doc.GetElementById("tbsClientName;0");
                Assert.Equal("ישראל כהן", el.GetAttribute("value"));
                // After a restart a saved row is shown with its client field disabled.
                Assert.Equal("True", el.GetAttribute("disabled"));
                Assert.Equal((1234.5m).ToString("N2"), s.Doc.GetElementById("tbcInvoice;0").GetAttribute("value"));
                Assert.Equal("101", s.Doc.GetElementById("ddlOrderId;0").GetAttribute("value"));
                // One blank row follows the saved ones.
                Assert.Equal("", s.Doc.GetElementById("tbsClientName;1").GetAttribute("value"));
            }
        }

        [Fact]
        public void OrderListHoldsTheClientsOpenOrdersAlsoAsPayingClient()
        {
            using (CScreen s = Open())
            {
                PickClient(s, 0, 1);
                Assert.Equal(2, s.Doc.GetElementById("ddlOrderId;0").Children.Count);  // בחר, 101 (103 is closed)
                // Client 3 is then picked on the same row, and the order list changes to the
                // placeholder and order 102.
                PickClient(s, 0, 3);
                HtmlElementCollection opts = s.Doc.GetElementById("ddlOrderId;0").Children;
                Assert.Equal(new[] { "0", "102" }, new[] { opts[0].GetAttribute("value"), opts[1].GetAttribute("value") });
            }
        }

        [Fact]
        public void RowWithoutAmountIsNotSavedAndInvoiceAloneIs()
        {
            using (CScreen s = Open())
            {
                PickClient(s, 0, 2);
                s.Doc.GetElementById("tbsClientName;0").RaiseEvent("onfocus");   // keeps a blank row after the last
                // Row 1 has only an invoice amount. Row 0 has a client but no amount, so the save
                // keeps only row 1's 300.
                Type(s, "tbcInvoice;1", "300");
                Save(s);
                DataTable dt = s.mdb.ds("SELECT iClientId, cInvoice, cReciept FROM ClientOpeningCredits").Tables[0];
                Assert.Single(dt.Rows);
                Assert.Equal(300m, dt.Rows[0]["cInvoice"]);
            }
        }

        [Fact]
        public void CancelSavesNothing()
        {
            using (CScreen s = Open())
            {
                Type(s, "tbcReciept;0", "50");
                s.Doc.GetElementById("btCancel").InvokeMember("click");
                Assert.Equal(DialogResult.Cancel, s.form.DialogResult);
                // Cancel writes no row, even though an amount was typed.
                Assert.Equal(0, s.mdb.ExecuteIntScalar("SELECT count(*) FROM ClientOpeningCredits"));
            }
        }
    }
}
