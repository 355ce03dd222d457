using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using EZCommon;
using EZdb;
using EZResMgr;
using EZBrain.CreditCard;
using EZBrain.Coupon;
using EzModel.Data.Entity;

namespace EZBrain.Invoice
{
    /// <summary>
    /// Issues the invoice screen's document. Produce checks what the user entered, saves the
    /// client, clears the card payments, writes InvoiceHeader / InvoiceLines / InvoiceTender under
    /// the next number of its type and HP index, links its base documents, prints it, opens the
    /// drawer for cash and closes the screen. Draft prints the same document as a draft and writes
    /// nothing. A refusal leaves Ok false and Message set; nothing is written then.
    /// </summary>
    public class InvoiceEngine
    {
        public CDBInterface Data { get; set; }
        public InvoiceUser User { get; set; }
        public BCInvoice Invoice { get; set; }
        public BCInvoice Reciept { get; set; }
        public List<CPrevReciept> PrevReciepts { get; set; }
        public List<BCInvoiceBase> RecieptClosingInvoices { get; set; }
        public CreditCards Cards { get; set; }
        public List<CInvoiceTenderLine> CCClearsucceeded { get; set; }
        public CreditCards ReservationCards { get; set; }
        public List<BCInvoiceBase> Delivery { get; set; }
        public List<CCouponInvoiceLine> CouponsForInvoice { get; set; }
        public bool Ok { get; set; }
        public CEngineMessage Message { get; set; }

        private eInvoiceType_t _eType;
        private short _iItemId;
        private short _iResItemId;
        private int _iOrderId;
        private decimal _cAmount;
        private List<CInvoiceLine> _lstLines;
        // Each kept line's amount in the country's currency, VAT included.
        private List<decimal> _lstAmounts;
        private List<CInvoiceTenderLine> _lstTenders;
        // The page row of each tender line, and whether the page says its card was charged before.
        private List<int> _lstTenderRows;
        private List<bool> _lstTenderCharged;

        public void Produce()
        {
            Ok = false;
            Message = null;
            try
            {
                if (!Fill(false) || !SaveClient() || !ClearCards())
                    return;
                bool bOk;
                User.WaitCursor();
                try
                {
                    bOk = Write();
                }
                finally
                {
                    User.DefaultCursor();
                }
                if (!bOk)
                    return;
            }
            catch (Exception e)
            {
                CLogger.LogErr("InvoiceEngine.Produce", e);
                Refuse(Msg(45), MessageBoxIcon.Stop);
                return;
            }

            // The document is written: what follows is logged when it fails, and cannot undo it.
            Ok = true;
            try
            {
                AfterWrite();
                try
                {
                    Slips();
                }
                catch (Exception e)
                {
                    CLogger.LogErr("InvoiceEngine.Slips", e);
                }
                Print(false);
                if (_lstTenders.Any(t => t.iTenderId == (int)eTenderType_t.Cash))
                    User.OpenDrawer();
                User.RetVal_InvoiceInternalKey = Invoice.iInvoiceInternalKey;
                User.RetVal_InvoiceType = _eType;
                User.RetVal_InvoiceAmount = _cAmount;
                User.InvoiceCreatedSuccess = true;
                User.Ok();
                if (!User.IsDialog)
                    User.CloseDlg();
            }
            catch (Exception e)
            {
                CLogger.LogErr("InvoiceEngine.Produce.AfterWrite", e);
            }
        }

        public void Draft()
        {
            Ok = false;
            Message = null;
            try
            {
                if (Fill(true))
                    Ok = Print(true);
            }
            catch (Exception e)
            {
                CLogger.LogErr("InvoiceEngine.Draft", e);
            }
            // The screen does not read Message after a draft, so a refusal is shown here.
            if (Message != null && !string.IsNullOrEmpty(Message.Msg))
                User.Confirm(Message.Msg, (byte)MessageBoxButtons.OK, (byte)Message.Icon);
        }

