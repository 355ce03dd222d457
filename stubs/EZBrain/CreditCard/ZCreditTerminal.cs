// Stand-in for the ZCredit card-clearing service that the card dialog (EZResMgr.Forms.EZCredit)
// and the swipe's token request (EZCommon.CCreditCard) talk to. It checks the card: a number whose
// check digit is wrong (Luhn; an 8-9 digit Isracard by its weighted mod 11), a past expiry or, for
// a charge, a zero sum is refused. Otherwise it answers an approval number it makes from the
// request (and, for GetToken, a token and the card read from the track). Every request and its
// answer is appended to the journal file the setting EZCreditJournal names (in the data folder).
using System;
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
            if (!bToken && !CheckDigitOk(sCardNo))
                Refuse(Response, "003", "Invalid card number");
            else if (!ExpiryOk(sExp))
                Refuse(Response, "036", "Card expired");
            else if (Request.Action != "GetToken" && Request.TransactionSum <= 0)
                Refuse(Response, "014", "Invalid sum");
            else
            {
                string sKey = string.Join("|", Request.TerminalNumber, Request.Action, sCardNo, Request.Token, sExp,
                    Request.TransactionSum.ToString(CultureInfo.InvariantCulture), Request.Currency, Request.NumberOfPayments, Request.AuthNum, DateTime.Now.Ticks);
                uint iHash = Hash(sKey);
                Response.ApprovalNumber = (iHash % 10000000).ToString("0000000");
                Response.CardNumber = bToken ? "" : sCardNo;
                Response.ExpDate_MMYY = sExp;
                Response.Token = bToken ? Request.Token : Hash(sCardNo + sExp).ToString("x8") + Hash(sExp + sCardNo).ToString("x8");
                Response.CardIssuerCode = Issuer(sCardNo);
                Response.CardName = new[] { "", "ישראכרט", "ויזה כ.א.ל", "דיינרס", "אמריקן אקספרס", "", "", "אחר" }[Response.CardIssuerCode];
                int iPayments = Math.Max(1, Request.NumberOfPayments);
                Response.OtherPaymentsSum = iPayments > 1 ? Math.Floor(Request.TransactionSum / iPayments * 100) / 100 : 0;
                Response.FirstPaymentSum = Request.TransactionSum - (iPayments - 1) * Response.OtherPaymentsSum;
            }
            Journal(Request, sCardNo, Response);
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

        private static void Journal(ZCreditCommitRequest Request, string sCardNo, ZCreditCommitResponse Response)
        {
            if (string.IsNullOrEmpty(sJournal))
                return;
            string sLast4 = sCardNo.Length > 4 ? sCardNo.Substring(sCardNo.Length - 4) : sCardNo;
            File.AppendAllText(sJournal, string.Join(";", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), Request.TerminalNumber, Request.Action, sLast4,
                Request.TransactionSum.ToString(CultureInfo.InvariantCulture), Request.Currency, Request.NumberOfPayments, Response.ReturnCode, Response.ApprovalNumber) + Environment.NewLine, Encoding.UTF8);
        }
    }
}
