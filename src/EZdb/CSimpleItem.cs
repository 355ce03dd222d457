namespace EZdb
{
    /// <summary>
    /// A pickable entry of a list: its key (barcode) and its text.
    /// </summary>
    public class CSimpleItem
    {
        public string sBarcode { get; private set; }
        public string sDesc { get; private set; }

        public CSimpleItem(string a_sBarcode, string a_sDesc)
        {
            sBarcode = a_sBarcode;
            sDesc = a_sDesc;
        }
        public decimal cUnitPrice { get; set; }
    }
}
