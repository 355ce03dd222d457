namespace EZCommon
{
    /// <summary>
    /// What the invoice screen works on: the reservation item and order, the client, the invoice
    /// item asked for and the business item chosen for the document.
    /// </summary>
    public class frmInvoice_Globals
    {
        public int iClientId { get; set; }
        public int iInvoiceItemId { get; set; }
        public int iOrderId { get; set; }
        public short iResItemId { get; set; }
        public CItem Item { get; set; }
    }
}
