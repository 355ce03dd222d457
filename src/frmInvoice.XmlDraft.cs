/*
 * Builds the XML for a draft invoice preview from the invoice passed in, the form's client and
 * token data, item parameters read through _mdb, and two currency queries. The header part runs
 * inside one try block, so a failure there is logged and leaves the header cut short, while the
 * lines part still runs. The lines part merges included lines that share a reduction key into one
 * InvoiceLine element. It does this by changing the first line of each key in place and then
 * subtracting the added amounts back, so those CInvoiceLine objects are changed while the method
 * runs. The finished document is returned as a string, including the XML declaration.
 */
using System;
using EZResMgr;
using System.Windows.Forms;
using EZBrain;
using System.Data;
using EZBrain.Invoice;
using System.Collections.Generic;
using EZMisc;
using EZCommon;
using System.Xml;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace GarveZo
{
    public partial class frmInvoice : Form, InvoiceUser
    {
        #region XML
        /// <summary>
        /// Builds the XML for a draft invoice preview and returns it as a string. Element order and
        /// names are what the preview reads, so renaming or moving one changes what it shows. Some
        /// values go under "root" and some under the nested "Invoice" element; keep each where it
        /// is.
        /// </summary>
        private string sXmlDraft(BCInvoice Invoice)
        {
            DataSet dsT;
            string sTT;
            eInvoiceType_t eit;
            string sVal;
            short iCurrency;
            decimal dExchRate, dTotal;
            string sCommnad;
            // The client's language number is cast to the enum here and written back out as a
            // number in the iLang element further down.
            eLang_t eL = (eLang_t)_Client.iLang;


            // The document has a "root" element that holds business, logo, VAT percent and line
            // elements, and a nested "Invoice" element for client, amount and currency data.
            XmlDocument xmlDoc = new XmlDocument();
            System.Xml.XmlDeclaration xmldecl;
            xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement root, InvoiceLine, InvoiceLines, el, exr;
            XmlText t;
            XmlElement xmlRoot = xmlDoc.CreateElement("root");
            // While the document is still empty, DocumentElement is null, so InsertBefore adds the
            // declaration as the only child. The root element is appended after it, which keeps
            // the declaration first in the output.
            xmlDoc.InsertBefore(xmldecl, xmlDoc.DocumentElement);
            xmlDoc.AppendChild(xmlRoot);
            // Every exception from here to the LINES part, including a null client field whose
            // Length is read, lands in the single catch below.
            try
            {
                DateTime dtInvDate;
                dtInvDate = System.DateTime.Now;
                root = xmlDoc.CreateElement("Invoice");
                xmlRoot.AppendChild(root);

                // ------------------ HEADER ------------------ 
                el = xmlDoc.CreateElement("sdtInvoice");
                // The creation time is written with the current culture's short date and short
                // time formats, so its text layout depends on the machine's culture.
                t = xmlDoc.CreateTextNode(System.DateTime.Now.ToShortDateString() + " " + System.DateTime.Now.ToShortTimeString());
                el.AppendChild(t);
                xmlRoot.AppendChild(el);

                el = xmlDoc.CreateElement("iClerkId");
                t = xmlDoc.CreateTextNode(_Token.iCurrUserId.ToString());
                el.AppendChild(t);
                xmlRoot.AppendChild(el);

                el = xmlDoc.CreateElement("iInvoiceId");
                // A draft has no invoice number yet, so the id is always written as "0".
                t = xmlDoc.CreateTextNode("0");
                el.AppendChild(t);
                root.AppendChild(el);

                el = xmlDoc.CreateElement("iInvoiceType");
                // The invoice type is written as its numeric enum value, not its name.
                t = xmlDoc.CreateTextNode(((int)Invoice.InvoiceType).ToString());
                el.AppendChild(t);
                root.AppendChild(el);


                el = xmlDoc.CreateElement("bDraft");
                // bDraft is always "1" in this method.
                t = xmlDoc.CreateTextNode("1");
                el.AppendChild(t);
                root.AppendChild(el);

                el = xmlDoc.CreateElement("iItemId");
                t = xmlDoc.CreateTextNode(Invoice.iItemId.ToString());
                el.AppendChild(t);
                root.AppendChild(el);

                el = xmlDoc.CreateElement("iClientId");
                t = xmlDoc.CreateTextNode(Invoice.iClientId.ToString());
                el.AppendChild(t);
                root.AppendChild(el);

                el = xmlDoc.CreateElement("sClientName");
                t = xmlDoc.CreateTextNode(_Client.sFullName);
                el.AppendChild(t);
                root.AppendChild(el);

                el = xmlDoc.CreateElement("sClientTel1");
                t = xmlDoc.CreateTextNode(_Client.sTel1);
                el.AppendChild(t);
                root.AppendChild(el);

                el = xmlDoc.CreateElement("sClientTel2");
                t = xmlDoc.CreateTextNode(_Client.sTel2);
                el.AppendChild(t);
                root.AppendChild(el);

                el = xmlDoc.CreateElement("sClientFax");
                t = xmlDoc.CreateTextNode(_Client.sFax);
                el.AppendChild(t);
                root.AppendChild(el);

                el = xmlDoc.CreateElement("sClientEmailAdd");
                t = xmlDoc.CreateTextNode(_Client.sEmailAdd);
                el.AppendChild(t);
                root.AppendChild(el);

              
                el = xmlDoc.CreateElement("sClientAddress");
                t = xmlDoc.CreateTextNode(_Client.sAddress);
                el.AppendChild(t);
                root.AppendChild(el);
                el = xmlDoc.CreateElement("iClientAddress_Len");
                // The address length lets the preview test for an empty address. A null sAddress
                // throws on Length, and the outer catch then ends the header part at this point.
                t = xmlDoc.CreateTextNode(_Client.sAddress.Length.ToString());
                el.AppendChild(t);
                root.AppendChild(el);

                el = xmlDoc.CreateElement("sClientID");
                t = xmlDoc.CreateTextNode(_Client.sID);
                el.AppendChild(t);
                root.AppendChild(el);
                el = xmlDoc.CreateElement("iClientsIdExists");
                // iClientsIdExists is the length of the client's ID string, not a flag, so any
                // value above zero means an ID is present. A null sID ends the header part through
                // the outer catch.
                t = xmlDoc.CreateTextNode(_Client.sID.Length.ToString());
                el.AppendChild(t);
                root.AppendChild(el);

                el = xmlDoc.CreateElement("cAmount");
                // Each money value is written twice: a "c" element with a dot as the decimal mark
                // so it can be parsed whatever the culture, and an "fc" element formatted with
                // "N2" for display in the current culture.
                t = xmlDoc.CreateTextNode(Invoice.cAmount.ToString().Replace(",","."));
                // decimal.ToString() with no format writes no group separators, so the Replace
                // only changes a comma decimal mark. Example: 1234,5 in a comma culture becomes
                // 1234.5.
                el.AppendChild(t);
                root.AppendChild(el);

                el = xmlDoc.CreateElement("fcAmount");
                t = xmlDoc.CreateTextNode(Invoice.cAmount.ToString("N2"));
                el.AppendChild(t);
                root.AppendChild(el);


                el = xmlDoc.CreateElement("cPriceBeforeVat");
                // Invoice.cVat is treated here as a VAT amount, not a percent. Example: cAmount
                // 117 and cVat 17 give a price before VAT of 100.
                t = xmlDoc.CreateTextNode((Invoice.cAmount - Invoice.cVat).ToString().Replace(",", "."));
                el.AppendChild(t);
                root.AppendChild(el);
                el = xmlDoc.CreateElement("fcPriceBeforeVat");
                t = xmlDoc.CreateTextNode((Invoice.cAmount - Invoice.cVat).ToString("N2"));
                el.AppendChild(t);
                root.AppendChild(el);


                el = xmlDoc.CreateElement("cVatPrice");
                t = xmlDoc.CreateTextNode(Invoice.cVat.ToString().Replace(",", "."));
                el.AppendChild(t);
                root.AppendChild(el);

                el = xmlDoc.CreateElement("fcVatPrice");
                t = xmlDoc.CreateTextNode(Invoice.cVat.ToString("N2"));
                el.AppendChild(t);
                root.AppendChild(el);


                // cTotal carries the same value as cAmount.
                el = xmlDoc.CreateElement("cTotal");
                t = xmlDoc.CreateTextNode(Invoice.cAmount.ToString().Replace(",", "."));
                el.AppendChild(t);
                root.AppendChild(el);

                el = xmlDoc.CreateElement("fcTotal");
                t = xmlDoc.CreateTextNode(Invoice.cAmount.ToString("N2"));
                el.AppendChild(t);
                root.AppendChild(el);


                el = xmlDoc.CreateElement("cAdvance");
                // The advance is written whatever its value, including zero.
                t = xmlDoc.CreateTextNode(Invoice.cAdvance.ToString().Replace(",", "."));
                el.AppendChild(t);
                root.AppendChild(el);

                el = xmlDoc.CreateElement("fcAdvance");
                t = xmlDoc.CreateTextNode(Invoice.cAdvance.ToString("N2"));
                el.AppendChild(t);
                root.AppendChild(el);



                if (Invoice.cDiscount > 0)
                {
                    // The discount is a percent of the pre-discount price, so the amount before
                    // discount is cAmount / (1 - d/100). Example: cAmount 90, cDiscount 10 gives
                    // 90 / 0.9 - 90 = 10, and a pre-discount price of 100. A cDiscount of 100
                    // divides by zero, which is caught by the outer catch and stops the header
                    // part there.
                    decimal cTD = Invoice.cAmount / (1 - Invoice.cDiscount / 100) - Invoice.cAmount;
                    // None of the discount elements are written when cDiscount is zero or
                    // negative, so the preview must handle their absence.
                    el = xmlDoc.CreateElement("cDiscount");
                    t = xmlDoc.CreateTextNode(Invoice.cDiscount.ToString().Replace(",", "."));
                    el.AppendChild(t);
                    root.AppendChild(el);

                    el = xmlDoc.CreateElement("fcDiscount");
                    t = xmlDoc.CreateTextNode(Invoice.cDiscount.ToString("N2"));
                    el.AppendChild(t);
                    root.AppendChild(el);



                    el = xmlDoc.CreateElement("cPriceBeforeDiscount");
                    // The pre-discount price is cAmount plus the derived discount amount, 90 + 10
                    // = 100 in the example above.
                    t = xmlDoc.CreateTextNode((Invoice.cAmount + cTD).ToString().Replace(",", "."));
                    el.AppendChild(t);
                    root.AppendChild(el);

                    el = xmlDoc.CreateElement("fcPriceBeforeDiscount");
                    t = xmlDoc.CreateTextNode((Invoice.cAmount + cTD).ToString("N2"));
                    el.AppendChild(t);
                    root.AppendChild(el);


                    el = xmlDoc.CreateElement("cTotalDiscount");
                    t = xmlDoc.CreateTextNode(cTD.ToString().Replace(",", "."));
                    el.AppendChild(t);
                    root.AppendChild(el);

                    el = xmlDoc.CreateElement("fcTotalDiscount");
                    t = xmlDoc.CreateTextNode(cTD.ToString("N2"));
                    el.AppendChild(t);
                    root.AppendChild(el);
                }

                el = xmlDoc.CreateElement("sRemark");
                t = xmlDoc.CreateTextNode(Invoice.sRemark);
                el.AppendChild(t);
                root.AppendChild(el);
                el = xmlDoc.CreateElement("iRemarkLen");
                // The remark length lets the preview test for an empty remark. A null sRemark
                // throws here and ends the header part through the outer catch.
                t = xmlDoc.CreateTextNode(Invoice.sRemark.Length.ToString());
                el.AppendChild(t);
                root.AppendChild(el);

                sVal = _mdb.GetParam(Invoice.iItemId, "InvoiceFontSize");
                if (string.IsNullOrEmpty(sVal))
                {
                    // A missing or empty InvoiceFontSize parameter falls back to "100".
                    sVal = "100";
                }

                el = xmlDoc.CreateElement("InvoiceFontSize");
                t = xmlDoc.CreateTextNode(sVal);
                el.AppendChild(t);
                // The font size goes under "root", not under "Invoice".
                xmlRoot.AppendChild(el);

                decimal cTmpVatPercent = 0;
                // The invoice VAT percent shown is taken from the first included line that has a
                // VAT above zero. It stays 0 when no such line exists.
                for (int i1 = 0; cTmpVatPercent == 0 && i1 < Invoice.lstInvoiceLines.Count; i1++)
                {
                    CInvoiceLine il = Invoice.lstInvoiceLines[i1];
                    if (il.bInclude && il.cVat > 0)
                    {
                        cTmpVatPercent = il.cVat;
                    }
                }

                el = xmlDoc.CreateElement("cVat");
                // This cVat under "root" is a percent taken from a line, unlike cVatPrice under
                // "Invoice", which is an amount. Example: lines with VAT 0, then 17, then 18 give
                // 17.
                t = xmlDoc.CreateTextNode(cTmpVatPercent.ToString().Replace(",", "."));
                el.AppendChild(t);
                xmlRoot.AppendChild(el);

                el = xmlDoc.CreateElement("fcVat");
                t = xmlDoc.CreateTextNode(cTmpVatPercent.ToString("N2"));
                el.AppendChild(t);
                xmlRoot.AppendChild(el);

                bool bHasDiscounts = false;
                // Stops at the first line with a line discount. Lines that are not included are
                // checked too.
                for (int i1 = 0; !bHasDiscounts && i1 < Invoice.lstInvoiceLines.Count; i1++)
                {
                    if (Invoice.lstInvoiceLines[i1].cDiscountPercent > 0)
                        bHasDiscounts = true;
                }

                el = xmlDoc.CreateElement("bHasDiscounts");
                t = xmlDoc.CreateTextNode(
                    bHasDiscounts
                    ? "1" : "0");
                el.AppendChild(t);
                // bHasDiscounts goes under "Invoice", while the VAT percent above goes under
                // "root".
                root.AppendChild(el);


                try
                {
                    // If reading InvoiceType throws, the type falls back to Invoice, which later
                    // selects the InvoiceLines query rather than the tender one.
                    eit = Invoice.InvoiceType;
                }
                catch
                {
                    eit = eInvoiceType_t.Invoice;
                }
                // _Item can be null here; the logo code below handles that case separately.
                CItem _Item = _Token.GetItem(Invoice.iItemId);
                // The business name, address and HP number parameters take iHPIndex as a suffix
                // when it is above zero, so several sets of business details can exist for one
                // item.
                sTT = _mdb.GetParam(Invoice.iItemId, "InvoiceBusinessName" + (Invoice.iHPIndex > 0 ? Invoice.iHPIndex.ToString() : ""));
                el = xmlDoc.CreateElement("InvoiceBusinessName");
                // A null parameter becomes an empty string, and any other value is trimmed before
                // it is written.
                t = xmlDoc.CreateTextNode(sTT == null ? "" : sTT.Trim());
                el.AppendChild(t);
                xmlRoot.AppendChild(el);

                sTT = _mdb.GetParam(Invoice.iItemId, "InvoiceSelfAddress" + (Invoice.iHPIndex > 0 ? Invoice.iHPIndex.ToString() : ""));
                el = xmlDoc.CreateElement("InvoiceSelfAddress");
                t = xmlDoc.CreateTextNode(sTT == null ? "" : sTT.Trim());
                el.AppendChild(t);
                xmlRoot.AppendChild(el);


                try
                {
                    // Only the phone and fax columns of this row are read below. If the query
                    // fails, dsT is null and each read falls back to an empty string through its
                    // own catch.
                    dsT = _mdb.ds("select sHPNumber, sTel1, sTel2, sFax from Items WHERE iItemId = " + Invoice.iItemId);
                }
                catch
                {
                    dsT = null;
                }

                // The HP number comes from the item parameters with the same iHPIndex suffix rule,
                // not from the Items row read above.
                sTT = _mdb.GetParam(Invoice.iItemId, "sHPNumber" + (Invoice.iHPIndex > 0 ? Invoice.iHPIndex.ToString() : ""));
                el = xmlDoc.CreateElement("HPNumber");
                t = xmlDoc.CreateTextNode(sTT == null ? "" : sTT.Trim());
                el.AppendChild(t);
                xmlRoot.AppendChild(el);

                sTT = _mdb.GetParam(Invoice.iItemId, "WebSite");
                el = xmlDoc.CreateElement("sWebSite");
                t = xmlDoc.CreateTextNode(sTT == null ? "" : sTT.Trim());
                el.AppendChild(t);
                xmlRoot.AppendChild(el);

                el = xmlDoc.CreateElement("sEmailAdd");
                // The business e-mail address is written whether or not bInvShow_EMailAdd allows
                // it to be shown; the preview decides from the flag.
                t = xmlDoc.CreateTextNode(_mdb.sEmailAdd(Invoice.iItemId));
                el.AppendChild(t);
                xmlRoot.AppendChild(el);

                try
                {
                    sTT = _mdb.GetParam(Invoice.iItemId, "bInvShow_EMailAdd");
                    if (string.IsNullOrEmpty(sTT))
                    {
                        // A missing flag counts as "False", so the element is written as "0".
                        sTT = bool.FalseString;
                    }
                    el = xmlDoc.CreateElement("bInvShow_EMailAdd");
                    // bool.Parse throws on any value other than "True" or "False", and the catch
                    // then leaves the element out entirely.
                    t = xmlDoc.CreateTextNode(bool.Parse(sTT) ? "1" : "0");
                    el.AppendChild(t);
                    xmlRoot.AppendChild(el);
                }
                catch
                {
                }

                try
                {
                    // When dsT is null or has no row, this read throws and the catch writes an
                    // empty phone number instead.
                    sTT = dsT.Tables[0].Rows[0]["sTel1"].ToString();
                }
                catch
                {
                    sTT = "";
                }
                el = xmlDoc.CreateElement("sTel1");
                t = xmlDoc.CreateTextNode(sTT);
                el.AppendChild(t);
                xmlRoot.AppendChild(el);


                try
                {
                    sTT = dsT.Tables[0].Rows[0]["sTel2"].ToString();
                }
                catch
                {
                    sTT = "";
                }
                // sTel2_Len is written before sTel2 and holds its length, so 0 means no second
                // phone number.
                el = xmlDoc.CreateElement("sTel2_Len");
                t = xmlDoc.CreateTextNode(sTT.Length.ToString());
                el.AppendChild(t);
                xmlRoot.AppendChild(el);

                el = xmlDoc.CreateElement("sTel2");
                t = xmlDoc.CreateTextNode(sTT);
                el.AppendChild(t);
                xmlRoot.AppendChild(el);

                try
                {
                    sTT = dsT.Tables[0].Rows[0]["sFax"].ToString();
                }
                catch
                {
                    sTT = "";
                }
                el = xmlDoc.CreateElement("sFax");
                t = xmlDoc.CreateTextNode(sTT);
                el.AppendChild(t);
                xmlRoot.AppendChild(el);


                el = xmlDoc.CreateElement("sdtNow");
                t = xmlDoc.CreateTextNode(dt.Now().ToShortDateString() + " " + dt.Now().ToShortTimeString());
                el.AppendChild(t);
                xmlRoot.AppendChild(el);

                sTT = _mdb.GetParam(Invoice.iItemId, "sSPNumberRemark");
                el = xmlDoc.CreateElement("bSPNumberRemark");
                // bSPNumberRemark holds the length of the trimmed remark, so any value above zero
                // means there is a remark to show.
                t = xmlDoc.CreateTextNode(sTT == null ? "0" : sTT.Trim().Length.ToString());
                el.AppendChild(t);
                xmlRoot.AppendChild(el);

                el = xmlDoc.CreateElement("sSPNumberRemark");
                t = xmlDoc.CreateTextNode(sTT == null ? "" : sTT.Trim());
                el.AppendChild(t);
                xmlRoot.AppendChild(el);

                // The second remark has no length element, only its trimmed text.
                sTT = _mdb.GetParam(Invoice.iItemId, "sSPNumberRemark2");
                el = xmlDoc.CreateElement("sSPNumberRemark2");
                t = xmlDoc.CreateTextNode(sTT == null ? "" : sTT.Trim());
                el.AppendChild(t);
                xmlRoot.AppendChild(el);

                sTT = "";
                {
                    // A null bottom-line parameter is written as an empty element under "Invoice".
                    sTT = _mdb.GetParam(Invoice.iItemId, "InvDraftBottomLine");
                    if (sTT == null)
                        sTT = "";
                }

                el = xmlDoc.CreateElement("sBottomLine");
                t = xmlDoc.CreateTextNode(sTT);
                el.AppendChild(t);
                root.AppendChild(el);


                bool bItemLogo = false;
                string sLogoPath = "";
                // When _Item is null the logo path is read by iItemId. The logo option reads below
                // use _Item.iInvoiceItemId, which throws on a null _Item; the catch then leaves
                // those options false and logoWidth at 100.
                if (_Item == null)
                {
                    // Without an item record, the logo path is read with the invoice's item id.
                    // With one, it is read with the item's invoice item id.
                    sLogoPath = _mdb.GetParamLong(Invoice.iItemId, "sLogoPath");
                }
                else
                {
                    sLogoPath = _mdb.GetParamLong(_Item.iInvoiceItemId, "sLogoPath");
                }
                if (sLogoPath == null)
                {
                    // A null path is turned into an empty string, so the sLogoPath element always
                    // has text and File.Exists gets a non-null value.
                    sLogoPath = "";
                }
                try
                {
                    // The logo is flagged only when the file exists on this machine. File.Exists
                    // returns false for an empty path.
                    bItemLogo = File.Exists(sLogoPath);
                }
                catch
                {
                }
                bool bHotelHeaderCenter = false;
                bool bHotelHeaderHideItemName = false;
                bool bLogoRightTextLeft = false;
                if (bItemLogo)
                {
                    try
                    {
                        // Each option is on only when its parameter text equals "True" exactly, as
                        // produced by true.ToString(). Any other text, including "true", leaves it
                        // off.
                        bHotelHeaderCenter = _mdb.GetParam(_Item.iInvoiceItemId, "bLogoCenter") == true.ToString();
                        bHotelHeaderHideItemName = _mdb.GetParam(_Item.iInvoiceItemId, "bHotelHeader_HideItemName") == true.ToString();
                        bLogoRightTextLeft = _mdb.GetParam(_Item.iInvoiceItemId, "bLogoRightTextLeft") == true.ToString();
                    }
                    catch
                    {
                    }
                }

                // bItemLogo is "1" only when the file was found on this machine, even if a path is
                // configured.
                el = xmlDoc.CreateElement("bItemLogo");
                t = xmlDoc.CreateTextNode(bItemLogo ? "1" : "0");
                el.AppendChild(t);
                xmlRoot.AppendChild(el);

                el = xmlDoc.CreateElement("sLogoPath");
                t = xmlDoc.CreateTextNode(sLogoPath);
                el.AppendChild(t);
                xmlRoot.AppendChild(el);

                // The language number is written whether or not a logo exists.
                el = xmlDoc.CreateElement("iLang");
                t = xmlDoc.CreateTextNode(((int)eL).ToString());
                el.AppendChild(t);
                xmlRoot.AppendChild(el);
                // The logo width, centring and layout elements are written only when a logo file
                // was found, so the preview must handle their absence.
                if (bItemLogo)
                {
                    int logoWidth = 100;
                    try
                    {
                        // Convert.ToInt32 on a null parameter gives 0, which the check below turns
                        // into 100. Text that cannot be parsed throws and keeps the default of
                        // 100.
                        logoWidth = Convert.ToInt32(_mdb.GetParam(_Item.iInvoiceItemId, "iLogoWidth"));
                    }
                    catch
                    {

                    }
                    // A stored width of 0 falls back to 100, the same as a missing or unparseable
                    // value.
                    if (logoWidth == 0)
                    {
                        logoWidth = 100;
                    }

                    el = xmlDoc.CreateElement("iLogoWidth");
                    t = xmlDoc.CreateTextNode(logoWidth.ToString());
                    el.AppendChild(t);
                    xmlRoot.AppendChild(el);


                    el = xmlDoc.CreateElement("bLogoCenter");
                    t = xmlDoc.CreateTextNode(bHotelHeaderCenter ? "1" : "0");
                    el.AppendChild(t);
                    xmlRoot.AppendChild(el);


                    // When the hide-item-name option is on, it is shown by a second sLogoPath
                    // element under "root", not by an element with its own name.
                    if (bHotelHeaderHideItemName)
                    {
                        el = xmlDoc.CreateElement("sLogoPath");
                        t = xmlDoc.CreateTextNode(sLogoPath);
                        el.AppendChild(t);
                        xmlRoot.AppendChild(el);
                    }
                    if (bLogoRightTextLeft)
                    {
                        // bLogoRightTextLeft is written only when it is on, never as "0".
                        el = xmlDoc.CreateElement("bLogoRightTextLeft");
                        t = xmlDoc.CreateTextNode("1");
                        el.AppendChild(t);
                        xmlRoot.AppendChild(el);
                    }
                }

                // The country currency id is always written, so the preview can compare it with
                // the iCurrency element that may follow.
                el = xmlDoc.CreateElement("iCountryCurrency");
                t = xmlDoc.CreateTextNode(_Token.iCountryCurrency.ToString());
                el.AppendChild(t);
                root.AppendChild(el);


                try
                {
                    iCurrency = Invoice.iCurrency;
                }
                catch
                {
                    iCurrency = 0;
                }

                try
                {
                    dTotal = Invoice.cAmount;
                    dExchRate = Invoice.cExchangeRate;
                    // Example: a stored rate of 0 becomes 1, so a total of 250 is shown as 250 in
                    // the foreign currency.
                    if (dExchRate == 0)
                    {
                        dExchRate = 1;
                    }
                }
                catch
                {
                    dExchRate = 1;
                    dTotal = 0;
                }
                // The foreign currency total is added only when the invoice currency differs from
                // the country currency. It is cAmount divided by the exchange rate. Example: 370
                // at rate 3.7 gives 100. A zero rate is treated as 1 above so the division cannot
                // fail.
                if (iCurrency != _Token.iCountryCurrency)
                {
                    // iCurrency, the symbol and the foreign totals exist under "Invoice" only for
                    // a foreign-currency invoice.
                    el = xmlDoc.CreateElement("iCurrency");
                    t = xmlDoc.CreateTextNode(iCurrency.ToString());
                    el.AppendChild(t);
                    root.AppendChild(el);


                    el = xmlDoc.CreateElement("sCurrency");
                    // The symbol comes from the token's currency list by id. If the lookup gives
                    // null, the exception ends the header part through the outer catch.
                    t = xmlDoc.CreateTextNode(_Token.lstCurrencyInfo.GetCurrencyInfo(iCurrency).sCurrencySymbol);
                    el.AppendChild(t);
                    root.AppendChild(el);


                    el = xmlDoc.CreateElement("cTotalForeign");
                    // This value is written with the plain ToString(), without the comma-to-dot
                    // Replace used for the other c elements, so its decimal mark follows the
                    // current culture.
                    t = xmlDoc.CreateTextNode((dTotal / dExchRate).ToString());
                    el.AppendChild(t);
                    root.AppendChild(el);


                    el = xmlDoc.CreateElement("fcTotalForeign");
                    t = xmlDoc.CreateTextNode((dTotal / dExchRate).ToString("N2"));
                    el.AppendChild(t);
                    root.AppendChild(el);
                }

                // The country currency symbol is looked up only when the country currency id is
                // above 10. This uses _Invoice, the form's field, rather than the Invoice
                // parameter.
                if (_Token.iCountryCurrency > 10)
                {
                    // The placeholders are replaced as plain text, so the item id and currency id
                    // are put into the query as numbers.
                    string sCommnadTmp = "select sCurrencySymbol from Currencies where iItemId = @Invoice.iItemId and iCurrencyId = @iCurrencyId";
                    sCommnadTmp = sCommnadTmp.Replace("@Invoice.iItemId", _Invoice.iItemId.ToString());
                    sCommnadTmp = sCommnadTmp.Replace("@iCurrencyId", _Token.iCountryCurrency.ToString());
                    // The scalar result is written as returned. For a country currency id of 10 or
                    // less, no symbol element is written at all.
                    string s1 = _mdb.ExecuteScaler(sCommnadTmp);
                    el = xmlDoc.CreateElement("sCountryCurrencySymbol");
                    t = xmlDoc.CreateTextNode(s1);
                    el.AppendChild(t);
                    root.AppendChild(el);
                }


                // Tender documents keep their currencies in InvoiceTender; every other type uses
                // InvoiceLines. Both queries give one row per line currency, with the highest line
                // rate or, failing that, the header rate.
                if (eit != eInvoiceType_t.Tender)
                {
                    // The inner join keeps only headers with at least one line whose currency is
                    // above zero. Grouping by line currency and header values gives one row per
                    // line currency. IL.iCurrency cannot be null after the filter, so iCurrency is
                    // always the line currency, and the rate is the highest line rate unless that
                    // is null.
                    sCommnad = @"SELECT 
    case when IL.iCurrency is null then IH.iCurrency else IL.iCurrency end as iCurrency, 
    case when max(IL.cExchangeRate) is null then IH.cExchangeRate else 
        max(IL.cExchangeRate) 
    end as cExchangeRate 
from InvoiceHeader AS IH inner join InvoiceLines as IL
    on IH.iItemId = IL.iItemId 
    and IH.iInvoiceInternalKey = IL.iInvoiceInternalKey
WHERE IL.iCurrency > 0 
and IH.iItemId = @iItemId
and IH.iInvoiceInternalKey = @iInvoiceInternalKey
GROUP BY IL.iCurrency, IH.iCurrency, IH.cExchangeRate";
                }
                else
                {
                    sCommnad = @"SELECT 
    case when IT.iCurrency is null then IH.iCurrency else IT.iCurrency end as iCurrency, 
    case when max(IT.cExchangeRate) is null then IH.cExchangeRate else 
        max(IT.cExchangeRate) 
    end as cExchangeRate 
from InvoiceHeader AS IH inner join InvoiceTender as IT
    on IH.iItemId = IT.iItemId 
    and IH.iInvoiceInternalKey = IT.iInvoiceInternalKey
WHERE IT.iCurrency > 0 
and IH.iItemId = @iItemId
and IH.iInvoiceInternalKey = @iInvoiceInternalKey
GROUP BY IT.iCurrency, IH.iCurrency, IH.cExchangeRate";
                }

                // @iInvoiceInternalKey must be replaced before @iItemId. Otherwise the prefix
                // "@iItemId" inside no other name would matter, but the order keeps each
                // placeholder whole.
                sCommnad = sCommnad.Replace("@iInvoiceInternalKey", Invoice.iInvoiceInternalKey.ToString());
                // iItemId and iInvoiceInternalKey do not share a prefix, so each Replace touches
                // only its own placeholder whatever the order.
                sCommnad = sCommnad.Replace("@iItemId", Invoice.iItemId.ToString());
                // dsT is reused here and now holds the currency rows. A failure of this query ends
                // the header part through the outer catch.
                dsT = _mdb.ds(sCommnad);
                // With no rows, neither bExchangeRates nor ExchangeRates is written, so the
                // preview sees no rate table.
                if (dsT != null && dsT.Tables.Count > 0 && dsT.Tables[0].Rows.Count > 0)
                {
                    el = xmlDoc.CreateElement("bExchangeRates");
                    t = xmlDoc.CreateTextNode("1");
                    el.AppendChild(t);
                    root.AppendChild(el);


                    // The string sa is built but is not used. The ExchangeRates elements are
                    // created node by node below.
                    string sa = dsT.GetXml()
                        .Replace("NewDataSet", "ExchangeRates")
                        .Replace("Table", "ExchangeRate");

                    // ExchangeRates is a child of "Invoice", with one ExchangeRate child for each
                    // row returned.
                    XmlElement parentNode = xmlDoc.CreateElement("ExchangeRates");

                    //Append the nodes to their corresponding parent elements.
                    root.AppendChild(parentNode);

                    foreach (System.Data.DataRow iRow in dsT.Tables[0].Rows)
                    {
                        exr = xmlDoc.CreateElement("ExchangeRate");

                        parentNode.AppendChild(exr);


                        // Every column becomes a child element named after the column. A Decimal
                        // column also gets an "f" element formatted with "N4". A DateTime column
                        // is written as a short date, and today's date is used when the value
                        // cannot be converted.
                        for (int i2 = 0; i2 < dsT.Tables[0].Columns.Count; i2++)
                        {
                            dsT.Tables[0].Columns[i2].DataType.ToString();
                            // Column types are matched by the text of their type name, so
                            // System.DateTime and System.Decimal columns are found by substring.
                            if (dsT.Tables[0].Columns[i2].DataType.ToString().IndexOf("DateTime") > -1)
                            {
                                try
                                {
                                    sTT = Convert.ToDateTime(iRow[i2]).ToShortDateString();
                                }
                                catch
                                {
                                    sTT = dt.Now().ToShortDateString();

                                }
                            }
                            else if (dsT.Tables[0].Columns[i2].DataType.ToString().IndexOf("Decimal") > -1)
                            {
                                try
                                {
                                    // Rates are formatted with four decimals for display. Example:
                                    // 3.7 becomes 3.7000 in a culture using a dot.
                                    sTT = Convert.ToDecimal(iRow[i2]).ToString("N4");
                                }
                                catch
                                {
                                    // If the value cannot be converted, for example a DBNull, its
                                    // plain text is used for both the "f" element and the plain
                                    // element.
                                    sTT = iRow[i2].ToString();
                                }

                                // For a decimal column the "f" element comes first, then the plain
                                // element. Example: column cExchangeRate gives fcExchangeRate
                                // followed by cExchangeRate.
                                el = xmlDoc.CreateElement("f" + dsT.Tables[0].Columns[i2].ColumnName);
                                t = xmlDoc.CreateTextNode(sTT);
                                el.AppendChild(t);
                                exr.AppendChild(el);
                            }
                            else
                            {
                                // Other columns, such as the iCurrency number, are written with
                                // their plain text.
                                sTT = iRow[i2].ToString();
                            }

                            // The plain element carries sTT as set above, so for a decimal column
                            // it holds the same N4 text as its "f" element.
                            el = xmlDoc.CreateElement(dsT.Tables[0].Columns[i2].ColumnName);
                            t = xmlDoc.CreateTextNode(sTT);
                            el.AppendChild(t);
                            exr.AppendChild(el);


                        }
                    }
                }

                // ------------------ HEADER ------------------ 
            }
            catch (Exception ex)
            {
                // A failure anywhere in the header part is logged with the XML built so far. The
                // lines part still runs, so the returned XML can have a partial header.
                CLogger.LogErr("xmlInvoice sbXml: " + xmlDoc.OuterXml, ex);
            }

            // ------------------ LINES ------------------ 

            bool bDifferentVats = false;
            // "-1" means no VAT has been seen yet. VATs are compared as strings, so 17 and 17.00
            // count as different.
            string sVat = "-1";
            // Keyed by each line's reduction key. The first included line with a key becomes the
            // stored entry, and later lines with that key are added into it.
            var dic = new Dictionary<string, CInvoiceLine>();
            for (int i1 = 0; i1 < Invoice.lstInvoiceLines.Count; i1++)
            {
                CInvoiceLine il = Invoice.lstInvoiceLines[i1];
                if (il.bInclude)
                {
                    // Only included lines are merged. A null sReductiuonKey makes the dictionary
                    // throw, and this part is outside the try block.
                    if (!dic.ContainsKey(il.sReductiuonKey))
                    {
                        dic.Add(il.sReductiuonKey, il);
                    }
                    else
                    {
                        // Lines sharing the same key are merged into the first line with that key.
                        // That first CInvoiceLine object is changed in place while the lines are
                        // written, and its iQty and cPrice are lowered back afterwards. Unit
                        // price, VAT and discount come from the first line only.
                        dic[il.sReductiuonKey].iQty += il.iQty;
                        // Example: lines with key "A" priced 10 with qty 1 and 15 with qty 2 leave
                        // the first line at qty 3 and price 25 while the XML is written.
                        dic[il.sReductiuonKey].cPrice += il.cPrice;
                    }
                }
            }

            // The count is of merged entries, not of the original lines. Example: three included
            // lines with two keys give 2.
            el = xmlDoc.CreateElement("iInvoiceLines");
            t = xmlDoc.CreateTextNode(dic.Count.ToString());
            el.AppendChild(t);
            xmlRoot.AppendChild(el);

            foreach (var cInvoiceLine in dic.Values)
            {
                // All entries in dic were included lines, so this check always holds.
                if (cInvoiceLine.bInclude)
                {
                    // Each InvoiceLine goes under "root", not under "Invoice".
                    InvoiceLine = xmlDoc.CreateElement("InvoiceLine");
                    xmlRoot.AppendChild(InvoiceLine);



                    el = xmlDoc.CreateElement("sLinedesc");
                    t = xmlDoc.CreateTextNode(cInvoiceLine.sDesc);
                    el.AppendChild(t);
                    InvoiceLine.AppendChild(el);


                    el = xmlDoc.CreateElement("iCurrency");
                    t = xmlDoc.CreateTextNode(cInvoiceLine.iCurrency.ToString());
                    el.AppendChild(t);
                    InvoiceLine.AppendChild(el);


                    el = xmlDoc.CreateElement("cLinePrice");
                    // cLinePrice holds the merged price, the sum of all included lines with this
                    // key.
                    t = xmlDoc.CreateTextNode(cInvoiceLine.cPrice.ToString().Replace(",", "."));
                    el.AppendChild(t);
                    InvoiceLine.AppendChild(el);

                    el = xmlDoc.CreateElement("fcLinePrice");
                    t = xmlDoc.CreateTextNode(cInvoiceLine.cPrice.ToString("N2"));
                    el.AppendChild(t);
                    InvoiceLine.AppendChild(el);


                    el = xmlDoc.CreateElement("cUnitPrice");
                    // The unit price is not recomputed after merging, so it stays the first line's
                    // unit price even when qty has grown.
                    t = xmlDoc.CreateTextNode(cInvoiceLine.cUnitPrice.ToString().Replace(",", "."));
                    el.AppendChild(t);
                    InvoiceLine.AppendChild(el);

                    el = xmlDoc.CreateElement("fcUnitPrice");
                    t = xmlDoc.CreateTextNode(cInvoiceLine.cUnitPrice.ToString("N2"));
                    el.AppendChild(t);
                    InvoiceLine.AppendChild(el);


                    el = xmlDoc.CreateElement("iQty");
                    // The quantity is the merged total for the key.
                    t = xmlDoc.CreateTextNode(cInvoiceLine.iQty.ToString());
                    el.AppendChild(t);
                    InvoiceLine.AppendChild(el);


                    el = xmlDoc.CreateElement("cDiscountPercent");
                    t = xmlDoc.CreateTextNode(cInvoiceLine.cDiscountPercent.ToString().Replace(",", "."));
                    el.AppendChild(t);
                    InvoiceLine.AppendChild(el);

                    el = xmlDoc.CreateElement("fcDiscountPercent");
                    t = xmlDoc.CreateTextNode(cInvoiceLine.cDiscountPercent.ToString("N2"));
                    el.AppendChild(t);
                    InvoiceLine.AppendChild(el);


                    el = xmlDoc.CreateElement("cExchangeRate");
                    t = xmlDoc.CreateTextNode(cInvoiceLine.cExchangeRate.ToString().Replace(",", "."));
                    el.AppendChild(t);
                    InvoiceLine.AppendChild(el);

                    el = xmlDoc.CreateElement("fcExchangeRate");
                    // The display form of the line rate uses two decimals here, unlike the four
                    // used in the ExchangeRates table.
                    t = xmlDoc.CreateTextNode(cInvoiceLine.cExchangeRate.ToString("N2"));
                    el.AppendChild(t);
                    InvoiceLine.AppendChild(el);


                    el = xmlDoc.CreateElement("cVat");
                    t = xmlDoc.CreateTextNode(cInvoiceLine.cVat.ToString().Replace(",", "."));
                    el.AppendChild(t);
                    InvoiceLine.AppendChild(el);

                    el = xmlDoc.CreateElement("fcVat");
                    t = xmlDoc.CreateTextNode(cInvoiceLine.cVat.ToString("N2"));
                    el.AppendChild(t);
                    InvoiceLine.AppendChild(el);


                    el = xmlDoc.CreateElement("bNoVat");
                    // bNoVat is derived only from a zero line VAT, not from any stored no-VAT
                    // flag.
                    t = xmlDoc.CreateTextNode(cInvoiceLine.cVat == 0 ? "1" : "0");
                    el.AppendChild(t);
                    InvoiceLine.AppendChild(el);

                    if (sVat == "-1")
                    {
                        // Example: merged lines with VAT 17, 17 and 0 leave sVat at "17" and set
                        // bDifferentVats on the third line.
                        sVat = cInvoiceLine.cVat.ToString();
                    }
                    else if (sVat != cInvoiceLine.cVat.ToString())
                    {
                        bDifferentVats = true;
                    }
                }
            }
            // Runs after all lines are written, undoing the additions made when merging. Each
            // included line that is not itself a stored entry has its qty and price taken back off
            // the entry for its key.
            for (int i1 = 0; i1 < Invoice.lstInvoiceLines.Count; i1++)
            {
                CInvoiceLine il = Invoice.lstInvoiceLines[i1];
                if (il.bInclude && !dic.ContainsValue(il))
                {
                    // Example: the first line at qty 3 and price 25 goes back to qty 1 and price
                    // 10 once the second line's qty 2 and price 15 are subtracted.
                    dic[il.sReductiuonKey].iQty -= il.iQty;
                    dic[il.sReductiuonKey].cPrice -= il.cPrice;
                }
            }
            // The flag goes under "root" after all InvoiceLine elements. It is "0" when there is
            // at most one distinct VAT text among the written lines.
            el = xmlDoc.CreateElement("bHasDifferentVats");
            t = xmlDoc.CreateTextNode(bDifferentVats ? "1" : "0");
            el.AppendChild(t);
            xmlRoot.AppendChild(el);
            // OuterXml includes the declaration, so the returned string starts with it.
            return xmlDoc.OuterXml;
        }
        #endregion
    }
}
