// Stand-in for the ZCredit card-clearing service that the card dialog (EZResMgr.Forms.EZCredit)
// and the swipe's token request (EZCommon.CCreditCard) talk to. It checks the card of every request:
// a number whose check digit is wrong (Luhn; an 8-9 digit Isracard by its weighted mod 11) or a past
// expiry is refused. Then it does what the action names: Regular charges the sum (a zero sum is
// refused) under an approval number it makes from the request; Goodwill charges it on the
// authorisation number given; CancelLastTransaction charges nothing and cancels the terminal's last
// charge found in its journal (refused when there is none to cancel); GetToken makes the token (and
// reads the card from the track). Other actions are refused. Every request and its answer is appended
// to the journal file the setting EZCreditJournal names (in the data folder): time; terminal; action;
// card's last 4; sum; currency; payments; return code; approval number; for a cancel, the approval
// number of the charge it cancelled.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using EzModel.Data.Types;

namespace EZBrain.CreditCard
{
    public static class ZCreditTerminal
    {
        /// <summary>The journal file (set by the start from the setting EZCreditJournal); none when empty.</summary>
        public static string sJournal { get; set; }

        public static ZCreditCommitResponse Commit(ZCreditCommitRequest Request)
        {
            ZCreditCommitResponse Response = new ZCreditCommitResponse { ReturnCode = "000", ReturnMessage = "" };
            string sCardNo = Request.CardNumber ?? "";
            string sExp = (Request.ExpDate_MMYY ?? "").Replace("/", "");
            string sTrack = Request.Track2 ?? "";
            int iSep = sTrack.IndexOf('=');
            if (sCardNo.Length == 0 && iSep > 0)
            {
                sCardNo = sTrack.Substring(0, iSep).TrimStart(';');
                if (sTrack.Length >= iSep + 5)
                    sExp = sTrack.Substring(iSep + 3, 2) + sTrack.Substring(iSep + 1, 2);
            }
            bool bToken = sCardNo.Length == 0 && !string.IsNullOrEmpty(Request.Token);
            bool bCharge = Request.Action == "Regular" || Request.Action == "Goodwill";
            bool bCancel = Request.Action == "CancelLastTransaction";
            string sCancelled = bCancel ? LastCharge(Request.TerminalNumber) : null;
            if (!bToken && !CheckDigitOk(sCardNo))
                Refuse(Response, "003", "Invalid card number");
            else if (!ExpiryOk(sExp))
                Refuse(Response, "036", "Card expired");
            else if (!bCharge && !bCancel && Request.Action != "GetToken")
                Refuse(Response, "902", "Invalid action");
            else if (bCharge && Request.TransactionSum <= 0)
                Refuse(Response, "014", "Invalid sum");
            else if (Request.Action == "Goodwill" && string.IsNullOrEmpty(Request.AuthNum))
                Refuse(Response, "011", "Authorization number missing");
            else if (bCancel && sCancelled == null)
                Refuse(Response, "904", "No transaction to cancel");
            else
            {
                string sKey = string.Join("|", Request.TerminalNumber, Request.Action, sCardNo, Request.Token, sExp,
                    Request.TransactionSum.ToString(CultureInfo.InvariantCulture), Request.Currency, Request.NumberOfPayments, Request.AuthNum, DateTime.Now.Ticks);
                uint iHash = Hash(sKey);
                Response.ApprovalNumber = Request.Action == "Goodwill" ? Request.AuthNum : (iHash % 10000000).ToString("0000000");
                Response.CardNumber = bToken ? "" : sCardNo;
                Response.ExpDate_MMYY = sExp;
                Response.Token = bToken ? Request.Token : Hash(sCardNo + sExp).ToString("x8") + Hash(sExp + sCardNo).ToString("x8");
                Response.CardIssuerCode = Issuer(sCardNo);
                Response.CardName = new[] { "", "ישראכרט", "ויזה כ.א.ל", "דיינרס", "אמריקן אקספרס", "", "", "אחר" }[Response.CardIssuerCode];
                // A cancel charges nothing.
                decimal cSum = bCharge ? Request.TransactionSum : 0;
                int iPayments = Math.Max(1, Request.NumberOfPayments);
                Response.OtherPaymentsSum = iPayments > 1 ? Math.Floor(cSum / iPayments * 100) / 100 : 0;
                Response.FirstPaymentSum = cSum - (iPayments - 1) * Response.OtherPaymentsSum;
            }
            Journal(Request, sCardNo, Response, Response.HasError ? null : sCancelled);
            return Response;
        }