        /// <summary>
        /// Reads and checks the document the way the screen's own checks (IsValidate) do, and
        /// fills Invoice with it. A draft skips the POS number, the payments and the ID checks; it
        /// shows the payment rows as typed.
        /// </summary>
        private bool Fill(bool bDraft)
        {
            _eType = User._eInvoiceType;
            _iOrderId = User.GGlobalsOrderId;
            if (User.InvoiceCreditBasedOn > 0)
                _iOrderId = Try(() => User.ExistInvoiceOrderId(User.InvoiceItemId, User.InvoiceCreditBasedOn), 0);
            _iItemId = _iOrderId > 0 ? User.GlobalsiResItemIdiInvoiceItemId : User.InvoiceItemId;
            _iResItemId = _iOrderId > 0 ? User.ResItemId : User.GGlobalsItemItemId;
            bool bReceipt = _eType == eInvoiceType_t.Receipt;
            bool bCredit = _eType == eInvoiceType_t.CreditInvoice;
            // A credit invoice's payment area counts when its box is ticked, as ddl_Change shows
            // the area (bInvoiceCreadit_ShowTenderArea). A credit of an invoice-receipt repays the
            // base's own payment rows (FillRecieptCredit).
            bool bBaseTenders = bCredit && User.InvoiceCreditBasedOn > 0 && Convert.ToInt32(Data.mdb.Scalar("SELECT ifnull(max(iInvoiceType), -1) FROM InvoiceHeader" +
                " WHERE iItemId = @p0 AND iInvoiceInternalKey = @p1", User.InvoiceItemId, User.InvoiceCreditBasedOn)) == (int)eInvoiceType_t.eInvoiceReciept;
            bool bPayments = bReceipt || _eType == eInvoiceType_t.eInvoiceReciept || bBaseTenders || bCredit && Try(() => User.InvoiceCreadit_ShowTenderArea, false);
            bool bLines = !bReceipt || User.ReceiptWithDetails;

            if (Try(() => User.UserFullName, "").Trim().Length == 0)
                return Refuse(Word("mandatory") + " - " + Word("Client"), MessageBoxIcon.Exclamation);
            if (!bDraft && User.CashRegistrNo == -1)
                return Refuse(Word("mandatory") + " - " + Word("POS number"), MessageBoxIcon.Exclamation);
            if (!ReadTenders(bPayments, bDraft, bBaseTenders) || !ReadLines(!bReceipt, bLines))
                return false;

            decimal cLines = _lstAmounts.Sum();
            decimal cTotal = Try(() => Convert.ToDecimal(User.PriceAfterVat), cLines);
            decimal cPaid = _lstTenders.Sum(t => t.cAmount);
            decimal cDeducted = 0;
            if (User.HasPrevReciepts)
                cDeducted = Try(() => User.Reciepts, new List<Reciept>()).Where(r => r.Active).Sum(r => r.Amount);
            decimal cWithheld = User._NikuyMasBaMakor > 0 ? Try(() => Convert.ToDecimal(User.NikuyMasBaMakor), 0m) : 0;
            decimal cDue = cTotal - cDeducted - cWithheld;
            if (User.RecieptClosingInvoices)
            {
                cDue = User.RecieptClosingInvoicesAmount - cWithheld;
                if (User.TakeInAccountPrevOpenReciepts && PrevReciepts != null)
                    cDue -= PrevReciepts.Sum(p => p.cAmount);
            }

            if (!bReceipt && cTotal <= 0)
                return Refuse(Word("mandatory") + " - " + Word("amount"), MessageBoxIcon.Exclamation);
            if (!bDraft && bPayments && cPaid <= 0)
                return Refuse(Word("mandatory") + " - " + Word("amount"), MessageBoxIcon.Exclamation);
            // Msg 38: an invoice-receipt, and a receipt that closes invoices or lists lines, must
            // be paid in full (within 1).
            if (!bDraft && bPayments && (!bReceipt || User.RecieptClosingInvoices || (bLines && cTotal > 0)) && Math.Abs(cPaid - cDue) >= 1)
                return Refuse(Msg(38), MessageBoxIcon.Information);
            if (!bDraft && User.InvMustHaveID && !bReceipt && cTotal >= User.InvMustHaveIDAmoint && Try(() => User.ID, "").Trim().Length <= 1)
                return Refuse(Word("mandatory") + " - " + Word("ID") + " / " + Word("business No."), MessageBoxIcon.Exclamation);

            // A receipt's amount is what it closes: its payments and the tax withheld beside them.
            _cAmount = bReceipt ? cPaid + cWithheld : cTotal;
            // A credit invoice is stored with its sign, as the seed's credits are and as
            // Load_Prev_Reciepts_as_Invoices reads them back: the amount, lines and payment lines
            // the screen shows positive are negated.
            if (bCredit)
            {
                _cAmount = -_cAmount;
                foreach (CInvoiceLine Line in _lstLines)
                    Line.cPrice = -Line.cPrice;
                foreach (CInvoiceTenderLine TenderLine in _lstTenders)
                    TenderLine.cAmount = -TenderLine.cAmount;
            }
            // The lines' business item, when all lines name the same one.
            List<short> lstResItems = _lstLines.Where(l => l.iResItemId > 0).Select(l => l.iResItemId).Distinct().ToList();
            if (lstResItems.Count == 1)
                _iResItemId = lstResItems[0];

            Invoice.InvoiceType = bDraft ? eInvoiceType_t.Draft : _eType;
            Invoice.iInvoiceInternalKey = 0;
            Invoice.iItemId = _iItemId;
            Invoice.iResItemId = _iResItemId;
            Invoice.OrderId = _iOrderId;
            Invoice.iClientId = User.ClientId;
            Invoice.iHPIndex = User.HPIndex;
            Invoice.iCashRegistrNo = Math.Max((short)0, User.CashRegistrNo);
            Invoice.eAttribution = User.Attribution;
            Invoice.bLocationHeadOffice = User.LocationHeadOffice;
            Invoice.bPriceWithNoVat = Try(() => User.VatIncluded, "") == "1";
            Invoice.bClientNoVat = Try(() => User.NoVat, "") == true.ToString();
            Invoice.cAmount = _cAmount;
            Invoice.cVat = (bLines ? Try(() => User.TotalVat, 0m) : 0) * (bCredit ? -1 : 1);
            Invoice.cDiscount = Try(() => User.Discount, 0m);
            Invoice.cAdvance = cDeducted;
            Invoice.cNikuyMasBaMakor = cWithheld;
            Invoice.iCurrency = User.CountryCurrency;
            Invoice.cExchangeRate = 1;
            Invoice.dtValue = Try(() => Convert.ToDateTime(User.Date), DateTime.Now);
            Invoice.dtPayment = Try(() => Convert.ToDateTime(User.PaymentDate), DateTime.Now);
            Invoice.sRemark = Try(() => User.Reference, "") ?? "";
            Invoice.iReservationsLineId = User.ReservationsLineId;
            Invoice.lstInvoiceLines = _lstLines;
            Invoice.lstTenderLines = _lstTenders;
            return true;
        }

