/*
 * Sends one card action to the clearing terminal and writes the result back into the same object.
 * The caller sets the terminal credentials, the action and the number or track, runs
 * MakePaymentThread, and then reads sStatus and the card fields. Failures show up in sStatus
 * rather than as exceptions.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Collections;
using System.Linq;
using System.Xml;
using System.Threading;
using EZCommon;
using EZdb;
using EZMisc;
using EZBrain;
using EZBrain.Invoice;
using EZBrain.CreditCard;
using EZMiscForms;
using EzModel.Data.Entity;
using EZBrain.Coupon;

namespace EZCommon
{
    public class CCreditCard
    {
        public CCreditCard()
        {
        }
        public eCC_ActionType_t eActionType { get; set; }
        public bool NeedToken { get; set; }
        public string sCardNumber { get; set; }
        public string sCCNumber_ByMagneticReader { get; set; }
        public string sExpirationMonth { get; set; }
        public string sExpirationYear { get; set; }
        public string sFormatCardNumber { get; set; }
        public string sStatus { get; set; }
        public string sTermNo { get; set; }
        public string sTermPwd { get; set; }
        /// <summary>
        /// Sends the action (a swipe's GetToken) with the track or number and expiry to the
        /// card-clearing service; sStatus is its return code ("000" ok), then sCardNumber, its
        /// masked sFormatCardNumber and the expiry are the card's. Run on its own thread.
        /// </summary>
        public void MakePaymentThread()
        {
            try
            {
                // Null inputs are sent as empty strings. The expiry is the month followed by the
                // year, so "07" and "26" give "0726".
                EzModel.Data.Types.ZCreditCommitResponse Response = ZCreditTerminal.Commit(new EzModel.Data.Types.ZCreditCommitRequest
                {
                    TerminalNumber = sTermNo ?? "",
                    Password = sTermPwd ?? "",
                    Action = eActionType.ToString(),
                    CardNumber = sCardNumber ?? "",
                    Track2 = sCCNumber_ByMagneticReader ?? "",
                    ExpDate_MMYY = (sExpirationMonth ?? "") + (sExpirationYear ?? "")
                });
                sStatus = Response.ReturnCode;
                // On an error the card number and expiry keep their input values; only sStatus
                // changes.
                if (Response.HasError)
                    return;
                sCardNumber = Response.CardNumber;
                // Masks all but the last four digits, so a 16-digit number becomes twelve X's and
                // its last four digits. A number of four digits or fewer is kept as it is.
                sFormatCardNumber = sCardNumber.Length > 4 ? new string('X', sCardNumber.Length - 4) + sCardNumber.Substring(sCardNumber.Length - 4) : sCardNumber;
                // Expects an MMYY expiry: "0726" gives month "07" and year "26".
                sExpirationMonth = Response.ExpDate_MMYY.Substring(0, 2);
                sExpirationYear = Response.ExpDate_MMYY.Substring(2);
            }
            catch (Exception ex)
            {
                CLogger.LogErr("CCreditCard.MakePaymentThread", ex);
                // Any exception is logged and reported as status "-1", including one from an
                // expiry shorter than two characters or a null card number.
                sStatus = "-1";
            }
        }
    }
}