        private static void Refuse(ZCreditCommitResponse Response, string sCode, string sMessage)
        {
            Response.HasError = true;
            Response.ReturnCode = sCode;
            Response.ReturnMessage = sMessage;
        }

        /// <summary>
        /// Luhn for 12-19 digits; an 8-9 digit Isracard: its digits, padded to 9, weighted 9..1, sum to a multiple of 11.
        /// </summary>
        private static bool CheckDigitOk(string sCardNo)
        {
            foreach (char c in sCardNo)
                if (!char.IsDigit(c))
                    return false;
            if (sCardNo.Length == 8 || sCardNo.Length == 9)
            {
                string s9 = sCardNo.PadLeft(9, '0');
                int iSum = 0;
                for (int i = 0; i < 9; i++)
                    iSum += (s9[i] - '0') * (9 - i);
                return iSum % 11 == 0;
            }
            if (sCardNo.Length < 12 || sCardNo.Length > 19)
                return false;
            int iLuhn = 0;
            for (int i = 0; i < sCardNo.Length; i++)
            {
                int d = sCardNo[sCardNo.Length - 1 - i] - '0';
                if (i % 2 == 1)
                    d = d * 2 > 9 ? d * 2 - 9 : d * 2;
                iLuhn += d;
            }
            return iLuhn % 10 == 0;
        }

        /// <summary>MMYY, valid to the end of its month.</summary>
        private static bool ExpiryOk(string sExp)
        {
            int iMonth, iYear;
            if (sExp.Length != 4 || !int.TryParse(sExp.Substring(0, 2), out iMonth) || !int.TryParse(sExp.Substring(2), out iYear) || iMonth < 1 || iMonth > 12)
                return false;
            return new DateTime(2000 + iYear, iMonth, 1).AddMonths(1) > DateTime.Today;
        }

        /// <summary>1 Isracard / Mastercard, 2 Visa, 3 Diners, 4 American Express, 7 other.</summary>
        private static int Issuer(string sCardNo)
        {
            if (sCardNo.Length < 10 || sCardNo.StartsWith("5"))
                return 1;
            if (sCardNo.StartsWith("4"))
                return 2;
            if (sCardNo.StartsWith("36") || sCardNo.StartsWith("38"))
                return 3;
            if (sCardNo.StartsWith("34") || sCardNo.StartsWith("37"))
                return 4;
            return 7;
        }

        private static uint Hash(string s)
        {
            uint h = 2166136261;
            foreach (byte b in Encoding.UTF8.GetBytes(s))
                h = (h ^ b) * 16777619;
            return h;
        }

        private static void Journal(ZCreditCommitRequest Request, string sCardNo, ZCreditCommitResponse Response, string sCancelled)
        {
            if (string.IsNullOrEmpty(sJournal))
                return;
            string sLast4 = sCardNo.Length > 4 ? sCardNo.Substring(sCardNo.Length - 4) : sCardNo;
            string sLine = string.Join(";", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), Request.TerminalNumber, Request.Action, sLast4,
                Request.TransactionSum.ToString(CultureInfo.InvariantCulture), Request.Currency, Request.NumberOfPayments, Response.ReturnCode, Response.ApprovalNumber);
            File.AppendAllText(sJournal, sLine + (sCancelled == null ? "" : ";" + sCancelled) + Environment.NewLine, Encoding.UTF8);
        }

        /// <summary>
        /// The approved charges and cancels of the terminal in its journal, oldest first: each line's fields
        /// (time, terminal, action, last 4, sum, currency, payments, return code, approval number[, cancelled]).
        /// </summary>
        public static List<string[]> Cleared(string sTerminal)
        {
            List<string[]> lst = new List<string[]>();
            if (string.IsNullOrEmpty(sJournal) || !File.Exists(sJournal))
                return lst;
            foreach (string sLine in File.ReadAllLines(sJournal, Encoding.UTF8))
            {
                string[] asFields = sLine.Split(';');
                if (asFields.Length >= 9 && asFields[1] == (sTerminal ?? "") && asFields[7] == "000" &&
                    (asFields[2] == "Regular" || asFields[2] == "Goodwill" || asFields[2] == "CancelLastTransaction"))
                    lst.Add(asFields);
            }
            return lst;
        }

        /// <summary>
        /// The approval number of the terminal's last charge, null when there is none or it was cancelled.
        /// </summary>
        private static string LastCharge(string sTerminal)
        {
            string sLast = null;
            foreach (string[] asFields in Cleared(sTerminal))
                sLast = asFields[2] == "CancelLastTransaction" ? null : asFields[8];
            return sLast;
        }
    }
}