        /// <summary>
        /// The payment rows with an amount, in the country's currency. Detail fields per type:
        /// cash 1 (remark), cheque 5 (number, bank, branch, account, date), transfer 2, voucher 2
        /// (type, number); they are kept joined by ';'. A draft refuses none: it leaves out a row
        /// it cannot read. With bBaseTenders the credited base's rows are taken instead, as they
        /// are stored (the credit negates them), each counted as charged before.
        /// </summary>
        private bool ReadTenders(bool bPayments, bool bDraft, bool bBaseTenders)
        {
            _lstTenders = new List<CInvoiceTenderLine>();
            _lstTenderRows = new List<int>();
            _lstTenderCharged = new List<bool>();
            if (!bPayments)
                return true;
            if (bBaseTenders)
            {
                foreach (DataRow dr in Data.mdb.ds("SELECT iTenderId, cAmount, sDetails, iCurrency, cExchangeRate FROM InvoiceTender WHERE iItemId = @p0 AND iInvoiceInternalKey = @p1 ORDER BY iLineId",
                    User.InvoiceItemId, User.InvoiceCreditBasedOn).Tables[0].Rows)
                {
                    _lstTenders.Add(new CInvoiceTenderLine { iTenderId = Convert.ToInt32(dr["iTenderId"]), cAmount = Convert.ToDecimal(dr["cAmount"]), sDetails = Convert.ToString(dr["sDetails"]),
                        iCurrency = Convert.ToInt16(dr["iCurrency"]), cExchangeRate = Convert.ToDecimal(dr["cExchangeRate"]) });
                    _lstTenderRows.Add(-1);
                    _lstTenderCharged.Add(true);
                }
                return true;
            }
            List<Payment> lstPayments = Try(() => User.Payments, new List<Payment>());
            for (int iRow = 0; iRow < lstPayments.Count; iRow++)
            {
                Payment Pay = lstPayments[iRow];
                if (Pay.Type == 0 && Pay.Amount != 0 && !bDraft)
                    return Refuse(Msg(116), MessageBoxIcon.Information);
                if (Pay.Type == 0 || Pay.Amount <= 0)
                    continue;
                decimal cRate = Rate(Pay.Currency);
                if (cRate == 0 && bDraft)
                    continue;
                if (cRate == 0)
                    return Refuse(Msg(84), MessageBoxIcon.Information);
                int iFields = 0;
                switch ((eTenderType_t)Pay.Type)
                {
                    case eTenderType_t.Cash: iFields = 1; break;
                    case eTenderType_t.Check: iFields = 5; break;
                    case eTenderType_t.Transfer: iFields = 2; break;
                    case eTenderType_t.Voucher: iFields = 2; break;
                }
                string[] asFields = new string[iFields];
                for (int iField = 0; iField < iFields; iField++)
                    asFields[iField] = Try(() => User.PaymentLineField(iRow, iField), "") ?? "";
                DateTime dtCheque;
                if (!bDraft && Pay.Type == (int)eTenderType_t.Check && !DateTime.TryParse(asFields[4], out dtCheque))
                    return Refuse(Word("mandatory") + " - " + Word("date"), MessageBoxIcon.Exclamation);
                if (!bDraft && Pay.Type == (int)eTenderType_t.Voucher && asFields[0].Length <= 1)
                    return Refuse(Word("Vouchers") + " - " + Word("Type") + ", - " + Word("mandatory"), MessageBoxIcon.Exclamation);

                CInvoiceTenderLine TenderLine = new CInvoiceTenderLine();
                TenderLine.iTenderId = Pay.Type;
                TenderLine.iCurrency = Pay.Currency;
                TenderLine.cExchangeRate = cRate;
                TenderLine.cAmount = Math.Round(Pay.Amount * cRate, 2);
                TenderLine.sDetails = string.Join(";", asFields);
                TenderLine.sSlipXml = "";
                _lstTenders.Add(TenderLine);
                _lstTenderRows.Add(iRow);
                _lstTenderCharged.Add(Pay.Credit != null);
            }
            return true;
        }

