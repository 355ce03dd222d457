namespace GarveZo
{
    public enum eRptOrderTitleId_t
    {
        RptOrderInvoices,
        RptOrderReciepts
    }
}
