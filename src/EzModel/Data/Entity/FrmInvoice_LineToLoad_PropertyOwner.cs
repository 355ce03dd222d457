namespace EzModel.Data.Entity
{
    /// <summary>
    /// A monthly property-owner line to load into the invoice screen.
    /// </summary>
    public class FrmInvoice_LineToLoad_PropertyOwner
    {
        public decimal cValue { get; set; }
        public int iItemId { get; set; }
        public int iItemInternalKey { get; set; }
        public int iOrderId { get; set; }
        public int iRefId { get; set; }
        public int iRefId2 { get; set; }
        public int iRefType { get; set; }
        public int iRoomId { get; set; }
        public string sDesc { get; set; }
    }
}
