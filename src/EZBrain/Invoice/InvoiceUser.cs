/*
 * Defines the contract a screen fulfils so that an invoice engine can read a document's header,
 * client, lines, base documents and payments, and can call back into the screen. Invoice lines are
 * not passed as objects: InvoiceLines gives a count, and each line value is fetched through its
 * own indexed method. The issued document's key, type and amount go back through write-only
 * RetVal_ setters.
 */
using System;
using System.Collections.Generic;
using EZCommon;
using EzModel.Data.Entity;

namespace EZBrain.Invoice
{
    /// <summary>
    /// The screen InvoiceEngine issues a document for (frmInvoice): what the user entered, and the
    /// callbacks that save the client, clear cards, print, open the drawer and close the screen.
    /// </summary>
    public interface InvoiceUser
    {
        // The document and its business
        eInvoiceType_t _eInvoiceType { get; }
        short InvoiceItemId { get; }
        short GlobalsiResItemIdiInvoiceItemId { get; }
        short GGlobalsItemItemId { get; }
        short ResItemId { get; }
        int GGlobalsOrderId { get; }
        int ReservationsLineId { get; }
        short HPIndex { get; }
        eAttribution_t Attribution { get; }
        bool LocationHeadOffice { get; }
        short CashRegistrNo { get; }
        int Clerk { get; }
        short Lang { get; }
        BCDictionary Dictionary { get; }
        // The names the screen shows: its type list's choice, the business name and HP number.
        string InvoiceTypeName { get; }
        string InvoiceBusinessName { get; }
        string HPNumber { get; }
        /// <summary>
        /// Looks up a CItem by a short item id, the same type as the item id properties above.
        /// </summary>
        CItem GetItem(short ItemId);
        string Reference { get; }
        string Date { get; }
        string PaymentDate { get; }
        bool InvMustHaveID { get; }
        decimal InvMustHaveIDAmoint { get; }
        string ID { get; }

        // The client
        int ClientId { get; set; }
        short ClientsItemId { get; }
        string UserFullName { get; }
        string Email { get; }
        string Tel { get; }
        string Tel2 { get; }
        string Fax { get; }
        string Address { get; }
        string Address2 { get; }
        string ZipCode { get; }
        short ClientLang { get; }
        string NoVat { get; }
        string ClientUniqueId { get; }
        int InsUpdClient(BCClient Client);

        // The lines and totals
        int InvoiceLines { get; }
        bool InvoiceLineActive(int Line);
        string InvoiceLineDesc(int Line);
        short InvoiceLineQty(int Line);
        decimal InvoiceLinePrice(int Line);
        decimal InvoiceLineUnitPrice(int Line);
        short InvoiceLineCurrency(int Line);
        bool InvoiceLineExtra(int Line);
        bool InvoiceLineNoVat(int Line);
        short InvoiceLineResItemId(int Line);
        eRefType_t InvoiceLineRefType(int Line);
        int InvoiceLineRefId(int Line);
        int InvoiceLineRefId2(int Line);
        int InvoiceLineItemInternalKey(int Line);
        string InvoiceLineItem(int Line);
        eTaxBaseDocType_t InvoiceLineTaxBaseDocType(int Line);
        int InvoiceLineBaseDocId(int Line);
        /// <summary>
        /// Unlike the other per-line members, this returns nothing and acts on the given line.
        /// </summary>
        void InvoiceLineAlertDesc(int Line);
        bool IsManualInvoice { get; }
        bool ReceiptWithDetails { get; }
        string VatIncluded { get; }
        decimal Vat { get; }
        decimal VatRooms { get; }
        decimal Discount { get; }
        string PriceAfterVat { get; }
        decimal TotalVat { get; }
        /// <summary>
        /// The same quantity is exposed twice: as a decimal here and as a string in NikuyMasBaMakor
        /// below.
        /// </summary>
        decimal _NikuyMasBaMakor { get; }
        string NikuyMasBaMakor { get; }

        // The base documents
        int InvoiceCreditBasedOn { get; }
        int ServiceInvoiceBasedOn { get; }
        bool InvoiceCreadit_ShowTenderArea { get; }
        int ExistInvoiceOrderId(short ItemId, int InvoiceInternalKey);
        bool HasPrevReciepts { get; }
        List<Reciept> Reciepts { get; }
        bool RecieptClosingInvoices { get; }
        decimal RecieptClosingInvoicesAmount { get; }
        bool TakeInAccountPrevOpenReciepts { get; }

        // The payments
        List<Payment> Payments { get; }
        /// <summary>
        /// Reads one field of one payment line as a string, with both the line and the field chosen
        /// by int index.
        /// </summary>
        string PaymentLineField(int Line, int Field);
        short CountryCurrency { get; }
        List<decimal> ExchangeRates { get; }
        /// <summary>
        /// Takes an int currency, while line currencies and CountryCurrency are short, so callers
        /// widen those values before the lookup.
        /// </summary>
        decimal GetExchangeRate(int Currency);
        /// <summary>
        /// Returns four values at once: a bool, a CreditTrans, a string and a second bool, built
        /// from the card, the bGoOn flag and the tender line.
        /// </summary>
        Tuple<bool, CreditTrans, string, bool> ClearCard(TenderCard DebitCard, bool bGoOn, CInvoiceTenderLine TenderLine);
        void HandleSlip(string Slip);
        void PosPrint_CCSlip(string sXML);
        void ShowSlip(string sXML, string AltPrn_EZCreditSlip);
        /// <summary>
        /// Returns a string, while the separately spelled SetDefalutPrinter takes one. Both are
        /// separate members that an implementation must provide.
        /// </summary>
        string SetDefaultPrinter(string AltPrn_EZCreditSlip);
        void SetDefalutPrinter(string DefaultPrinter);
        /// <summary>
        /// Attributes are keyed by a name, a tender number and an attribute name, and
        /// GetItemAttribute reads them back with the same three keys.
        /// </summary>
        void SetItemAttribute(string Name, int Tender, string Attr, string Value);
        string GetItemAttribute(string Name, int Tender, string Attr);
        void Clearsucceeded();

        // Issuing
        bool Confirm(string Msg, byte Buttons, byte Icon);
        void WaitCursor();
        void DefaultCursor();
        bool PosPrinter { get; }
        bool PosPrint(ePrnSlipType_t PrnSlipType);
        void InvoicePrint(BCInvoiceBase Invoice, bool bPrint, bool bFirstPrint, int Milliseconds);
        void OpenDrawer();
        /// <summary>
        /// These three are set-only, so nothing can read the returned key, type or amount back
        /// through this interface.
        /// </summary>
        int RetVal_InvoiceInternalKey { set; }
        eInvoiceType_t RetVal_InvoiceType { set; }
        decimal RetVal_InvoiceAmount { set; }
        /// <summary>
        /// Has both a getter and a setter, so the outcome can be written and then checked through
        /// the interface.
        /// </summary>
        bool InvoiceCreatedSuccess { get; set; }
        bool IsDialog { get; }
        void Ok();
        void CloseDlg();
    }
}
