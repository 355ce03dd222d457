using System;
using System.Data;
using System.IO;
using EZCommon;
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
        public int iCurrUserId { get; private set; }
        public eLang_t eLang { get; private set; }
        public int iLang { get { return (int)eLang; } }
        public AppMode eAppMode { get; private set; }
        public BCDictionary Dictionary { get; private set; }
        public string sHtmlDir { get; private set; }
        public string sDataDir { get; private set; }
        public string sCssDir { get; private set; }
        public string sImagesDir { get; private set; }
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
            Dictionary = new BCDictionary(a_mdb, a_eLang);
            DataRow drItem = a_mdb.ds("SELECT * FROM Items WHERE iItemId = " + a_iItemId).Tables[0].Rows[0];
            iInvoiceItemId = Convert.ToInt16(drItem["iInvoiceItemId"]);
            bHeadOffice = Convert.ToBoolean(drItem["bHeadOffice"]);
            bHeadOfficeStation = a_mdb.GetParam("bHeadOfficeStation") == "1";
        }
    }
}
