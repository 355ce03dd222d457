// Stand-in for the ZCredit card-clearing terminal's transaction query (EZBrain.CreditCard.CreditCard).
// The terminal can't be had: a request without terminal number or password is refused (HasError);
// otherwise it answers what this installation cleared: the credit-card payment lines (InvoiceTender,
// iTenderId 3) of the invoices created in [FromDate, ToDate], each with its validation number (field 9
// of the ';'-split sDetails, as CData reads it) as the reference number. The start hands it the
// database (mdb); without one it answers no transactions.
using System;
using System.Collections.Generic;
using System.Data;
using EZdb;
using EzModel.Data.Types;

namespace EZBrain.CreditCard
{
    public class CreditCard
    {
        /// <summary>The installation's database, set by the start (CData builds the terminal with new CreditCard()).</summary>
        public static CMdb mdb { get; set; }

        public ZCreditTransactionsResponse RequestTransactions(ZCreditTransactionsRequest a_Request, TimeSpan a_Timeout)
        {
            ZCreditTransactionsResponse Response = new ZCreditTransactionsResponse
            {
                HasError = string.IsNullOrEmpty(a_Request.TerminalNumber) || string.IsNullOrEmpty(a_Request.Password),
                Transactions = new List<ZCreditTransaction>()
            };
            if (Response.HasError || mdb == null)
                return Response;
            DataSet dsLines = mdb.ds("SELECT IT.sDetails FROM InvoiceTender AS IT INNER JOIN InvoiceHeader AS IH" +
                " ON IH.iItemId = IT.iItemId AND IH.iInvoiceInternalKey = IT.iInvoiceInternalKey" +
                " WHERE IT.iTenderId = 3 AND datetime(IH.dtCreated) BETWEEN datetime(@p0) AND datetime(@p1)", a_Request.FromDate, a_Request.ToDate);
            foreach (DataRow dr in dsLines.Tables[0].Rows)
            {
                string[] asParts = dr["sDetails"].ToString().Split(';');
                if (asParts.Length > 9 && asParts[9].Length > 0)
                    Response.Transactions.Add(new ZCreditTransaction { HasError = false, ReferenceNumber = asParts[9], StatusCode = 1 });
            }
            return Response;
        }
    }
}
