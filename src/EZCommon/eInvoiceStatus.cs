/*
 * One member, iNONE, with the value 0.
 */
namespace EZCommon
{
    public enum eInvoiceStatus
    {
        iNONE
    }
}
