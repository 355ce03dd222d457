// Stand-in for the ZCredit card-clearing terminal's transaction query (EZBrain.CreditCard.CreditCard).
// The terminal can't be had: a request without terminal number or password is refused (HasError);
// otherwise it answers what that terminal cleared in [FromDate, ToDate], read from the journal of the
// clearing service's stand-in (ZCreditTerminal): each approved charge (status 1) and cancel (status 2)
// with its approval number as the reference number.
using System;
using System.Collections.Generic;
using System.Globalization;
using EzModel.Data.Types;

namespace EZBrain.CreditCard
{
    public class CreditCard
    {
        public ZCreditTransactionsResponse RequestTransactions(ZCreditTransactionsRequest a_Request, TimeSpan a_Timeout)
        {
            ZCreditTransactionsResponse Response = new ZCreditTransactionsResponse
            {
                HasError = string.IsNullOrEmpty(a_Request.TerminalNumber) || string.IsNullOrEmpty(a_Request.Password),
                Transactions = new List<ZCreditTransaction>()
            };
            if (Response.HasError)
                return Response;
            string sFrom = DateTime.Parse(a_Request.FromDate, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            string sTo = DateTime.Parse(a_Request.ToDate, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            foreach (string[] asFields in ZCreditTerminal.Cleared(a_Request.TerminalNumber))
                if (string.CompareOrdinal(asFields[0], sFrom) >= 0 && string.CompareOrdinal(asFields[0], sTo) <= 0)
                    Response.Transactions.Add(new ZCreditTransaction { HasError = false, ReferenceNumber = asFields[8], StatusCode = (byte)(asFields[2] == "CancelLastTransaction" ? 2 : 1) });
            return Response;
        }
    }
}
