using System.Collections.Generic;
using EZBrain.Invoice;

namespace EZCommon
{
    /// <summary>
    /// A document of an invoice item with its amount.
    /// </summary>
    public class BBCInvoice : BCInvoiceBase
    {
        public short iItemId { get; set; }
        public decimal cAmount { get; set; }
        public int iResItemId { get; set; }
        public List<CInvoiceLine> lstInvoiceLines { get; set; } = new List<CInvoiceLine>();
        public List<CInvoiceTenderLine> lstTenderLines { get; set; }
    }
}
