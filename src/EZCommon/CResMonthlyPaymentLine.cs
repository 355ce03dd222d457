/*
 * Holds one monthly payment: its index, date, amount, the sum the client paid and an invoice key.
 */
using System;

namespace EZCommon
{
    public class CResMonthlyPaymentLine
    {
        public decimal cAmount { get; set; }
        public decimal cPaid_ByClient { get; set; }
        public DateTime dtDate { get; set; }
        public int iInvoiceInternalKey { get; set; }
        public int iPaymentIndex { get; set; }
    }
}
