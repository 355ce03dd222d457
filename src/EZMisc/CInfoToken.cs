using System;
using System.Data;
using System.IO;
using EZCommon;
using EZCommon.Cache;
using EZdb;

namespace EZMisc
{
    /// <summary>
    /// What a screen knows of the session: the business item, the clerk, the language, the mode
    /// and the folders. Built once by the start from the configuration and the Items table.
    /// </summary>
    public class CInfoToken
    {
        public short iItemId { get; private set; }
        public short iInvoiceItemId { get; private set; }
        /// <summary>The head office of the item (the item itself when it is the head office).</summary>
        public short iParentItemId { get; private set; }
        public int iCurrUserId { get; private set; }
        public eLang_t eLang { get; private set; }
        public int iLang { get { return (int)eLang; } }
        public AppMode eAppMode { get; private set; }
        public BCDictionary Dictionary { get; private set; }
        public string sHtmlDir { get; private set; }
        public string sDataDir { get; private set; }
        public string sCssDir { get; private set; }
        public string sImagesDir { get; private set; }
        public CItem Item { get; private set; }
        /// <summary>The item's parent, whose users and clients the item shares.</summary>
        public int iRealParentItemId { get { return Item.iParentItemId; } }
        public eDir_t eLangDir { get { return eLang == eLang_t.English ? eDir_t.LTR : eDir_t.RTL; } }
        public CGeneralEvent GeneralEvent { get; private set; }
        /// <summary>The business data the session keeps in memory.</summary>
        public BCCache Cache { get; private set; }
        /// <summary>The country's currency (global parameter iCountryCurrency).</summary>
        public short iCountryCurrency { get; set; }
        public CLstCurrencyInfo lstCurrencyInfo { get; private set; }
        /// <summary>The item's branch number (item parameter iItemBranchId, 0 when it has none).</summary>
        public int iItemBranchId { get; private set; }
        /// <summary>The receipt printer's settings.</summary>
        public CPrintSettings PrintSettings { get; private set; }
        public string sCurrencySymbol { get { return GetCurrencySymbol(iCountryCurrency); } }
        public eHeadOffice_t eHeadOfficeType { get; private set; }
        /// <summary>The business item is a head office that sees all items' data (Items.bHeadOffice).</summary>
        public bool bHeadOffice { get; private set; }
        /// <summary>This station stands at the head office (global param bHeadOfficeStation = 1).</summary>
        public bool bHeadOfficeStation { get; private set; }
        /// <summary>The database the token was built from (the web-service stand-in writes there).</summary>
        internal CMdb mdb { get; private set; }

        public CInfoToken(CMdb a_mdb, short a_iItemId, int a_iCurrUserId, eLang_t a_eLang, AppMode a_eAppMode, string a_sHtmlDir, string a_sDataDir)
        {
            mdb = a_mdb;
            iItemId = a_iItemId;
            iCurrUserId = a_iCurrUserId;
            eLang = a_eLang;
            eAppMode = a_eAppMode;
            sHtmlDir = a_sHtmlDir;
            sDataDir = a_sDataDir;
            sCssDir = Path.Combine(a_sHtmlDir, "Css") + Path.DirectorySeparatorChar;
            sImagesDir = Path.Combine(a_sHtmlDir, "Images") + Path.DirectorySeparatorChar;
            Dictionary = new CDictionary(a_mdb, a_eLang);
            DataRow drItem = ItemRow(a_mdb, a_iItemId);
            iInvoiceItemId = Convert.ToInt16(drItem["iInvoiceItemId"]);
            Item = new CItem(drItem);
            iParentItemId = Convert.ToInt16(drItem["iParentItemId"]);
            bHeadOffice = Convert.ToBoolean(drItem["bHeadOffice"]);
            bHeadOfficeStation = a_mdb.GetParam("bHeadOfficeStation") == "1";
            eHeadOfficeType = (eHeadOffice_t)Convert.ToInt16(drItem["iHeadOfficeType"]);
            GeneralEvent = new CGeneralEvent();
            DisplayConnectToServer_Event = new CGeneralEvent();
            Cache = new BCCache();
            iCountryCurrency = Convert.ToInt16(a_mdb.GetParam("iCountryCurrency"));
            lstCurrencyInfo = new CLstCurrencyInfo(a_mdb, a_iItemId);
            dsCurrency = a_mdb.ds("SELECT iCurrencyId, sShortDesc FROM Currencies WHERE iItemId = @p0 AND iCurrencyId > 3 ORDER BY iCurrencyId", (int)a_iItemId);
            // Today's rates by currency id; 1 in slot 1 means none was loaded.
            aExchangeRates = new decimal[] { 1, 1, 1, 1 };
            foreach (DataRow dr in a_mdb.ds("SELECT iCurrencyId, cExchangeRate FROM Currencies WHERE iItemId = @p0 AND iCurrencyId < 4 AND cExchangeRate > 0", (int)a_iItemId).Tables[0].Rows)
                aExchangeRates[Convert.ToInt32(dr["iCurrencyId"])] = Convert.ToDecimal(dr["cExchangeRate"]);
            int.TryParse(a_mdb.GetParam(a_iItemId, "iItemBranchId"), out int iBranch);
            iItemBranchId = iBranch;
            PrintSettings = new CPrintSettings(a_mdb, a_iItemId);
        }

        /// <summary>
        /// A business item (Items row).
        /// </summary>
        public CItem GetItem(int a_iItemId)
        {
            return new CItem(ItemRow(mdb, a_iItemId));
        }

        private static DataRow ItemRow(CMdb a_mdb, int a_iItemId)
        {
            return a_mdb.ds("SELECT * FROM Items WHERE iItemId = @p0", a_iItemId).Tables[0].Rows[0];
        }

        public string GetCurrencySymbol(short iCurrency)
        {
            return lstCurrencyInfo.GetCurrencyInfo(iCurrency).sCurrencySymbol;
        }

        public string GetCurrencyShortDesc(short iCurrency)
        {
            return lstCurrencyInfo.GetCurrencyInfo(iCurrency).sShortDesc;
        }
        /// <summary>
        /// A message of the program in the session's language.
        /// </summary>
        public string Msg(int iMsgId)
        {
            return mdb.Msg(iMsgId, eLang);
        }

        public CGeneralEvent DisplayConnectToServer_Event { get; private set; }

        /// <summary>The last time the clerk worked the screen (MarkSystemClicked).</summary>
        public DateTime dtLastClicked { get; private set; }

        /// <summary>
        /// The clerk is working: keeps the time, so an idle station can be told apart.
        /// </summary>
        public void MarkSystemClicked()
        {
            dtLastClicked = DateTime.Now;
        }
        public CInfoToken Msgs { get { return this; } }
        public decimal[] aExchangeRates { get; private set; }
        public bool bSafeMode { get; set; }
        /// <summary>The item's currencies beyond the four fixed ones (iCurrencyId, sShortDesc).</summary>
        public DataSet dsCurrency { get; private set; }
        public int eUserPermission { get; set; }
        public int iLicenseType { get; set; }
        /// <summary>The country's currency's short name (ILS, TL, ...).</summary>
        public string sCurrencyShortDesc { get { return GetCurrencyShortDesc(iCountryCurrency); } }
    }
}
