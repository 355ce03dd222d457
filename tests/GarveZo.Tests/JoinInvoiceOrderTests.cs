/*
 * Tests drive the dialog that joins an invoice document to an order through its WinForms controls;
 * with the extra argument "1", the dialog detaches instead. Each test types a document number into
 * txt_0 and an order number into txt_1, reads the hint shown, and clicks OK. It then checks the
 * message shown and the order stored on the header with internal key 200 in item 1.
 */
using System.Windows.Forms;
using EZMiscForms;
using Xunit;

namespace GarveZo.Tests
{
    public class JoinInvoiceOrderTests
    {
        // The dialog as the start builds it ("1" = detach), shown.
        static CScreen Open(params string[] args)
        {
            CScreen s = new CScreen(args);
            s.form.Show();
            // Lets the form handle its pending messages before the test touches its controls.
            CScreen.Pump(() => false, 200);
            return s;
        }

        static Control Ctl(CScreen s, string sName)
        {
            return CScreen.FindControl(s.form, c => c.Name == sName);
        }

        // Types the document and order numbers; returns the live hint.
        static string Type(CScreen s, string sDoc, string sOrder)
        {
            Ctl(s, "txt_0").Text = sDoc;
            // The hint is read after each field, so a test sees which number it reacted to; "|"
            // means neither field showed one.
            string sHint = Ctl(s, "lblRemark").Text;
            Ctl(s, "txt_1").Text = sOrder;
            return sHint + "|" + Ctl(s, "lblRemark").Text;
        }

        // Clicks OK and answers the message box it shows; returns its text ("" when none shows).
        static string Ok(CScreen s)
        {
            string sMsg = "";
            // Started before the click, so that a message box the click shows modally is found on
            // a tick inside its own message loop; its first label is read and the box is closed
            // with OK.
            Timer t = new Timer { Interval = 50 };
            t.Tick += (o, e) =>
            {
                foreach (Form f in Application.OpenForms)
                    if (f is CMsg)
                    {
                        t.Stop();
                        sMsg = CScreen.FindControl(f, c => c is Label).Text;
                        f.DialogResult = DialogResult.OK;
                        return;
                    }
            };
            t.Start();
            ((Button)Ctl(s, "btOk")).PerformClick();
            // When no box appears, the timer keeps ticking until disposed, and the answer stays
            // empty.
            CScreen.Pump(() => false, 200);
            t.Dispose();
            return sMsg;
        }

        static int OrderOf(CScreen s)
        {
            return s.mdb.ExecuteIntScalar("select iOrderId from InvoiceHeader where iItemId = 1 and iInvoiceInternalKey = 200");
        }

        [Fact]
        public void Join_SetsOrderAndPaidMarks()
        {
            using (CScreen s = Open("JoinInvoiceOrder"))
            {
                Assert.Equal("שייך", Ctl(s, "btOk").Text);
                Assert.Equal("|", Type(s, "1", "5"));
                Assert.Equal("הנתונים נשמרו", Ok(s));
                Assert.Equal(5, OrderOf(s));
                // Joining also marks order 5 as paid, with 800 paid.
                Assert.Equal(1, s.mdb.ExecuteIntScalar("select bPaid from Orders where iOrderId = 5 and cPaid = 800"));
            }
        }

        [Fact]
        public void Join_Refusals()
        {
            using (CScreen s = Open("JoinInvoiceOrder"))
            {
                // A document that does not exist: hint, nothing joined, no message.
                Assert.Equal("לא קיים|", Type(s, "9", "5"));
                Assert.Equal("", Ok(s));
                // A document number that is not a number: the hint again, nothing joined.
                Type(s, "1a", "5");
                Assert.Equal("", Ok(s));
                Assert.Equal("לא קיים", Ctl(s, "lblRemark").Text);
                // An order that does not exist.
                Assert.Equal("|לא קיים", Type(s, "1", "7"));
                Assert.Equal("", Ok(s));
                Assert.Equal(0, OrderOf(s));
                // A document already joined to another order.
                s.mdb.Execute("insert into Orders (iItemId, iOrderId, iLineType, cPrice) values (1, 6, 0, 100)");
                s.mdb.Execute("update InvoiceHeader set iOrderId = 6 where iInvoiceInternalKey = 200");
                Type(s, "1", "5");
                // A header already on order 6 is refused with a message naming that order, and it
                // keeps that order.
                Assert.Equal("המסמך כבר משויך להזמנה 6", Ok(s));
                Assert.Equal(6, OrderOf(s));
            }
        }

        [Fact]
        public void Detach_ClearsOrder_OnlyFromItsOrder()
        {
            using (CScreen s = Open("JoinInvoiceOrder", "1"))
            {
                Assert.Equal("מחק", Ctl(s, "btOk").Text);
                s.mdb.Execute("insert into Orders (iItemId, iOrderId, iLineType, cPrice) values (1, 6, 0, 100)");
                s.mdb.Execute("update InvoiceHeader set iOrderId = 5 where iInvoiceInternalKey = 200");
                s.mdb.Execute("update Orders set cPaid = 800, bPaid = 1 where iOrderId = 5");
                Type(s, "1", "6");
                // Detaching from an order the document is not on is refused, and the header keeps
                // order 5.
                Assert.Equal("Invoice and Order are not related", Ok(s));
                Assert.Equal(5, OrderOf(s));
                Type(s, "1", "5");
                Assert.Equal("הנתונים נשמרו", Ok(s));
                Assert.Equal(0, OrderOf(s));
                // Detaching from its own order clears the header's order and resets the order's
                // paid flag and amount, checked as their sum being 0.
                Assert.Equal(0, s.mdb.ExecuteIntScalar("select bPaid + cPaid from Orders where iOrderId = 5"));
            }
        }
    }
}
