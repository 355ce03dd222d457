using System.Windows.Forms;

namespace EZBrain.Invoice
{
    /// <summary>
    /// What InvoiceEngine tells the screen when it refuses or fails: the text and its message box icon.
    /// </summary>
    public class CEngineMessage
    {
        public string Msg { get; set; }
        public MessageBoxIcon Icon { get; set; }
    }
}
