/*
 * Collects a card payment and sends it to a card-clearing terminal. The caller sets the terminal
 * credentials and flags, then calls OpenArgs with the amount and any known card data. Load copies
 * these values into the boxes, and OK reads the edited boxes back and runs Clear, which sends one
 * commit request. An approval fills the result properties and a slip XML and closes with OK. A
 * refusal shows the service's message and leaves the dialog open, and an exception sets
 * bUnknownError and closes with Cancel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using EZCommon;
using EZdb;
using EZMisc;
using EZMiscForms;
using EZBrain.CreditCard;
using EzModel.Data.Types;
using System.Xml;

namespace EZResMgr.Forms
{
    /// <summary>
    /// The card-clearing dialog: shows the amount, takes the card (number, expiry, owner id, CVV,
    /// payments) and clears it at the card-clearing service of the item iItemId; the answer
    /// (validation number, slip) is in its properties.
    /// </summary>
    public class EZCredit : Form
    {
        private CInfoToken _Token;
        private CMdb _mdb;
        private int _iItemId;
        private string _sCaller = "";
        private TextBox tbsCardNumber;
        private TextBox tbsExp;
        private TextBox tbsOwnerId;
        private TextBox tbsCVV;
        private NumericUpDown nudPayments;
        private Label lblAmount;

        public EZCredit(CInfoToken a_Token, CMdb a_mdb, int a_iItemId)
        {
            _Token = a_Token;
            _mdb = a_mdb;
            _iItemId = a_iItemId;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = a_mdb.Translate("EZCredit", a_Token.eLang);
            if (a_Token.eLang == eLang_t.Hebrew)
                RightToLeft = RightToLeft.Yes;
            ClientSize = new Size(320, 230);
            lblAmount = new Label { Name = "lblAmount", Location = new Point(10, 10), AutoSize = true };
            tbsCardNumber = new TextBox { Name = "tbsCardNumber", Location = new Point(10, 40), Width = 200 };
            tbsExp = new TextBox { Name = "tbsExp", Location = new Point(10, 70), Width = 60 };
            tbsOwnerId = new TextBox { Name = "tbsOwnerId", Location = new Point(10, 100), Width = 120 };
            tbsCVV = new TextBox { Name = "tbsCVV", Location = new Point(10, 130), Width = 50 };
            // The payment count is bounded to 1–36 here, and Load clamps iPayments to this
            // maximum.
            nudPayments = new NumericUpDown { Name = "nudPayments", Location = new Point(10, 160), Minimum = 1, Maximum = 36, Value = 1 };
            // OK has no DialogResult of its own, so the dialog closes only when Clear sets one.
            Button btOK = new Button { Name = "btOK", Text = a_mdb.Translate("OK", a_Token.eLang), Location = new Point(10, 195) };
            Button btCancel = new Button { Name = "btCancel", Text = a_mdb.Translate("Cancel", a_Token.eLang), DialogResult = DialogResult.Cancel, Location = new Point(95, 195) };
            btOK.Click += new EventHandler(btOK_Click);
            Controls.AddRange(new Control[] { lblAmount, tbsCardNumber, tbsExp, tbsOwnerId, tbsCVV, nudPayments, btOK, btCancel });
            CancelButton = btCancel;
            // Load reads the values OpenArgs stored, so OpenArgs has to run before the dialog is
            // shown.
            Load += new EventHandler(EZCredit_Load);
        }

        public bool bAllowChangePayments { get; set; }
        public bool bCardTestedOK { get; set; }
        public bool bDisabledCardNoInput { get; set; }
        public bool bDisabledUserInput { get; set; }
        public bool bEnableCurrencyInput { get; set; }
        public bool bUnknownError { get; set; }
        /// <summary>
        /// cAmount and iCurrency can be set only through OpenArgs.
        /// </summary>
        public decimal cAmount { get; private set; }
        public decimal cFirstPayment { get; set; }
        public bool ClearByEmv { get; set; }
        public decimal cOtherPayment { get; set; }
        public eCC_ActionType_t eActionType { get; set; }
        public eCC_PaymentType_t eCC_PaymentType { get; set; }
        /// <summary>
        /// When true, a successful Clear keeps the service's token in sPciToken and the masked
        /// number in TokenCardNumber.
        /// </summary>
        public bool EzToken { get; set; }
        public int iCardCredCompany { get; set; }
        public int iCardType { get; set; }
        public short iCurrency { get; private set; }
        public int iPayments { get; set; } = 1;
        public string sCardNumber { get; set; } = "";
        public string sCreditCardName { get; set; } = "";
        public string sCVV { get; set; } = "";
        public string sExp { get; set; } = "";
        public string sOwnerId { get; set; } = "";
        /// <summary>
        /// This is sent as the card token only when neither a card number nor track 2 is given.
        /// </summary>
        public string sPciToken { get; set; } = "";
        public string sSlipXml { get; set; } = "";
        /// <summary>
        /// sTermId and sTermPwd go into the request as terminal number and password, and a null is
        /// sent as empty.
        /// </summary>
        public string sTermId { get; set; } = "";
        public string sTermPwd { get; set; } = "";
        public string sTrack2 { get; set; } = "";
        public string sValidationNumber { get; set; } = "";
        public string TokenCardNumber { get; set; } = "";

        /// <summary>
        /// What to clear: amount in iCurrency, action, an earlier validation number, the card
        /// (number or track 2, expiry, owner id, CVV, type), payment type and count.
        /// </summary>
        public void OpenArgs(string sCaller, decimal a_cAmount, short a_iCurrency, eCC_ActionType_t a_eActionType, string a_sValidationNumber,
            string a_sCardNumber, string a_sTrack2, int iExpMonth, int iExpYear, string a_sOwnerId, string a_sCVV,
            eCC_PaymentType_t a_ePaymentType, int a_iPayments, string a_sCreditCardName, int a_iCardType, bool a_bCardTestedOK)
        {
            _sCaller = sCaller;
            cAmount = a_cAmount;
            iCurrency = a_iCurrency;
            eActionType = a_eActionType;
            sValidationNumber = a_sValidationNumber ?? "";
            sCardNumber = a_sCardNumber ?? "";
            sTrack2 = a_sTrack2 ?? "";
            // The expiry is stored as MMYY: month 3 and year 2027 give "0327", and a month of 0 or
            // less leaves it empty.
            sExp = iExpMonth > 0 ? iExpMonth.ToString("00") + (iExpYear % 100).ToString("00") : "";
            sOwnerId = a_sOwnerId ?? "";
            sCVV = a_sCVV ?? "";
            eCC_PaymentType = a_ePaymentType;
            // Any count below 1, including 0 or a negative, becomes one payment.
            iPayments = Math.Max(1, a_iPayments);
            sCreditCardName = a_sCreditCardName ?? "";
            iCardType = a_iCardType;
            bCardTestedOK = a_bCardTestedOK;
        }

        private void EZCredit_Load(object sender, EventArgs e)
        {
            lblAmount.Text = _mdb.Translate("Amount", _Token.eLang) + ": " + cAmount.ToString("N2");
            tbsCardNumber.Text = sCardNumber;
            tbsExp.Text = sExp;
            tbsOwnerId.Text = sOwnerId;
            tbsCVV.Text = sCVV;
            // Math.Min keeps the value within the control's maximum of 36; a Value above the
            // maximum would throw.
            nudPayments.Value = Math.Min(nudPayments.Maximum, iPayments);
            // && binds first, so the number is read-only when bDisabledCardNoInput is set, or when
            // bDisabledUserInput is set and a card number was given.
            tbsCardNumber.ReadOnly = bDisabledCardNoInput || bDisabledUserInput && sCardNumber.Length > 0;
            // Payments can be changed only when the caller sets bAllowChangePayments, which
            // defaults to false.
            nudPayments.Enabled = bAllowChangePayments;
        }

        private void btOK_Click(object sender, EventArgs e)
        {
            // The box contents, trimmed, override what OpenArgs set before the request is built.
            sCardNumber = tbsCardNumber.Text.Trim();
            sExp = tbsExp.Text.Trim();
            sOwnerId = tbsOwnerId.Text.Trim();
            sCVV = tbsCVV.Text.Trim();
            iPayments = (int)nudPayments.Value;
            Clear();
        }

        /// <summary>
        /// Clears the card at the card-clearing service: on success sets sValidationNumber,
        /// sSlipXml, cFirstPayment / cOtherPayment and answers OK.
        /// </summary>
        private void Clear()
        {
            ZCreditCommitResponse Response;
            try
            {
                // Token is sent only when there is no number and no track 2. A "/" in the expiry
                // is dropped, so "03/27" becomes "0327". The earlier validation number goes as
                // AuthNum only for a Goodwill action.
                Response = ZCreditTerminal.Commit(new ZCreditCommitRequest
                {
                    TerminalNumber = sTermId ?? "",
                    Password = sTermPwd ?? "",
                    Action = eActionType.ToString(),
                    CardNumber = sCardNumber,
                    Track2 = sTrack2,
                    Token = sCardNumber.Length == 0 && sTrack2.Length == 0 ? sPciToken : "",
                    ExpDate_MMYY = sExp.Replace("/", ""),
                    HolderID = sOwnerId,
                    CVV = sCVV,
                    TransactionSum = cAmount,
                    Currency = iCurrency,
                    NumberOfPayments = iPayments,
                    AuthNum = eActionType == eCC_ActionType_t.Goodwill ? sValidationNumber : ""
                });
            }
            catch (Exception ex)
            {
                // Any exception from the call is logged and ends the dialog as Cancel with
                // bUnknownError set, so the caller can tell it apart from a user's cancel.
                CLogger.LogErr("EZCredit.Clear", ex);
                bUnknownError = true;
                DialogResult = DialogResult.Cancel;
                return;
            }
            if (Response.HasError)
            {
                // The refusal is shown; the dialog stays open to correct the card or cancel.
                CMsg.Show(_Token, Response.ReturnMessage + " (" + Response.ReturnCode + ")", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            // The approval replaces the validation number, card name, issuer code and payment
            // split.
            sValidationNumber = Response.ApprovalNumber;
            sCreditCardName = Response.CardName;
            iCardCredCompany = Response.CardIssuerCode;
            cFirstPayment = Response.FirstPaymentSum;
            cOtherPayment = Response.OtherPaymentsSum;
            // The returned card number replaces the typed one only when it is non-empty, while the
            // expiry is always taken from the response.
            if (Response.CardNumber.Length > 0)
                sCardNumber = Response.CardNumber;
            sExp = Response.ExpDate_MMYY;
            // All but the last four characters become X, e.g. "1234567890" gives "XXXXXX7890"; a
            // number of four characters or fewer stays as it is.
            string sMasked = sCardNumber.Length > 4 ? new string('X', sCardNumber.Length - 4) + sCardNumber.Substring(sCardNumber.Length - 4) : sCardNumber;
            if (EzToken)
            {
                sPciToken = Response.Token;
                TokenCardNumber = sMasked;
            }
            // The slip is built last so that it carries the approval and payment split just
            // stored.
            sSlipXml = SlipXml(sMasked);
            // Setting DialogResult closes a dialog shown with ShowDialog.
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// The slip of a cleared card: NewDataSet{Slip{dtTrans, sTermId, sAction, sCardName, sCardNumber (masked), sExp,
        /// cAmount, iCurrency, iPayments, cFirstPayment, cOtherPayment, sValidationNumber}}.
        /// </summary>
        private string SlipXml(string sMasked)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement elSlip = doc.CreateElement("Slip");
            doc.AppendChild(doc.CreateElement("NewDataSet")).AppendChild(elSlip);
            // The time is the local clock when the slip is built; amounts use two decimals with
            // the current culture's separator.
            string[,] asValues = { { "dtTrans", DateTime.Now.ToString("dd/MM/yyyy HH:mm") }, { "sTermId", sTermId ?? "" }, { "sAction", eActionType.ToString() },
                { "sCardName", sCreditCardName }, { "sCardNumber", sMasked }, { "sExp", sExp }, { "cAmount", cAmount.ToString("0.00") }, { "iCurrency", iCurrency.ToString() },
                { "iPayments", iPayments.ToString() }, { "cFirstPayment", cFirstPayment.ToString("0.00") }, { "cOtherPayment", cOtherPayment.ToString("0.00") },
                { "sValidationNumber", sValidationNumber } };
            // GetLength(0) counts the 12 pairs; column 0 names each element and column 1 is its
            // text, appended in that order.
            for (int i = 0; i < asValues.GetLength(0); i++)
                elSlip.AppendChild(doc.CreateElement(asValues[i, 0])).InnerText = asValues[i, 1];
            return doc.OuterXml;
        }
    }
}