        /// <summary>
        /// The active lines with a description and a price. _lstAmounts holds each one's amount
        /// in the country's currency, VAT included, after the document's discount (which applies
        /// to reservation lines, or to every line of a manual invoice, as the screen computes it).
        /// </summary>
        private bool ReadLines(bool bCheck, bool bKeep)
        {
            _lstLines = new List<CInvoiceLine>();
            _lstAmounts = new List<decimal>();
            bool bVatOnTop = Try(() => User.VatIncluded, "") == "1";
            decimal cDiscount = Try(() => User.Discount, 0m);
            // The lines a loader gave references the page does not hold (Invoice.lstInvoiceLines).
            List<CInvoiceLine> lstLoaded = (Invoice.lstInvoiceLines ?? new List<CInvoiceLine>()).Where(l => l.iRefId > 0).ToList();
            for (int iLine = 0; iLine < User.InvoiceLines; iLine++)
            {
                if (!User.InvoiceLineActive(iLine))
                    continue;
                string sDesc = (User.InvoiceLineDesc(iLine) ?? "").Trim();
                decimal cPrice = User.InvoiceLinePrice(iLine);
                if (bCheck && sDesc.Length == 0 && cPrice != 0)
                {
                    User.InvoiceLineAlertDesc(iLine);
                    return Refuse(Msg(96), MessageBoxIcon.Information);
                }
                // The screen's rule (IsValidate, Msg 91): a ticked line's item must not read "0",
                // unless its loader gave it an item the list lacks (an order's deposit line).
                if (bCheck && sDesc.Length > 0 && Try(() => User.InvoiceLineItem(iLine), "") == "0" && User.InvoiceLineItemInternalKey(iLine) == 0)
                    return Refuse(Msg(91), MessageBoxIcon.Information);
                if (sDesc.Length == 0 || cPrice == 0)
                    continue;
                CInvoiceLine Line = new CInvoiceLine();
                Line.iLineId = _lstLines.Count + 1;
                Line.bInclude = true;
                Line.sDesc = sDesc;
                Line.iQty = User.InvoiceLineQty(iLine);
                Line.cPrice = cPrice;
                Line.cUnitPrice = User.InvoiceLineUnitPrice(iLine);
                Line.cDiscount = Line.cUnitPrice * Line.iQty - cPrice;
                Line.iCurrency = User.InvoiceLineCurrency(iLine);
                Line.cExchangeRate = Rate(Line.iCurrency);
                if (Line.cExchangeRate == 0)
                    return Refuse(Msg(84), MessageBoxIcon.Information);
                bool bExtra = User.InvoiceLineExtra(iLine);
                Line.bLineNoVat = User.InvoiceLineNoVat(iLine);
                Line.cVat = Line.bLineNoVat ? 0 : (bExtra ? User.Vat : User.VatRooms);
                Line.iResItemId = User.InvoiceLineResItemId(iLine);
                Line.eRefType = User.InvoiceLineRefType(iLine);
                Line.iRefId = User.InvoiceLineRefId(iLine);
                Line.iRefId2 = User.InvoiceLineRefId2(iLine);
                // A line without references of its own keeps those its loader gave it (the
                // owners' monthly charges: the extra and the payment index).
                CInvoiceLine Loaded = Line.iRefId > 0 ? null : lstLoaded.FirstOrDefault(l => l.sDesc == sDesc && l.cPrice == cPrice);
                if (Loaded != null)
                {
                    lstLoaded.Remove(Loaded);
                    Line.eRefType = Loaded.eRefType;
                    Line.iRefId = Loaded.iRefId;
                    Line.iRefId2 = Loaded.iRefId2;
                }
                Line.iItemInternalKey = User.InvoiceLineItemInternalKey(iLine);
                Line.eTaxBaseDocType = User.InvoiceLineTaxBaseDocType(iLine);
                Line.iBaseDocId = User.InvoiceLineBaseDocId(iLine);
                Line.bIsReservationLine = Line.eTaxBaseDocType == eTaxBaseDocType_t.eTaxBase_BuildFromReservation && Line.iBaseDocId > 0 && Line.iRefId > 0;
                decimal cAmount = cPrice * Line.cExchangeRate;
                if (Line.bIsReservationLine || User.IsManualInvoice)
                    cAmount -= cAmount * cDiscount / 100;
                if (bVatOnTop)
                    cAmount += cAmount * Line.cVat / 100;
                if (bKeep)
                {
                    _lstLines.Add(Line);
                    _lstAmounts.Add(Math.Round(cAmount, 2));
                }
            }
            return true;
        }

