using System.Windows.Forms;

namespace EZBrain.Invoice
{
    /// <summary>
    /// Why the engine refused or failed a document: the text the form shows, with its icon.
    /// </summary>
    public class InvoiceMessage
    {
        public string Msg { get; set; }
        public MessageBoxIcon Icon { get; set; }
    }
}
