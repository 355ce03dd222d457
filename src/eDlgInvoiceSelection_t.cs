/*
 * Invoice selection modes; Invoice aliases OpenInvoices, both equal zero.
 */
namespace GarveZo {
    public enum eDlgInvoiceSelection_t {
        OpenInvoices = 0,
        Invoice = 0,
        OpenDelivery = 1
    }
}
