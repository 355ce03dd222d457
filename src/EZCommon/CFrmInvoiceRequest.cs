using System.Collections.Generic;
using EzModel.Data.Entity;

namespace EZCommon
{
    /// <summary>
    /// What the invoice service is asked to load into the invoice screen: the loading type (FrmInvoice_LoadingType_t), the order, client or lines, and the answers to its questions.
    /// </summary>
    public class CFrmInvoiceRequest
    {
        public List<CHandShakeAnswerLine> HandShakeAnswers { get; set; }
        public int iClientId { get; set; }
        public int iLoadingType { get; set; }
        public int iOrderId { get; set; }
        public int iReservationsLineId { get; set; }
        public int iResItemId { get; set; }
        public int iValue { get; set; }
        public List<FrmInvoice_LineToLoad_Coupon> LinesToLoad_Coupons { get; set; }
        public List<FrmInvoice_LineToLoad_PropertyOwner> LinesToLoad_PropMngMonthly { get; set; }
        public FrmInvoice_LineToLoad_PreSaleCoupon LineToLoad_PreSaleCoupon { get; set; }
        public List<int> lst { get; set; }
        public List<FrmInvoice_LineToLoad_Order> lstOrderd { get; set; }
        public object Session_ish { get; set; }
        public string sMachineName { get; set; }
    }
}
