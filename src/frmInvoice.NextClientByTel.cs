namespace GarveZo
{
    public partial class frmInvoice
    {
        /// <summary>
        /// The page's button beside the phones: the next client with the phone typed (tbsTel, else
        /// tbsTel2), from the first again after the last.
        /// </summary>
        public void LoadNextClientByTel()
        {
            string sTel = webBrowser1.Document.GetElementById("tbsTel").GetAttribute("value").Trim();
            if (sTel.Length == 0)
                sTel = webBrowser1.Document.GetElementById("tbsTel2").GetAttribute("value").Trim();
            if (sTel.Length == 0)
                return;
            int iClientId = _mdb.ClientIdByTel(_GGlobals.Item.iInvoiceItemId, sTel, _GGlobals.iClientId);
            if (iClientId > 0)
            {
                LoadClientByClientId(_GGlobals.Item.iInvoiceItemId, iClientId);
                _GGlobals.iClientId = iClientId;
                bt_Click("chkbNoVat");
            }
        }
    }
}
