/*
 * A class with no members or behaviour.
 */
namespace EZBrain.Invoice
{
    public class InvoiceDoc
    {

    }
}
