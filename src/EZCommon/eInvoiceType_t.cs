namespace EZCommon
{
    /// <summary>
    /// The kind of a document (InvoiceHeader.iInvoiceType: 0 invoice, 1 receipt, 2 invoice-receipt,
    /// 3 credit invoice); the price quotes and estimates follow. The files come from several
    /// versions, so one kind stands under several names; names of the same kind share a value.
    /// The page's ddlInvoiceType holds these numbers (7: a service invoice's credit, 11: an opening
    /// credit).
    /// </summary>
    public enum eInvoiceType_t
    {
        unknown = -1,
        None = -1,
        Invoice = 0,
        eInvoice = 0,
        eInvoiceType_Invoice = 0,
        Receipt = 1,
        Reciept = 1,
        eReciept = 1,
        eInvoiceType_Receipt = 1,
        eInvoiceReciept = 2,
        invoice_Reciept = 2,
        eInvoiceType_Invoice_Receipt = 2,
        CreditInvoice = 3,
        eCreditInvoice = 3,
        Credit = 3,
        // An invoice on credit (paid later): the invoice for delivery notes or a coupon list.
        CREDIT = 0,
        InvoiceCredit = 3,
        Proforma = 4,
        Invoice_Proforma = 4,
        Quote = 5,
        Quotation = 5,
        Estimate = 6,
        Summary_Estimate = 7,
        // A delivery note not invoiced yet.
        OpenDelivery = 8,
        DeliveryNote = 9,
        ServiceInvoice = 10,
        OpeningCredit = 11,
        // ddl_Change's name for the receipt: its closing-invoices, withholding and details branch.
        eReservation = 1,
        eInvoiceType_Resevation = 12,
        eDefinite = 13,
        ePOS = 14,
        Refaund = 15,
        PayBack = 16,
        PayForward = 17,
        InvoicePaid = 18,
        FinalPriceSetP = 19,
        DealInvoice = 20,
        ProformaInvoiceOnAccount = 21,
        CheckReceivementTax = 22,
        CheckPayment = 23,
        TaxTransactionInvoice = 24,
        UnionInvoiceAndReceipt = 25,
        eInvoiceType_Invoice_And_Receipt = 25,
        SimpleInvoice = 26,
        HotelOrders = 27,
        OrderInvoice = 28,
        OnlyOrders = 29,
        OnlyReciept = 30,
        Invoice_Details_Manual = 31,
        Draft = 32,
        AROCHA = 33,
        Carzis = 34,
        Tender = 35,
        Expenses = 36,
        CreditNote = 37,
        ReCreditReciept = 38,
        ReceiptLetter = 39,
        eReciept_Closing = 40,
        eInvoiceType_DownPayment = 41,
        eInvoiceType_Receipt_Sales = 42,
        eInvoiceType_Void = 43,
        FakeInvoice = 44,
        FakeReceipt = 45,
        FakeCrdt = 46,
        פרטי = 47
    }
}
