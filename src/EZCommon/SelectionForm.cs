using System.Collections;
using System.Windows.Forms;
using EZBrain.CreditCard;
using EZdb;
using EZMisc;

namespace EZCommon
{
    /// <summary>
    /// A dialog that lists the choices (a card collection) and answers the index picked in
    /// Selected, -1 when it was closed without a choice.
    /// </summary>
    public class SelectionForm : Form
    {
        private CInfoToken _Token;
        private CMdb _mdb;
        private ListBox _lst = new ListBox();

        public SelectionForm(CInfoToken a_Token, CMdb a_mdb, ISelection a_Selection)
        {
            _Token = a_Token;
            _mdb = a_mdb;
            Selected = -1;
            RightToLeft = a_Token.eLangDir == eDir_t.RTL ? RightToLeft.Yes : RightToLeft.No;
            _lst.Dock = DockStyle.Fill;
            foreach (object o in (IEnumerable)a_Selection)
                _lst.Items.Add(o.ToString());
            _lst.DoubleClick += (s, e) => { Selected = _lst.SelectedIndex; DialogResult = DialogResult.OK; };
            Controls.Add(_lst);
        }
        public int Selected { get; set; }
    }
}
