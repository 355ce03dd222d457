/*
 * Kinds of invoice line, with fixed values from zero to four.
 */
using EZCommon;
using EZMisc;
using EZdb;
using System.Xml.Serialization;

namespace GarveZo.MyClasses
{
    public enum eInvLineType_t { None = 0, PrePaid = 1, Deposit = 2, InvoiceCredit_BasedOnInvoice = 3, PreCoupon = 4 }

}
