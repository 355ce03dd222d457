/*
 * Lists three secondary loading types, valued 0, 1 and 2 in declaration order.
 */
namespace EZBrain.Invoice
{
    public enum eFrmInvoice_SecondaryLoadingType_t
    {
        ByInvoiceLines,
        ByLineId,
        ByOrder
    }
}
