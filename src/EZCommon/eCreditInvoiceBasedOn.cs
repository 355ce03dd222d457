/*
 * One member, eNothing, with the value 0.
 */
namespace EZCommon
{
    public enum eCreditInvoiceBasedOn
    {
        eNothing
    }
}