        /// <summary>
        /// Saves the client through the screen; its id goes to the screen and the document.
        /// </summary>
        private bool SaveClient()
        {
            BCClient Client = new BCClient();
            Client.iItemId = User.ClientsItemId;
            Client.iClientId = User.ClientId;
            Client.sFullName = User.UserFullName.Trim();
            Client.sEmailAdd = Try(() => User.Email, "");
            Client.sTel1 = Try(() => User.Tel, "");
            Client.sTel2 = Try(() => User.Tel2, "");
            Client.sFax = Try(() => User.Fax, "");
            Client.sAddress = Try(() => User.Address, "");
            Client.sAddress2 = Try(() => User.Address2, "");
            Client.sZipCode = Try(() => User.ZipCode, "");
            Client.iLang = User.ClientLang;
            Client.bNoVat = Try(() => User.NoVat, "") == true.ToString();
            Client.sID = Try(() => User.ClientUniqueId, "");
            int iClientId = User.InsUpdClient(Client);
            // Outside Client mode the screen answers 0 for a saved client: a new one is found by name.
            if (iClientId == 0)
                iClientId = Client.iClientId > 0 ? Client.iClientId :
                    Convert.ToInt32(Data.mdb.Scalar("SELECT ifnull(max(iClientId), 0) FROM Clients WHERE iItemId = @p0 AND sFullName = @p1", Client.iItemId, Client.sFullName));
            if (iClientId == 0)
            {
                CLogger.LogErr("InvoiceEngine.SaveClient: the client was not saved");
                return Refuse(Msg(45), MessageBoxIcon.Stop);
            }
            User.ClientId = iClientId;
            Invoice.iClientId = iClientId;
            return true;
        }

        /// <summary>
        /// Charges the card payment lines through the screen. A line charged in an earlier attempt
        /// (in CCClearsucceeded, same amount and currency) or before the screen opened is not
        /// charged again. A failure stops the issue; the screen then offers a receipt for the
        /// charges that succeeded.
        /// </summary>
        private bool ClearCards()
        {
            if (CCClearsucceeded == null)
                CCClearsucceeded = new List<CInvoiceTenderLine>();
            List<CInvoiceTenderLine> lstUsed = new List<CInvoiceTenderLine>();
            for (int i = 0; i < _lstTenders.Count; i++)
            {
                CInvoiceTenderLine TenderLine = _lstTenders[i];
                if (TenderLine.iTenderId != (int)eTenderType_t.Credit)
                    continue;
                CInvoiceTenderLine Cleared = CCClearsucceeded.FirstOrDefault(c => !lstUsed.Contains(c) && c.cAmount == TenderLine.cAmount && c.iCurrency == TenderLine.iCurrency);
                if (Cleared != null)
                {
                    lstUsed.Add(Cleared);
                    _lstTenders[i] = Cleared;
                    continue;
                }
                if (_lstTenderCharged[i])
                    continue;
                int iRow = _lstTenderRows[i];
                TenderCard Card = Cards == null ? null : Cards.OfType<TenderCard>().FirstOrDefault(c => c.TenderId == iRow);
                if (Card == null)
                    Card = TypedCard(iRow);
                Tuple<bool, CreditTrans, string, bool> Result = User.ClearCard(Card, true, TenderLine);
                if (!Result.Item1 || Result.Item2 == null)
                {
                    if (CCClearsucceeded.Count > 0)
                        User.Clearsucceeded();
                    return Refuse(Result.Item4 ? Msg(350) : null, MessageBoxIcon.Exclamation);
                }
                CreditTrans Trans = Result.Item2;
                // The 12 fields the product keeps for a card line; the CVV is not kept.
                TenderLine.sDetails = string.Format("{0};{1};{2};{3};{4};{5};{6};{7};{8};{9};{10};{11}", Trans.CardCompany, Trans.PaymentType + 1, Trans.Payments,
                    Trans.FirstPayment, Trans.OtherPayment, string.IsNullOrEmpty(Trans.Token) ? Trans.CardNumber : Trans.TokenCardNumber, Trans.Expiry, Trans.Owner,
                    "", Trans.Validation, Trans.Token, Trans.Terminal == EzCreditService.EzTerminalNumber || Trans.EzToken);
                TenderLine.ClearedByEmv = Trans.ClearByEmv;
                TenderLine.sSlipXml = Result.Item3 ?? "";
                if (TenderLine.sSlipXml.Length > 0)
                    User.HandleSlip(TenderLine.sSlipXml);
                CCClearsucceeded.Add(TenderLine);
                lstUsed.Add(TenderLine);
                User.SetItemAttribute("TenderId", iRow, "disabled", "disabled");
                User.SetItemAttribute("TendercPrice", iRow, "sValidationNumber", string.IsNullOrEmpty(Trans.Validation) ? "xxx" : Trans.Validation);
                User.SetItemAttribute("TendercPrice", iRow, "CreditDetails", TenderLine.sDetails);
                User.SetItemAttribute("ddliTenderCurrency", iRow, "disabled", "disabled");
            }
            return true;
        }

        /// <summary>
        /// The card typed (or swiped) into payment row iRow: type (field 0), number (5), expiry
        /// MM/YY (6), owner id (7); null when no number was typed. A masked number (a swipe's token
        /// request) is replaced by the full one the row keeps in CCNumber, as frmInvoice.FillInvoice.cs does.
        /// </summary>
        private TenderCard TypedCard(int iRow)
        {
            string sCardNo = (Try(() => User.PaymentLineField(iRow, 5), "") ?? "").Trim();
            if (sCardNo.Length == 0)
                return null;
            string sCCNumber = Try(() => User.GetItemAttribute("tbs;5", iRow, "CCNumber"), "") ?? "";
            if (sCardNo.Contains("XXXX") && sCCNumber.Length > 0)
                sCardNo = sCCNumber;
            TenderCard Card = new TenderCard((short)iRow);
            Card.sCardNo = sCardNo;
            Card.sExp = (Try(() => User.PaymentLineField(iRow, 6), "") ?? "").Trim();
            Card.sID = (Try(() => User.PaymentLineField(iRow, 7), "") ?? "").Trim();
            int iCardType;
            int.TryParse(Try(() => User.PaymentLineField(iRow, 0), ""), out iCardType);
            Card.iCardType = iCardType;
            return Card;
        }

