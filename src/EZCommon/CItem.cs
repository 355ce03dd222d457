using System;
using System.Data;

namespace EZCommon
{
    /// <summary>
    /// A business item (Items table): the hotel or shop, and the item its invoices are issued under.
    /// </summary>
    public class CItem
    {
        public short iItemId { get; private set; }
        public short iInvoiceItemId { get; private set; }

        public CItem(DataRow drItem)
        {
            iItemId = Convert.ToInt16(drItem["iItemId"]);
            iInvoiceItemId = Convert.ToInt16(drItem["iInvoiceItemId"]);
        }
    }
}
