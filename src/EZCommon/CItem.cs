using System;
using System.Data;

namespace EZCommon
{
    /// <summary>
    /// A business item (Items row): its invoice item and its parent.
    /// </summary>
    public class CItem
    {
        public short iItemId { get; private set; }
        public short iInvoiceItemId { get; private set; }
        public short iParentItemId { get; private set; }
        public string sName { get; private set; }

        public CItem(DataRow dr)
        {
            iItemId = Convert.ToInt16(dr["iItemId"]);
            iInvoiceItemId = Convert.ToInt16(dr["iInvoiceItemId"]);
            iParentItemId = Convert.ToInt16(dr["iParentItemId"]);
            sName = dr["sName"].ToString();
            bHeadOffice = Convert.ToBoolean(dr["bHeadOffice"]);
        }
        public bool bForeignItem { get; set; }
        /// <summary>The item is a head office that sees all items' data (Items.bHeadOffice).</summary>
        public bool bHeadOffice { get; set; }
        public bool bSlave { get; set; }
        public bool bVatFreeArea { get; set; }
        public int iCallCntrItemId { get; set; }
        public int iLicenseType { get; set; }
    }
}