        /// <summary>
        /// The slips of the cleared cards (not those cleared by EMV, whose terminal prints them):
        /// on the POS printer when the station has one, else shown, on the alternate printer of
        /// sAltPrn_EZCreditSlip when it is set (the default printer is put back after each).
        /// </summary>
        private void Slips()
        {
            string sAltPrn = User.PosPrinter ? "" : Data.mdb.GetParam("sAltPrn_EZCreditSlip") ?? "";
            foreach (CInvoiceTenderLine TenderLine in _lstTenders.Where(t => t.iTenderId == (int)eTenderType_t.Credit && !t.ClearedByEmv && !string.IsNullOrEmpty(t.sSlipXml)))
            {
                if (User.PosPrinter)
                {
                    User.PosPrint_CCSlip(TenderLine.sSlipXml);
                    continue;
                }
                string sOrigPrinter = sAltPrn.Length > 1 ? User.SetDefaultPrinter(sAltPrn) : "";
                User.ShowSlip(TenderLine.sSlipXml, sAltPrn);
                if (sAltPrn.Length > 1)
                {
                    User.Confirm(Word("DefaultPrinter"), (byte)MessageBoxButtons.OK, (byte)MessageBoxIcon.Asterisk);
                    User.SetDefalutPrinter(sOrigPrinter);
                }
            }
        }

