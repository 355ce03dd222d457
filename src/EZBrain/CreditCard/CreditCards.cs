using System.Collections.Generic;
using System.Xml;
using EZCommon;

namespace EZBrain.CreditCard
{
    /// <summary>
    /// The credit cards of an order or of a document's payment lines, to pick from (SelectionForm)
    /// and to draw with CreditCard.xsl.
    /// </summary>
    public class CreditCards : List<CCard>, ISelection
    {
        /// <summary>
        /// The caller's licence flag (the item's licence bit), carried to the page in the XML.
        /// </summary>
        public bool bLicensed { get; private set; }

        public CreditCards(bool a_bLicensed)
        {
            bLicensed = a_bLicensed;
        }

        /// <summary>
        /// CreditCards{bLicensed, CreditCard{iCardType, sCardNo (last 4 digits), sExp, sAouthorizationNo,
        /// cAouthorization, dtAouthorization, bSolid, bActive}...}.
        /// </summary>
        public XmlDocument ToXml()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement elRoot = doc.CreateElement("CreditCards");
            doc.AppendChild(elRoot);
            AddValue(elRoot, "bLicensed", bLicensed ? "1" : "0");
            foreach (CCard card in this)
            {
                XmlElement elCard = doc.CreateElement("CreditCard");
                elRoot.AppendChild(elCard);
                string sCardNo = card.sCardNo ?? "";
                AddValue(elCard, "iCardType", card.iCardType.ToString());
                AddValue(elCard, "sCardNo", sCardNo.Length > 4 ? sCardNo.Substring(sCardNo.Length - 4) : sCardNo);
                AddValue(elCard, "sExp", card.sExp);
                AddValue(elCard, "sAouthorizationNo", card.sAouthorizationNo);
                AddValue(elCard, "cAouthorization", card.cAouthorization.ToString("0.00"));
                AddValue(elCard, "dtAouthorization", card.dtAouthorization.ToString("dd/MM/yyyy"));
                AddValue(elCard, "bSolid", card.bSolid ? "1" : "0");
                AddValue(elCard, "bActive", card.bActive ? "1" : "0");
            }
            return doc;
        }

        private static void AddValue(XmlElement elParent, string sName, string sValue)
        {
            XmlElement el = elParent.OwnerDocument.CreateElement(sName);
            el.InnerText = sValue ?? "";
            elParent.AppendChild(el);
        }
    }
}
