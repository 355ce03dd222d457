/*
 * Builds a touch screen with one button for each active price-list extra of the item and keeps a
 * running order. Each touch raises that extra's quantity and total and redraws the chosen list on
 * the right. The CCashRegItem objects held in the buttons' tags are the ones collected in
 * RetVal_ItemsList, in order of first touch.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using EZCommon;
using EZdb;
using EZMisc;

namespace EZResMgr.Forms
{
    /// <summary>
    /// The cash register's touch screen: a button for each active item of the price list
    /// (ItemExtrasPriceList); each touch adds one to its line. OK answers the lines in RetVal_ItemsList.
    /// </summary>
    public class CashRegister : Form
    {
        private ListBox lstChosen;

        /// <summary>
        /// The list fills as buttons are touched, whether the dialog ends in OK or Cancel; only
        /// DialogResult tells the caller which.
        /// </summary>
        public List<CCashRegItem> RetVal_ItemsList { get; private set; } = new List<CCashRegItem>();

        public CashRegister(CInfoToken a_Token, short a_iItemId, CMdb a_mdb, eCashRegisterForm_t a_eForm)
        {
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            Text = a_mdb.Translate("CashRegister", a_Token.eLang);
            if (a_Token.eLang == eLang_t.Hebrew)
                RightToLeft = RightToLeft.Yes;
            ClientSize = new Size(600, 400);
            FlowLayoutPanel pnlItems = new FlowLayoutPanel { Name = "pnlItems", Dock = DockStyle.Fill, AutoScroll = true };
            lstChosen = new ListBox { Name = "lstChosen", Dock = DockStyle.Right, Width = 200 };
            FlowLayoutPanel pnlButtons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40 };
            Button btOK = new Button { Name = "btOK", Text = a_mdb.Translate("OK", a_Token.eLang), DialogResult = DialogResult.OK };
            Button btCancel = new Button { Name = "btCancel", Text = a_mdb.Translate("Cancel", a_Token.eLang), DialogResult = DialogResult.Cancel };
            pnlButtons.Controls.AddRange(new Control[] { btOK, btCancel });
            // pnlItems (Fill) comes first, so the right-hand list and the bottom buttons dock
            // before it takes the remaining space.
            Controls.AddRange(new Control[] { pnlItems, lstChosen, pnlButtons });
            CancelButton = btCancel;

            // A null bActive counts as active; the rows come sorted by description.
            DataTable dt = a_mdb.ds("SELECT iExtraId, sDesc, cPrice FROM ItemExtrasPriceList WHERE iItemId = @p0 AND ifnull(bActive, 1) = 1 ORDER BY sDesc", (int)a_iItemId).Tables[0];
            foreach (DataRow dr in dt.Rows)
            {
                // A null price becomes 0, so such a button adds quantity but no money.
                CCashRegItem Item = new CCashRegItem { bActive = true, iExtraId = Convert.ToInt32(dr["iExtraId"]),
                    cUnitPrice = dr["cPrice"] == DBNull.Value ? 0 : Convert.ToDecimal(dr["cPrice"]) };
                // The name carries the extra's id, so btExtra_Click can find the button again to
                // show its text.
                Button bt = new Button { Name = "btExtra" + Item.iExtraId, Text = dr["sDesc"].ToString(), Tag = Item, Size = new Size(110, 60) };
                bt.Click += new EventHandler(btExtra_Click);
                pnlItems.Controls.Add(bt);
            }
        }

        /// <summary>
        /// One more of the touched item.
        /// </summary>
        private void btExtra_Click(object sender, EventArgs e)
        {
            Button bt = (Button)sender;
            CCashRegItem Item = (CCashRegItem)bt.Tag;
            // Contains compares references, so each extra is listed once however often it is
            // touched.
            if (!RetVal_ItemsList.Contains(Item))
                RetVal_ItemsList.Add(Item);
            Item.iQty++;
            // The total is recomputed from the quantity each time, e.g. a third touch at 12.50
            // gives 3 × 12.50 = 37.50.
            Item.cPrice = Item.iQty * Item.cUnitPrice;
            lstChosen.Items.Clear();
            foreach (CCashRegItem Chosen in RetVal_ItemsList)
                lstChosen.Items.Add(string.Format("{0} x{1} {2:0.00}", Controls.Find("btExtra" + Chosen.iExtraId, true)[0].Text, Chosen.iQty, Chosen.cPrice));
        }
    }
}