        /// <summary>
        /// Writes the document in one transaction: the next internal key of the invoice item, the
        /// next number of its type and HP index, its lines and payments, and its links to the
        /// documents it credits, closes or deducts, or was made from.
        /// </summary>
        private bool Write()
        {
            CMdb mdb = Data.mdb;
            // The document carries the date chosen on the screen, at the time of issue.
            string sCreated = Invoice.dtValue.Date.Add(DateTime.Now.TimeOfDay).ToString("yyyy-MM-dd HH:mm:ss");
            mdb.Execute("BEGIN IMMEDIATE");
            try
            {
                int iKey = Convert.ToInt32(mdb.Scalar("SELECT ifnull(max(iInvoiceInternalKey), 0) + 1 FROM InvoiceHeader WHERE iItemId = @p0", _iItemId));
                int iInvoiceId = Convert.ToInt32(mdb.Scalar("SELECT ifnull(max(iInvoiceId), 0) + 1 FROM InvoiceHeader WHERE iItemId = @p0 AND iInvoiceType = @p1 AND iHPIndex = @p2",
                    _iItemId, (int)_eType, Invoice.iHPIndex));
                mdb.Execute("INSERT INTO InvoiceHeader (iItemId, iInvoiceInternalKey, iInvoiceId, iInvoiceType, iResItemId, iOrderId, iClientId, dtCreated, cAmount," +
                    " iHPIndex, iClerkId, bLocationHeadOffice, iCashRegistrNo, bHasTenderLines, cVat, cDiscount, bPriceWithNoVat, iAttribution, iCurrency, cExchangeRate)" +
                    " VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13, @p14, @p15, @p16, @p17, @p18, @p19)",
                    _iItemId, iKey, iInvoiceId, (int)_eType, _iResItemId, _iOrderId, Invoice.iClientId, sCreated, _cAmount,
                    Invoice.iHPIndex, User.Clerk, Invoice.bLocationHeadOffice, Invoice.iCashRegistrNo, _lstTenders.Count > 0,
                    Invoice.cVat, Invoice.cDiscount, Invoice.bPriceWithNoVat, (int)Invoice.eAttribution, Invoice.iCurrency, Invoice.cExchangeRate);
                if (Invoice.cNikuyMasBaMakor != 0)
                    mdb.Execute("UPDATE InvoiceHeader SET cNikuyMasBaMakor = @p0 WHERE iItemId = @p1 AND iInvoiceInternalKey = @p2", Invoice.cNikuyMasBaMakor, _iItemId, iKey);
                // Each line's price as the screen shows it (its currency, before VAT when the
                // prices are, after its own discount, before the document's; with the document's
                // sign), as the files read it back (frmInvoiceInvCreadit.cs); the unit price as
                // typed and the line's discount in money over its quantity (none without a unit price).
                for (int i = 0; i < _lstLines.Count; i++)
                    mdb.Execute("INSERT INTO InvoiceLines (iItemId, iInvoiceInternalKey, iLineId, iRefType, iRefId, sDesc, iCurrency, cExchangeRate, cAmount, cVat, iItemInternalKey, iQty," +
                        " iResItemId, iBaseDocType, iBaseDocId, cUnitPrice, cDiscount, iRefId2) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13, @p14, @p15, @p16, @p17)",
                        _iItemId, iKey, _lstLines[i].iLineId, _lstLines[i].iRefType, _lstLines[i].iRefId, _lstLines[i].sDesc, _lstLines[i].iCurrency, _lstLines[i].cExchangeRate,
                        Math.Round(_lstLines[i].cPrice, 2), _lstLines[i].cVat, _lstLines[i].iItemInternalKey, _lstLines[i].iQty,
                        _lstLines[i].iResItemId, (int)_lstLines[i].eTaxBaseDocType, _lstLines[i].iBaseDocId,
                        _lstLines[i].cUnitPrice, _lstLines[i].cUnitPrice != 0 ? _lstLines[i].cDiscount : 0, _lstLines[i].iRefId2);
                // The owners' monthly charges a document bills are marked with it, so the start
                // (Program.cs, owners) offers them no more; a credit bills none.
                if (_eType != eInvoiceType_t.CreditInvoice)
                    foreach (CInvoiceLine Line in _lstLines.Where(l => l.eRefType == eRefType_t.RecurringExtraCharge && l.iRefId > 0))
                        mdb.Execute("UPDATE ResMonthlyPayments SET iInvoiceInternalKey = @p0 WHERE iItemId = @p1 AND iRefType = 2 AND iRefId = @p2 AND iPaymentIndex = @p3",
                            iKey, Line.iResItemId, Line.iRefId, Line.iRefId2);
                foreach (CInvoiceTenderLine TenderLine in _lstTenders)
                {
                    string[] asDetails = (TenderLine.sDetails ?? "").Split(';');
                    DateTime dtCheque;
                    object oValue = TenderLine.iTenderId == (int)eTenderType_t.Check && asDetails.Length > 4 && DateTime.TryParse(asDetails[4], out dtCheque) ? dtCheque.ToString("yyyy-MM-dd") : null;
                    short iCardId = 0;
                    if (TenderLine.iTenderId == (int)eTenderType_t.Credit)
                        short.TryParse(asDetails[0], out iCardId);
                    mdb.Execute("INSERT INTO InvoiceTender (iItemId, iInvoiceInternalKey, iLineId, iTenderId, cAmount, iCurrency, cExchangeRate, sDetails, dtValue, iCardId)" +
                        " SELECT @p0, @p1, ifnull(max(iLineId), 0) + 1, @p2, @p3, @p4, @p5, @p6, @p7, @p8 FROM InvoiceTender WHERE iItemId = @p0",
                        _iItemId, iKey, TenderLine.iTenderId, TenderLine.cAmount, TenderLine.iCurrency, TenderLine.cExchangeRate, TenderLine.sDetails, oValue, iCardId);
                }
                Link(mdb, iKey);
                mdb.Execute("COMMIT");
                Invoice.iInvoiceInternalKey = iKey;
                return true;
            }
            catch (Exception e)
            {
                try
                {
                    mdb.Execute("ROLLBACK");
                }
                catch
                {
                }
                CLogger.LogErr("InvoiceEngine.Write", e);
                if (CCClearsucceeded.Count > 0)
                    User.Clearsucceeded();
                return Refuse(Msg(45), MessageBoxIcon.Stop);
            }
        }

        /// <summary>
        /// InvoiceJoin rows (iBaseInvInternalKey: the document paid, credited or delivered;
        /// iInvInternalKey: the one paying or crediting it): the invoice a credit invoice is based
        /// on, the service invoice it bills or cancels, the invoices a receipt closes, the earlier
        /// receipts the document deducts (their amounts) and the delivery notes it invoices.
        /// </summary>
        private void Link(CMdb mdb, int iKey)
        {
            CInvoiceJoin_OffLine Join = new CInvoiceJoin_OffLine(mdb, _iItemId);
            List<Tuple<int, int, decimal>> lstLinks = new List<Tuple<int, int, decimal>>();
            if (User.InvoiceCreditBasedOn > 0)
                lstLinks.Add(Tuple.Create(User.InvoiceCreditBasedOn, iKey, 0m));
            if (User.ServiceInvoiceBasedOn > 0)
                lstLinks.Add(Tuple.Create(User.ServiceInvoiceBasedOn, iKey, 0m));
            if (RecieptClosingInvoices != null && User.RecieptClosingInvoices)
                lstLinks.AddRange(RecieptClosingInvoices.Select(b => Tuple.Create(b.iInvoiceInternalKey, iKey, 0m)));
            // Earlier receipts deducted from the receipt (Msg 1143) pay the first invoice it closes.
            if (RecieptClosingInvoices != null && RecieptClosingInvoices.Count > 0 && User.RecieptClosingInvoices && User.TakeInAccountPrevOpenReciepts && PrevReciepts != null)
                lstLinks.AddRange(PrevReciepts.Select(p => Tuple.Create(RecieptClosingInvoices[0].iInvoiceInternalKey, p.iInvoiceInternalKey, 0m)));
            if (PrevReciepts != null && User.HasPrevReciepts)
            {
                // The screen lists the earlier receipts in PrevReciepts' order, one row each.
                List<Reciept> lstRows = User.Reciepts;
                for (int i = 0; i < lstRows.Count && i < PrevReciepts.Count; i++)
                    if (lstRows[i].Active && lstRows[i].Amount != 0)
                        lstLinks.Add(Tuple.Create(iKey, PrevReciepts[i].iInvoiceInternalKey, lstRows[i].Amount));
            }
            if (Delivery != null)
                lstLinks.AddRange(Delivery.Select(d => Tuple.Create(d.iInvoiceInternalKey, iKey, 0m)));
            foreach (Tuple<int, int, decimal> Pair in lstLinks)
            {
                bool bOk = Pair.Item3 == 0 ? Join.InsLine(_iItemId, Pair.Item1, Pair.Item2) : Join.InsLine(_iItemId, Pair.Item1, Pair.Item2, Pair.Item3);
                if (!bOk)
                    throw new Exception("InvoiceJoin " + Pair.Item1 + " - " + Pair.Item2);
            }
        }

