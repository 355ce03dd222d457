/*
 * Members are numbered from 0 in the order declared, except where an alias restarts the count.
 */
namespace EZCommon
{
    public enum eFrmInvoice_OpenParamType_t
    {
        Administration,
        Availability,
        ClientId,
        Credit_FromInvoice,
        Default,
        DownPayment_FromOrder,
        /// <summary>
        /// Inv_100Vat shares the value 5 with DownPayment_FromOrder, so one switch cannot take both
        /// as cases. Counting resumes at 6 with DownPayment_FromOrder_dtArrival.
        /// </summary>
        Inv_100Vat = DownPayment_FromOrder,
        DownPayment_FromOrder_dtArrival,
        Inv_1,
        Inv_2,
        Inv_20,
        Inv_8,
        Inv_wasPaied,
        istCoupons,
        istDelivery,
        istPropertyOwnerMonthly,
        Itemmanagement,
        NewFromZero,
        OpenCoupon,
        OpenServiceInvoice,
        OrderId,
        TableReg
    }
}
