/*
 * Answers invoice screen queries with a CFrmInvoiceResponse, using a data interface and a language
 * that are fixed when the object is built. The Get overloads and the Get_DownPaymentOnly and
 * Get_Inv100Vat variants all take the same leading arguments: a secondary loading type, an invoice
 * type, a bill type, a short and an int. Two Get overloads add either a List<int> or a single int.
 * GetLikeAngular takes everything in one CFrmInvoiceRequest.
 */
using System.Collections.Generic;
using EZCommon;

namespace EZBrain.Invoice
{
    /// <summary>
    /// Works out what the invoice screen loads for an order (lines, client, balance) as a CFrmInvoiceResponse.
    /// </summary>
    public class CFrmInvoice
    {
        private BCDBInterface _Data;
        private eLang_t _eLang;

        /// <summary>
        /// There is no null check, so both arguments are kept exactly as given.
        /// </summary>
        public CFrmInvoice(BCDBInterface a_Data, eLang_t a_eLang)
        {
            _Data = a_Data;
            _eLang = a_eLang;
        }
        public CFrmInvoiceResponse Get(eFrmInvoice_SecondaryLoadingType_t p0, eInvoiceType_t p1, eBill_Type_t p2, short p3, int p4)
        {
            throw new System.NotImplementedException();
        }
        public CFrmInvoiceResponse Get(eFrmInvoice_SecondaryLoadingType_t p0, eInvoiceType_t p1, eBill_Type_t p2, short p3, int p4, List<int> p5)
        {
            throw new System.NotImplementedException();
        }
        public CFrmInvoiceResponse Get(eFrmInvoice_SecondaryLoadingType_t p0, eInvoiceType_t p1, eBill_Type_t p2, short p3, int p4, int p5)
        {
            throw new System.NotImplementedException();
        }
        public CFrmInvoiceResponse Get_DownPaymentOnly(eFrmInvoice_SecondaryLoadingType_t p0, eInvoiceType_t p1, eBill_Type_t p2, short p3, int p4)
        {
            throw new System.NotImplementedException();
        }
        public CFrmInvoiceResponse Get_Inv100Vat(eFrmInvoice_SecondaryLoadingType_t p0, eInvoiceType_t p1, eBill_Type_t p2, short p3, int p4)
        {
            throw new System.NotImplementedException();
        }
        public CFrmInvoiceResponse GetLikeAngular(CFrmInvoiceRequest p0)
        {
            throw new System.NotImplementedException();
        }
    }
}
