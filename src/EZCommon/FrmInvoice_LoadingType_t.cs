/*
 * Ten members numbered 0 to 9 in the order declared. ClientId is 0 and OrderId is 9.
 */
namespace EZCommon
{
    public enum FrmInvoice_LoadingType_t
    {
        ClientId,
        ClientId_OrderIdList,
        iInvoiceCreditBasedOn,
        iPreSaleCouponId,
        istCoupons,
        istDelivery,
        istInvoiceService,
        istPropertyOwnerMonthly,
        NewFromZero,
        OrderId
    }
}
