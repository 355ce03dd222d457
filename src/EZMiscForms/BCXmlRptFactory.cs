/*
 * Holds a report's settings: header kind, two item ids and the database.
 */
using EZdb;

namespace EZMiscForms
{
    public class BCXmlRptFactory
    {
        public eRptHeader_t eRptHeader { get; set; }
        public int iInvoiceItemId { get; set; }
        public int iItemId { get; set; }
        public CMdb mdb { get; set; }
    }
}
