namespace EZCommon
{
    /// <summary>
    /// The client and business details printed on a document (client name, address, phone, ID; business name and HP number).
    /// </summary>
    public class CInvFixedDetails
    {
        public int iClientId { get; set; }
        public int iHPItemId { get; set; }
        public string sAddress { get; set; }
        public string sAddress2 { get; set; }
        public string sFullName { get; set; }
        public string sHPNumber { get; set; }
        public string sID { get; set; }
        public string sInvoiceBusinessName { get; set; }
        public string sTel1 { get; set; }
        public string sZipCode { get; set; }
    }
}
