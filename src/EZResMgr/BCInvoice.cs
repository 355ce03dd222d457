using EZBrain.Invoice;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Data;
using System;
using EZCommon;

namespace EZResMgr
{
    /// <summary>
    /// A document of the invoice item (InvoiceHeader).
    /// </summary>
    public class BCInvoice : BBCInvoice
    {
        public int DBInsert(CItem p0, List<CInvoiceLine> p1)
        {
            throw new System.NotImplementedException(); // GEN-TODO
        }
        public DataSet DBInsert(CItem p0, int p1, int p2)
        {
            throw new System.NotImplementedException(); // GEN-TODO
        }
        public eInvoiceType_t InvoiceType { get; set; }
        public int OrderId { get; set; }
        public void PosPrinterPrint(BCDictionary p0, CItem p1, int p2, eLang_t p3)
        {
            throw new System.NotImplementedException(); // GEN-TODO
        }
        public void Print(Form p0, CItem p1, int p2, bool p3, object p4, bool p5)
        {
            throw new System.NotImplementedException(); // GEN-TODO
        }
        public bool bClientNoVat { get; set; }
        public bool bLocationHeadOffice { get; set; }
        public bool bPriceWithNoVat { get; set; }
        public decimal cAdvance { get; set; }
        public decimal cDiscount { get; set; }
        public decimal cExchangeRate { get; set; }
        public decimal cNikuyMasBaMakor { get; set; }
        public decimal cVat { get; set; }
        public DateTime dtPayment { get; set; }
        public DateTime dtValue { get; set; }
        public eAttribution_t eAttribution { get; set; }
        public int iCashRegistrNo { get; set; }
        public int iClientId { get; set; }
        public short iCurrency { get; set; }
        public int iHPIndex { get; set; }
        public int iReservationsLineId { get; set; }
        public string sInvFixedDetails { get; set; }
        public string sRemark { get; set; }
    }
}
