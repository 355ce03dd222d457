/*
 * Shows a touch-screen pick list near a given screen point. After constructing the dialog, the
 * caller fills Lst with CListItem entries before showing it, because the buttons are only created
 * on Load. Each entry becomes a large button carrying the entry in its Tag. A click stores that
 * entry in RetVal and closes with OK; on cancel RetVal stays null.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using EZCommon;
using EZdb;
using EZMisc;

namespace EZMiscForms.Forms
{
    /// <summary>
    /// A touch-screen pick list: a large button for each item of Lst (CListItem), opened at the
    /// given screen point. A pick answers OK with the item in RetVal.
    /// </summary>
    public class DlgTouchScreen_SelectItemFromList : Form
    {
        private FlowLayoutPanel pnlItems;

        public ArrayList Lst { get; set; } = new ArrayList();
        public CListItem RetVal { get; private set; }

        public string sCaption
        {
            get { return Text; }
            set { Text = value; }
        }

        public DlgTouchScreen_SelectItemFromList(CInfoToken a_Token, CMdb a_mdb, int iLeft, int iTop)
        {
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            // Negative coordinates are clamped to 0 so the window never opens past the screen's
            // left or top edge; for example, iLeft -30 becomes 0.
            Location = new Point(Math.Max(0, iLeft), Math.Max(0, iTop));
            ClientSize = new Size(260, 320);
            if (a_Token.eLang == eLang_t.Hebrew)
                RightToLeft = RightToLeft.Yes;
            pnlItems = new FlowLayoutPanel { Name = "pnlItems", Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, AutoScroll = true, WrapContents = false };
            Controls.Add(pnlItems);
            // The buttons are built on Load, so entries added to Lst after the constructor still
            // appear.
            Load += new EventHandler(Dlg_Load);
        }

        private void Dlg_Load(object sender, EventArgs e)
        {
            for (int i = 0; i < Lst.Count; i++)
            {
                // Every entry must be a CListItem, or the cast throws while the form loads.
                CListItem ListItem = (CListItem)Lst[i];
                Button bt = new Button { Name = "btItem" + i, Text = ListItem.sText, Tag = ListItem, Size = new Size(230, 45) };
                bt.Click += new EventHandler(btItem_Click);
                pnlItems.Controls.Add(bt);
            }
        }

        private void btItem_Click(object sender, EventArgs e)
        {
            RetVal = (CListItem)((Button)sender).Tag;
            // Setting DialogResult closes the modal form with RetVal already set.
            DialogResult = DialogResult.OK;
        }
    }
}
