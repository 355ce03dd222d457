namespace EZBrain.Invoice
{
    /// <summary>
    /// A payment line of a document (InvoiceTender): tender, amount in its currency and rate.
    /// </summary>
    public class CInvoiceTenderLine
    {
        public decimal cAmount { get; set; }
        public decimal cExchangeRate { get; set; } = 1;
        public bool ClearedByEmv { get; set; }
        public short iCurrency { get; set; }
        public int iTenderId { get; set; }
        public string sDetails { get; set; } = "";
        public string sSlipXml { get; set; } = "";

        /// <summary>
        /// Takes every value of TenderLine.
        /// </summary>
        public void Dup(CInvoiceTenderLine TenderLine)
        {
            cAmount = TenderLine.cAmount;
            cExchangeRate = TenderLine.cExchangeRate;
            ClearedByEmv = TenderLine.ClearedByEmv;
            iCurrency = TenderLine.iCurrency;
            iTenderId = TenderLine.iTenderId;
            sDetails = TenderLine.sDetails;
            sSlipXml = TenderLine.sSlipXml;
        }
    }
}
