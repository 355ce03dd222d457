/*
 * Four members numbered 0 to 3 in the order declared.
 */
namespace EZCommon
{
    public enum ePrnSlipType_t
    {
        ePrnSlipType_Invoice,
        ePrnSlipType_Invoice_Receipt,
        ePrnSlipType_Receipt,
        ePrnSlipType_Void_Invoice
    }
}