        /// <summary>
        /// After the document is written: its coupons are marked with it, and its order's paid marks
        /// follow it (the order is InvoiceHeader.iOrderId).
        /// </summary>
        private void AfterWrite()
        {
            if (CouponsForInvoice != null)
            {
                foreach (CCouponInvoiceLine Coupon in CouponsForInvoice)
                {
                    try
                    {
                        Coupon.iInvoiceInternalKey = Invoice.iInvoiceInternalKey;
                        Coupon.Data = Data;
                        Coupon.Upd();
                    }
                    catch (Exception e)
                    {
                        CLogger.LogErr("InvoiceEngine.AfterWrite.Coupon", e);
                    }
                }
            }
            if (_iOrderId > 0)
                CPaidProcs.Upd_Paid_Marks(Data, _iItemId, User.ResItemId, _iOrderId, eResPaidMark_WhatChanged_t.eResPaidMark_WhatChanged_t_New_Invoice);
            else
                // A document for several orders (one invoice for a client's unpaid orders): each
                // order its lines bill.
                foreach (var Order in _lstLines.Where(l => l.eTaxBaseDocType == eTaxBaseDocType_t.Order && l.iBaseDocId > 0)
                    .Select(l => new { l.iResItemId, l.iBaseDocId }).Distinct())
                    CPaidProcs.Upd_Paid_Marks(Data, _iItemId, Order.iResItemId, Order.iBaseDocId, eResPaidMark_WhatChanged_t.eResPaidMark_WhatChanged_t_New_Invoice);
        }

        /// <summary>
        /// Prints the document: to the POS printer when the settings ask for it for this kind of
        /// slip, otherwise as the screen's printout (a draft is marked a draft, not a copy).
        /// </summary>
        private bool Print(bool bDraft)
        {
            try
            {
                ePrnSlipType_t eSlip = _eType == eInvoiceType_t.Receipt ? ePrnSlipType_t.ePrnSlipType_Receipt :
                    _eType == eInvoiceType_t.eInvoiceReciept ? ePrnSlipType_t.ePrnSlipType_Invoice_Receipt : ePrnSlipType_t.ePrnSlipType_Invoice;
                if (!bDraft && User.PosPrinter && User.PosPrint(eSlip))
                    Invoice.PosPrinterPrint(User.Dictionary, User.GetItem(User.GGlobalsItemItemId), Invoice.iInvoiceInternalKey, (eLang_t)User.Lang, Try(() => User.InvoiceTypeName, ""));
                else
                    User.InvoicePrint(Invoice, true, true, 0);
                return true;
            }
            catch (Exception e)
            {
                CLogger.LogErr("InvoiceEngine.Print", e);
                return false;
            }
        }

        /// <summary>
        /// The rate of a currency to the country's; 0 when a foreign currency has no rate (1).
        /// </summary>
        private decimal Rate(short iCurrency)
        {
            if (iCurrency == User.CountryCurrency)
                return 1;
            List<decimal> lstRates = Try(() => User.ExchangeRates, new List<decimal>());
            decimal cRate = iCurrency >= 0 && iCurrency < lstRates.Count ? lstRates[iCurrency] : Try(() => User.GetExchangeRate(iCurrency), 1m);
            return cRate == 1 || cRate <= 0 ? 0 : cRate;
        }

        private bool Refuse(string sMsg, MessageBoxIcon eIcon)
        {
            Ok = false;
            Message = new CEngineMessage { Msg = sMsg, Icon = eIcon };
            return false;
        }

        private string Msg(int iMsgId)
        {
            return Data.mdb.Msg(iMsgId, (eLang_t)User.Lang);
        }

        private string Word(string sKey)
        {
            return User.Dictionary.Translate(sKey, (eLang_t)User.Lang);
        }

        /// <summary>
        /// A value read from the screen, or tDefault when the page lacks it or it does not parse.
        /// </summary>
        private static T Try<T>(Func<T> fGet, T tDefault)
        {
            try
            {
                return fGet();
            }
            catch
            {
                return tDefault;
            }
        }
    }
}
