namespace EzModel.Data.Entity
{
    public class FrmInvoice_LineToLoad_Order
    {
        public int iItemId { get; set; }
        public int iOrderId { get; set; }
    }
}
