using System.Collections.Generic;
using System.Data;
using System.Collections;
using System.Linq;
using System.Xml;
using System.Threading;
using EZCommon;
using EZMisc;
using EZBrain;
using EZBrain.Invoice;
using EZBrain.CreditCard;
using EZResMgr;
using EZMiscForms;
using EzModel.Data.Entity;
using EZBrain.Coupon;

namespace EZBrain
{
    public class BCReservation
    {
        public bool bMonthly { get; set; }
        public bool bPriceWithNoVat { get; set; }
        public decimal cCPI { get; set; }
        public decimal cDiscount { get; set; }
        public decimal cExchangeRate { get; set; }
        public decimal cPrice { get; set; }
        public decimal cTotal { get; set; }
        public FormResMode_t eResMode { get; set; }
        public int iActiveDays { get; set; }
        public short iAgentId { get; set; }
        public int iClientId { get; set; }
        public short iCurrency { get; set; }
        public short iItemId { get; set; }
        public int iNights { get; set; }
        public int iOrderId { get; set; }
        public int iPayClientId { get; set; }
        public List<CAdd> lstAdds { get; set; }
        public List<CSubItem> lstSubItems { get; set; }
        public List<CSubItem> lstSubItems_GroupBy { get; set; }
        public string sAgentOrderId { get; set; }
        public string sDate { get; set; }
        public string sGroupName { get; set; }
        public void Fill(short p0, short p1, eOrderLineType_t p2, int p3, short p4, ref DataSet p5, bool p6, eInvoiceType_t p7, bool p8, bool p9, eResFill_t p10)
        {
            throw new System.NotImplementedException(); // GEN-TODO
        }
    }
}
