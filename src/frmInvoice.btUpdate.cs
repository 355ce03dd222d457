/*
 * Runs the save path of the invoice form: btUpdate checks the cash state, fills the invoice from
 * the form, clears each pending credit tender line through the EZCredit dialog, and calls DBInsert
 * only when every clearing succeeded. ClearCreditCard writes a semicolon-separated detail string
 * back into each cleared tender line. It also copies each line cleared under the EzCredit license
 * into _lstCCClearsucceeded, and btUpdate checks that list to reveal a create-receipt button.
 * InsInvoiceToLocalDB and InsInvoiceJoin mirror server results into local tables and link the new
 * invoice to its base documents. MarkDirty_Orders and Upd_Orders_cExchangeRate then refresh the
 * affected orders.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using System.Security.Permissions;

using EZBrain;
using EZBrain.CreditCard;
using EZBrain.Invoice;
using EZCommon;
using EZCommon.Cache;
using EZdb;
using EZMisc;
using EZMiscForms;
using EZResMgr;
using EZResMgr.Forms;
using System.Linq;

namespace GarveZo
{
    public partial class frmInvoice : System.Windows.Forms.Form, InvoiceUser
    {
        /// <summary>
        /// Returns false on the first rejected exchange rate, cancelled or failed card dialog, or
        /// exception, and true otherwise. Lines handled before a failure keep their new sDetails,
        /// so a later call only revisits credit lines whose details are still empty.
        /// </summary>
        private bool ClearCreditCard()
        {
            // Fake invoice, receipt and credit types skip every check and clearing and report
            // success at once.
            if (!(_eInvoiceType == eInvoiceType_t.FakeInvoice || _eInvoiceType == eInvoiceType_t.FakeReceipt || _eInvoiceType == eInvoiceType_t.FakeCrdt))
            {
                List<CInvoiceTenderLine> lstTenderLines;
                // A receipt-only document keeps its tenders on _Reciept. Every other type reads
                // them from _Invoice.
                if (_eInvoiceType == eInvoiceType_t.OnlyReciept)
                {
                    lstTenderLines = ((BBCInvoice)_Reciept).lstTenderLines;
                }
                else
                {
                    lstTenderLines = ((BBCInvoice)_Invoice).lstTenderLines;
                }
                // Every line is checked before any dialog opens, so a single line whose rate is
                // exactly 10 or 0.1 aborts the whole clearing with nothing charged.
                for (int i = 0; i < lstTenderLines.Count; i++)
                {
                    var Item = lstTenderLines[i];
                    if (Item.cExchangeRate == 10 || Item.cExchangeRate == Convert.ToDecimal(0.1))
                    {
                        CLogger.LogErr("frmInvoice.Invalid exchange rate");
                        return false;
                    }
                }
                for (int i = 0; i < lstTenderLines.Count; i++)
                {
                    var line = lstTenderLines[i];
                    // Only tender id 3 lines are cleared, and only while sDetails is still empty.
                    // A line already carrying details is treated as cleared.
                    if (line.iTenderId == 3) //credit
                    {
                        if (line.sDetails.Length == 0)
                        {
                            bool bContinue = true;
                            // For hotel-order and simple invoices, bContinue stays true only when
                            // the message result equals DialogResult.OK. When it is false, the
                            // action type below becomes ClearFake.
                            if (_eInvoiceType == eInvoiceType_t.HotelOrders || _eInvoiceType == eInvoiceType_t.SimpleInvoice)
                            {
                                bContinue = false;
                                if (CMsg.Show(_Token, _mdb.Msg(393, _Token.eLang), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.OK)
                                {
                                    bContinue = true;
                                }
                            }
                            TenderCard item = null;
                            // Picks the first stored card whose TenderId equals the loop index i.
                            // When none matches, every card field below falls back to empty or
                            // zero.
                            for (int i0 = 0; i0 < _Cards.Count; i0++)
                            {
                                TenderCard creditCardItem = (TenderCard)_Cards[i0];
                                if (creditCardItem.TenderId == i)
                                {
                                    item = creditCardItem;
                                    break;
                                }
                            }
                            var sCCNumber = (item == null)?(string.Empty):(item.sCardNo);
                            var sAthorizedNumber = (item == null)?(string.Empty):(item.sAouthorizationNo); 
                            var cardType = (item == null)?(0):(item.iCardType);

                            var sCCValidity = (item == null)?(string.Empty):(item.sExp);
                            var month = 0;
                            var year = 0;
                            try
                            {
                                // The first two characters of sExp give the month and the last two
                                // give the year. An empty value gives month 1 and the current
                                // four-digit year. A parse failure leaves any value not yet
                                // assigned at 0.
                                month = string.IsNullOrEmpty(sCCValidity) ? (1) : (Convert.ToInt32(sCCValidity.Substring(0, 2)));
                                year = string.IsNullOrEmpty(sCCValidity) ? (DateTime.Now.Year) : Convert.ToInt32(sCCValidity.Substring(sCCValidity.Length - 2));
                            }
                            catch
                            {
                                
                            }
                            
                            var ownerId = (item == null) ? (string.Empty) : (item.sID);
                            var cvv = (item == null) ? (string.Empty) : (item.sCVV);
                            var authorizationId = (item == null) ? (string.Empty) : (item.sAouthorizationNo);


                            EZCredit fEZCredit = null;
                            try
                            {
                                // Foreign items open the dialog against the call-centre item id.
                                // Other items use the invoice's reservation item id.
                                if (!_GGlobals.Item.bForeignItem)
                                    fEZCredit = new EZCredit(_Token, _mdb, ((BBCInvoice)_Invoice).iResItemId);
                                else
                                    fEZCredit = new EZCredit(_Token, _mdb, _GGlobals.Item.iCallCntrItemId);
                                bool bEzToken = (item != null) ? (item.bEzToken) : (false);

                                // With the user's consent and the EzCredit license bit set, an
                                // existing authorization number gives NoClear and an empty one
                                // gives Clear. Missing consent or a missing license gives
                                // ClearFake.
                                eCC_ActionType_t ActonType = (bContinue && (_Token.GetItem(_GGlobals.iResItemId).iLicenseType & Convert.ToInt32(eLicenseType_t.EzCredit)) != 0) ? ((sAthorizedNumber.Length  > 0) ? eCC_ActionType_t.NoClear : eCC_ActionType_t.Clear) : eCC_ActionType_t.ClearFake;
                                // The amount is converted by the line's exchange rate and rounded
                                // to two decimals. For example, 351 at rate 3.51 is sent as
                                // 100.00.
                                fEZCredit.OpenArgs("FrmInvoice",
                                    Math.Round(line.cAmount / line.cExchangeRate, 2),
                                    line.iCurrency,
                                    ActonType,
                                    sAthorizedNumber, sCCNumber, string.Empty, month, year,ownerId,cvv, eCC_PaymentType_t.RegPayment, 1,string.Empty,cardType, false);
                              
                                fEZCredit.sPciToken = item == null ? "" : item.sToken;
                                fEZCredit.bEnableCurrencyInput = false;
                                fEZCredit.bAllowChangePayments = true;
                                fEZCredit.bDisabledUserInput = true;

                                // Looks up the reservation card with the same number and
                                // authorization. When that card is checked and still holds an
                                // authorization, card-number entry is locked in the dialog.
                                CCard creditCard = _ResCards.Where(c => c.sCardNo==sCCNumber && c.sAouthorizationNo == sAthorizedNumber).FirstOrDefault();
                                if (creditCard != null && creditCard.bChecked && !string.IsNullOrEmpty(creditCard.sAouthorizationNo))
                                {
                                    fEZCredit.bDisabledCardNoInput = true;
                                }
                                // Without the EzCredit license, the dialog runs on the
                                // EzCreditService terminal credentials and is forced into token
                                // mode. This also makes the last detail field below true.
                                if ((_Token.GetItem(_GGlobals.iResItemId).iLicenseType & Convert.ToInt32(eLicenseType_t.EzCredit)) == 0)
                                {
                                    fEZCredit.sTermId = EzCreditService.EzTerminalNumber;
                                    fEZCredit.sTermPwd = EzCreditService.EzTerminalPass;
                                    bEzToken = true;
                                }
                                fEZCredit.EzToken = bEzToken;
                                fEZCredit.ShowDialog(this);
                                // A card that passed its test counts as success even when the
                                // dialog did not close with OK.
                                if (fEZCredit.DialogResult == DialogResult.OK || fEZCredit.bCardTestedOK)
                                {
                                    CLogger.LogErr(string.Format("Card name is [{0}]", fEZCredit.sCreditCardName));
                                    int iCreditCompanyId = fEZCredit.iCardCredCompany;
                                    // The credit company id is remapped from the card name only
                                    // without the EzCredit license. The groups are tested in order
                                    // on the lower-cased name, so the first matching group wins,
                                    // and an unmatched name gets 7 and is logged.
                                    if ((_Token.GetItem(_GGlobals.iResItemId).iLicenseType & Convert.ToInt32(eLicenseType_t.EzCredit)) == 0 && !string.IsNullOrEmpty(fEZCredit.sCreditCardName))
                                    {
                                        if (fEZCredit.sCreditCardName.ToLower().IndexOf("ויזה") >= 0 || fEZCredit.sCreditCardName.ToLower().IndexOf("כ.א.ל") >= 0 || fEZCredit.sCreditCardName.ToLower().IndexOf("cal") >= 0 || fEZCredit.sCreditCardName.ToLower().IndexOf("visa") >= 0)
                                        {
                                            iCreditCompanyId = 2; // ויזה כ.א.ל
                                        }
                                        else if (fEZCredit.sCreditCardName.ToLower().IndexOf("דיינרס") >= 0 || fEZCredit.sCreditCardName.ToLower().IndexOf("diners") >= 0)
                                        {
                                            iCreditCompanyId = 3; // דיינרס
                                        }
                                        else if (fEZCredit.sCreditCardName.ToLower().IndexOf("ישראכרט") >= 0 || fEZCredit.sCreditCardName.ToLower().IndexOf("isracard") >= 0 || fEZCredit.sCreditCardName.ToLower().IndexOf("mastercard") >= 0)
                                        {
                                            iCreditCompanyId = 1; // מאסטרקארד - ישראכרט
                                        }
                                        else if (fEZCredit.sCreditCardName.ToLower().IndexOf("אמריקן אקספרס") >= 0 || fEZCredit.sCreditCardName.ToLower().IndexOf("american express") >= 0)
                                        {
                                            iCreditCompanyId = 4; // אמריקן אקספרס
                                        }
                                        else if (fEZCredit.sCreditCardName.ToLower().IndexOf("jcb") >= 0)
                                        {
                                            iCreditCompanyId = 5; // JCB
                                        }
                                        else if (fEZCredit.sCreditCardName.ToLower().IndexOf("לאומי קארד") >= 0 || fEZCredit.sCreditCardName.ToLower().IndexOf("leumi card") >= 0)
                                        {
                                            iCreditCompanyId = 6; // לאומי קארד
                                        }
                                        else
                                        {
                                            iCreditCompanyId = 7; // אחרת
                                            CLogger.LogErr(string.Format("[{0}] Unrecognized credit card name", fEZCredit.sCreditCardName));
                                        }
                                    }
                                    // Builds twelve fields in this order: company id, payment type
                                    // plus one, number of payments, first payment, other payments,
                                    // card number or token card number, expiry, owner id, and CVV.
                                    // The CVV is kept only without the license or in token mode.
                                    // The last three are validation number, PCI token and the
                                    // cleared-by-terminal flag.
                                    string sDetails = string.Format("{0};{1};{2};{3};{4};{5};{6};{7};{8};{9};{10};{11}", iCreditCompanyId, (short)fEZCredit.eCC_PaymentType + 1, fEZCredit.iPayments, fEZCredit.cFirstPayment.ToString(),
                                        fEZCredit.cOtherPayment.ToString(), string.IsNullOrEmpty(fEZCredit.sPciToken) ? fEZCredit.sCardNumber : fEZCredit.TokenCardNumber, fEZCredit.sExp, fEZCredit.sOwnerId, (_Token.iLicenseType & Convert.ToInt32(eLicenseType_t.EzCredit)) == 0 || fEZCredit.EzToken ? fEZCredit.sCVV : string.Empty, fEZCredit.sValidationNumber, fEZCredit.sPciToken, /*ClearByTerminal*/fEZCredit.sTermId == EzCreditService.EzTerminalNumber || fEZCredit.EzToken);

                                    // keep info if clear Cc by EMV
                                    line.ClearedByEmv = fEZCredit.ClearByEmv;
                                    line.sDetails = sDetails;

                                    // Only under the EzCredit license is the slip stored, the line
                                    // recorded in _lstCCClearsucceeded, and its form controls
                                    // locked. Without the license only sDetails and ClearedByEmv
                                    // change.
                                    if ((_Token.GetItem(_GGlobals.iResItemId).iLicenseType & Convert.ToInt32(eLicenseType_t.EzCredit)) != 0)
                                    {
                                        string sSlipXml = string.Empty;
                                        if (fEZCredit.sSlipXml.Length > 0)
                                        {
                                            // This log line is written only when the invoice's
                                            // item id is 1404.
                                            if (((BBCInvoice)_Invoice).iItemId == 1404)
                                            {
                                                CLogger.LogErr("fEZCredit.sSlipXml.Length > 0");
                                            }

                                            string sSlipPath = string.Empty;
                                            try
                                            {
                                                sSlipXml = fEZCredit.sSlipXml;
                                                line.sSlipXml = sSlipXml;
                                                // Slips go to a CCSlips folder under the data
                                                // directory, created on demand.
                                                sSlipPath = _Token.sDataDir + "CCSlips\\";
                                                if (!Directory.Exists(sSlipPath))
                                                {
                                                    Directory.CreateDirectory(sSlipPath);
                                                }
                                                // The name uses the current short date and long time
                                                // with slashes and colons turned into dots. If that
                                                // file exists, _1, then _2 and so on is appended
                                                // until an unused name is found.
                                                sSlipPath = sSlipPath + "EZreditSlip_" + DateTime.Now.ToShortDateString().Replace("/", ".") + "_" + DateTime.Now.ToLongTimeString().Replace(":", ".");
                                                string sBasePath = sSlipPath;
                                                sSlipPath = sSlipPath + ".dat";
                                                int iCounter = 1;
                                                while (File.Exists(sSlipPath))
                                                {
                                                    sSlipPath = sBasePath + "_" + iCounter.ToString() + ".dat";
                                                    iCounter++;
                                                }
                                                // A failure writing either slip file is caught and
                                                // ignored, so the clearing still counts as
                                                // successful.
                                                try
                                                {
                                                    using (StreamWriter sw = File.CreateText(sSlipPath))
                                                    {
                                                    	sw.Write(sSlipXml);
                                                    	sw.Flush();
                                                    	sw.Close();
                                                    }
                                                }
                                                catch (Exception exc)
                                                {
                                                }
                                                // The same slip is also written over a single fixed
                                                // file in the data directory, which always holds the
                                                // latest slip.
                                                sSlipPath = _Token.sDataDir + @"EZreditSlip.dat";
                                                try
                                                {
                                                    using (StreamWriter sw = File.CreateText(sSlipPath))
                                                    {
                                                    	sw.Write(sSlipXml);
                                                    	sw.Flush();
                                                    	sw.Close();
                                                    }
                                                } catch (Exception exc) {}
                                            }
                                            catch (Exception exc)
                                            {
                                            }
                                        }
                                        // A copy of the line is stored, so later changes to the
                                        // live tender line do not alter the recorded clearing.
                                        CInvoiceTenderLine tline = new CInvoiceTenderLine();
                                 
                                        tline.Dup(line);
                                        _lstCCClearsucceeded.Add(tline);
                                        
                                        try
                                        {
                                            // The tender controls for row i are disabled so the
                                            // cleared amount, tender and currency cannot be
                                            // edited. The price element also carries the
                                            // validation number, or xxx when there is none, and
                                            // the detail string.
                                            webBrowser1.Document.GetElementById("TenderId;" + i.ToString()).SetAttribute("disabled", "disabled");
                                            var elem = webBrowser1.Document.GetElementById("TendercPrice;" + i.ToString());
                                            elem.SetAttribute("disabled", "disabled");
                                            elem.SetAttribute("sValidationNumber", string.IsNullOrEmpty(fEZCredit.sValidationNumber) ? "xxx" : fEZCredit.sValidationNumber);
                                            elem.SetAttribute("CreditDetails", sDetails);

                                            webBrowser1.Document.GetElementById("ddliTenderCurrency;" + i.ToString()).SetAttribute("disabled", "disabled");
                                            // After capturing an earlier authorization, the first
                                            // reservation card with the same number and
                                            // authorization has its authorization cleared and is
                                            // saved back. iRightId is the card's one-based
                                            // position in _ResCards.
                                            if (fEZCredit.eActionType == eCC_ActionType_t.NoClear && !string.IsNullOrEmpty(sAthorizedNumber))
                                            {
                                            	for (int x = 0; x < _ResCards.Count; x++)
                                                {
                                                    if (_ResCards[x].sCardNo == fEZCredit.sCardNumber && _ResCards[x].sAouthorizationNo == sAthorizedNumber)
                                                    {
                                                        _ResCards[x].sAouthorizationNo = string.Empty;
                                                        _ResCards[x].cAouthorization = 0;
                                                        CtblJoinLine item0 = new CtblJoinLine(new CDBInterface(_mdb, _Service));
                                                        item0.iItemId = _Token.iItemId;
                                                        item0.eJoinType = CtblJoinLine.LineToJoin(_Params.m_Reservation.eLineType);
                                                        item0.iLeftId = _Params.m_Reservation.iOrderId;
                                                        item0.iRightId = x + 1;
                                                        item0.sText = _ResCards[x].ToString();
                                                        item0.InsUpd();
                                                        break;
                                                    }
                                                }
                                            }
                                        
                                        }
                                        catch (Exception exc)
                                        {
                                            CLogger.LogErr("Disable Cleared Line", exc);
                                        }
                                    }
                                }
                                else
                                {
                                    // Message 350 is shown only for an unknown error. A plain
                                    // cancel returns false silently, and that stops clearing the
                                    // remaining lines.
                                    if (fEZCredit.bUnknownError)
                                    {
                                        CMsg.Show(_Token, _mdb.Msg(350, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                                    }
                                    return false;
                                }
                            }
                            catch (Exception exc)
                            {
                                // Any exception while opening or running the dialog is logged and
                                // stops the clearing with false.
                                CLogger.LogErr("frmInvoice.fEZCredit", exc);
                                return false;
                            }
                        }
                    }
                }
                return true;
            }
            return true;
        }  
		
	    /// <summary>
	    /// Expects the server result as alternating tables. An even index holds a one-row table
	    /// whose first cell names the target table, and the following odd index holds that table's
	    /// rows, so tables 0 and 1 might be InvoiceHeader and its data. An empty dataset returns
	    /// true.
	    /// </summary>
	    public bool InsInvoiceToLocalDB(DataSet dsRetval)
	    {
	    	bool bOK = true;
	    	try
	    	{
	    		int iMod;
				string sTblName = "";
				DataTable dTbl = null;
	            try
	            {
	            	// The loop stops at the first failure, so later table pairs are not written
	            	// locally.
	            	for (int i = 0; bOK && i < dsRetval.Tables.Count; i++)
	            	{
	            		Math.DivRem(i, 2, out iMod);
	            		if (iMod == 0)
	            		{
	            			try
		            		{
		            			// A name table with no rows throws here and marks the whole copy
		            			// as failed.
		            			sTblName = dsRetval.Tables[i].Rows[0][0].ToString();
	            			}
	            			catch (Exception exc)
		            		{
	            				CLogger.LogErr("frmInvoice.sTblName = dsRetval.Tables[i].Rows[0][0].ToString();", exc);
		            			bOK = false;
		            		}
	            		}
	            		else
	            		{
	            			try
		            		{
		            			dTbl = dsRetval.Tables[i];
		            			// The header pair also feeds the server-assigned internal key and
		            			// invoice type back into _Invoice before the local write.
		            			if (sTblName == "InvoiceHeader")
		            			{
		            				_Invoice.iInvoiceInternalKey = Convert.ToInt32(dTbl.Rows[0]["iInvoiceInternalKey"]);
		            				_Invoice.InvoiceType = (eInvoiceType_t)Convert.ToInt32(dTbl.Rows[0]["iInvoiceType"]);
		            			}
	            			}
	            			catch (Exception exc)
	            			{
	            				CLogger.LogErr("frmInvoice.dTbl = dsRetval.Tables[i]", exc);
		            			bOK = false;
	            			}
		            		if (bOK)
		            		{
	            				try
			            		{
			            			bOK = CDoRepl.InsUpdLocalTbl(_Token, sTblName, dTbl);
			            		}
	            				catch(Exception)
			            		{
			            			bOK = false;
			            		}
		            		}
	            		}
	            	}
	            }
	            catch (Exception exc)
	            {
            		CLogger.LogErr("frmInvoice.btUpdate.InsUpdLocalTbl Failed!", exc);
	            	bOK = false;
	            }
	            // Message 12 with a note that the invoice already exists on the server is shown
	            // and logged, together with the last table name read.
	            if (!bOK)
	            {
	            	string sMessage = _mdb.Msg(12, _Token.eLang);
					sMessage += "\nInvoice Created on Server";
					CMsg.Show(_Token, sMessage, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					CLogger.LogErr(sMessage + " " + sTblName);
	            }
	    	}
	    	catch(Exception)
	    	{
	    		bOK = false;
	    	}
	    	return bOK;
	    }
	    
	    
	    /// <summary>
	    /// Sets the missing key on each join line to the new invoice's internal key, so this must
	    /// run after the invoice has its key. Returns false on the first failed insert or on any
	    /// exception, which is not logged.
	    /// </summary>
	    private bool InsInvoiceJoin(ArrayList lstJoinLines)
        {
            bool bOk = true;
            try
            {
            	BCInvJoinLine line;
            	// For credit notes, a zero _iInvoiceCreditBasedOn makes the new invoice the base
            	// of each link. Otherwise it becomes the linked invoice. Service invoices follow
            	// the same rule with _iServiceInvoiceBasedOn.
            	if (_eInvoiceType == eInvoiceType_t.CreditNote)
            	{
            		for (int i = 0; bOk && i < lstJoinLines.Count; i++)
	                {
	                    line = ((BCInvJoinLine)lstJoinLines[i]);
	                    if (_iInvoiceCreditBasedOn == 0)
	                    {
	                        line.iBaseInvInternalKey = _Invoice.iInvoiceInternalKey;
	                    }
	                    else
	                    {
	                        line.iInvInternalKey = _Invoice.iInvoiceInternalKey;
	                    }
	                    bOk = line.Insert();
	                }
            	}
            	else if (_eInvoiceType == eInvoiceType_t.ServiceInvoice)
            	{
            		for (int i = 0; bOk && i < lstJoinLines.Count; i++)
	                {
	                    line = ((BCInvJoinLine)lstJoinLines[i]);
	                    if (_iServiceInvoiceBasedOn == 0)
	                    {
	                        line.iBaseInvInternalKey = _Invoice.iInvoiceInternalKey;
	                    }
	                    else
	                    {
	                        line.iInvInternalKey = _Invoice.iInvoiceInternalKey;
	                    }
	                    bOk = line.Insert();
	                }
            	}
            	else if (_eInvoiceType == eInvoiceType_t.SimpleInvoice)
            	{
	                for (int i = 0; bOk && i < lstJoinLines.Count; i++)
	                {
	                    line = ((BCInvJoinLine)lstJoinLines[i]);
	                    // Simple invoices fill whichever side of the link is still zero, checking
	                    // the linked side first. Lines with both keys set are inserted unchanged.
	                    if (line.iInvInternalKey == 0)
	                    {
	                        line.iInvInternalKey = _Invoice.iInvoiceInternalKey;
	                        bOk = line.Insert();
	                    }
	                    else if (line.iBaseInvInternalKey == 0)
	                    {
	                        line.iBaseInvInternalKey = _Invoice.iInvoiceInternalKey;
	                        bOk = line.Insert();
	                    }
	                    else
	                    {
	                        bOk = line.Insert();
	                    }
	                }
            	}
            	else if (_iServiceInvoiceBasedOn > 0)
                {
                    for (int i = 0; bOk && i < lstJoinLines.Count; i++)
                    {
                        line = (BCInvJoinLine)lstJoinLines[i];
                        line.iInvInternalKey = _Invoice.iInvoiceInternalKey;
                        bOk = line.Insert();
                    }
                }
                else if (_lstDelivery != null)
                {
                    // Delivery documents get freshly built join lines, online or offline according
                    // to the app mode, with each delivery as the base. This loop has no bOk
                    // condition, so bOk holds the result of the last insert.
                    for (int i = 0; i < _lstDelivery.Count; i++)
                    {
                        if (_Token.eAppMode == AppMode.OnLine)
                        {
                            line = new CInvJoinLine_OnLine(new CDBInterface(_mdb, _Service), _GGlobals.Item.iInvoiceItemId);
                        }
                        else
                        {
                            line = new CInvJoinLine_OffLine(new CDBInterface(_mdb, null, _Token.Cache), _GGlobals.Item.iInvoiceItemId);
                        }
                        line.iBaseInvInternalKey = ((CInvoiceOffLine)_lstDelivery[i]).iInvoiceInternalKey;
                        line.iInvInternalKey = _Invoice.iInvoiceInternalKey;
                        bOk = line.Insert();
                    }
                }
                else
                {
                    // The fallback makes the new invoice the base of every supplied join line.
                    for (int i = 0; bOk && i < lstJoinLines.Count; i++)
                    {
                        line = (BCInvJoinLine)lstJoinLines[i];
                        line.iBaseInvInternalKey = _Invoice.iInvoiceInternalKey;
                        bOk = line.Insert();
                    }
                }
                if (_eInvoiceType == eInvoiceType_t.OnlyReciept)
                {
                    // A receipt with a non-zero amount is inserted on the server, except in client
                    // mode. Its result tables are parsed in the same name/data pairs as
                    // InsInvoiceToLocalDB, and _Reciept takes the server key from the header pair.
                    if (((BBCInvoice)_Reciept).cAmount != 0 && _Token.eAppMode != AppMode.Client)
                    {
                        int iTransType = 1;
                        DataSet dsRetval = _Reciept.DBInsert(_GGlobals.Item, _Token.iCurrUserId, iTransType);
                        bOk = dsRetval != null && dsRetval.Tables.Count > 0;
                        if (bOk)
                        {
                            int iMod;
                            var sTblName = "";
                            DataTable dTbl;
	                        for (var i = 0; bOk && i < dsRetval.Tables.Count; i++)
	                        {
	                        	Math.DivRem(i, 2, out iMod);
	                            if (iMod == 0)
	                            {
	                                sTblName = dsRetval.Tables[i].Rows[0][0].ToString();
	                            }
	                            else
	                            {
	                                dTbl = dsRetval.Tables[i];
	                                if (sTblName == "InvoiceHeader")
				            		{
				            			_Reciept.iInvoiceInternalKey = Convert.ToInt32(dTbl.Rows[0]["iInvoiceInternalKey"]);
				            		}
	                                bOk = CDoRepl.InsUpdLocalTbl(_Token, sTblName, dTbl);
	                            }
	                        }
	                        if (!bOk)
				            {
				            	string sMessage = _mdb.Msg(12, _Token.eLang);
								sMessage += "\nInvoice Created on Server";
								CMsg.Show(_Token, sMessage, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				            }
                        }
                        else
                        {	
                            CMsg.Show(_Token, _mdb.Msg(12, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }
                    }
                    // Links the invoice as base to the receipt. The insert happens only when the
                    // receipt has a non-zero key, so a zero-amount receipt that was never inserted
                    // gets no link.
                    if (bOk)
                    {
                        if (_Token.eAppMode == AppMode.OnLine)
                        {
                            line = new CInvJoinLine_OnLine(new CDBInterface(_mdb, _Service), _GGlobals.Item.iInvoiceItemId);
                        }
                        else
                        {
                            line = new CInvJoinLine_OffLine(new CDBInterface(_mdb, null, _Token.Cache), _GGlobals.Item.iInvoiceItemId);
                        }
                        line.iBaseInvInternalKey = _Invoice.iInvoiceInternalKey;
                        line.iInvInternalKey = ((BBCInvoice)_Reciept).iInvoiceInternalKey;
                        if (((BBCInvoice)_Reciept).iInvoiceInternalKey != 0)
                        {
                            bOk = line.Insert();
                        }
                        // The same join line object is reused for each previous receipt whose
                        // chkAdvance checkbox reads True. Only iInvInternalKey changes, with the
                        // checkbox index selecting the entry in _lstPrevReciepts.
                        if (_bHasPrevReciepts)
                        {
                            HtmlElement inputElement = webBrowser1.Document.GetElementById("chkAdvance;0");
                            int i = 0;
                            while (inputElement != null)
                            {
                                inputElement = webBrowser1.Document.GetElementById("chkAdvance;" + i.ToString());
                                if (inputElement.GetAttribute("checked") == true.ToString())
                                {
                                    line.iInvInternalKey = ((CPrevReciept)_lstPrevReciepts[i]).iInvoiceInternalKey;
                                    bOk = line.Insert();
                                }
                                inputElement = webBrowser1.Document.GetElementById("chkAdvance;" + (i + 1).ToString());
                                i++;
                            }
                        }
                    }
                }

                // A credit based on an existing invoice also updates the join records of that
                // cancelled invoice.
                if (_iInvoiceCreditBasedOn > 0)
                {
                    BCInvoiceJoin iv;

                    if (_Token.eAppMode == AppMode.OnLine)
                    {
                        iv = new CInvoiceJoin_OnLine(new CDBInterface(_mdb, _Service), _GGlobals.Item.iInvoiceItemId);
                    }
                    else
                    {
                        iv = new CInvoiceJoin_OffLine(new CDBInterface(_mdb, null, _Token.Cache), _GGlobals.Item.iInvoiceItemId);
                    }
                    bOk = iv.UpdAfterInvoiceCanceled(_GGlobals.Item.iInvoiceItemId, _iInvoiceCreditBasedOn);

                }
            }
            catch (Exception exc)
            {
                bOk = false;
            }
            return bOk;
        }
	    
	    /// <summary>
	    /// Marks each distinct order cited by an included line with an order or rental base
	    /// document as dirty in the order, reservation-line and adds caches. For example, lines on
	    /// orders 7, 7 and 9 mark 7 and 9 once each.
	    /// </summary>
	    private void MarkDirty_Orders(BCInvoice Invoice)
	    {
	    	List<int> lstMarkedOrders = new List<int>();
	    	for (int i = 0; i < Invoice.lstInvoiceLines.Count; i++)
            {
            	CInvoiceLine line = Invoice.lstInvoiceLines[i];
                int iBaseId = line.eTaxBaseDocType == eTaxBaseDocType_t.Order_or_Rental ? line.iBaseDocId : 0;
                if (line.bInclude && iBaseId > 0 && !lstMarkedOrders.Contains(iBaseId))
                {
                    _Token.Cache.Orders.MarkDirty(line.iResItemId, iBaseId, 0, Convert.ToDateTime("2001-01-01"));
                    _Token.Cache.ResLines.MarkDirty(line.iResItemId, iBaseId, 0);   
                    bxOrders order = _Token.Cache.Orders.Get(line.iResItemId, iBaseId, 0);
                    // The adds cache is marked with the order's current start, status, client,
                    // paid flag, room status, flag and agent as read from the order cache.
                    _Token.Cache.AddsMnged.MarkDirty_Orders(line.iResItemId, iBaseId, 0, order.dtStart, order.iStatus, order.iClientId, order.bPaid, order.iRoomStatus, order.iFlag, order.iAgentId);
                    lstMarkedOrders.Add(iBaseId);
                }
            }
            // An invoice with no lines still refreshes the current global order, but only in the
            // order and reservation-line caches.
            if (Invoice.lstInvoiceLines.Count == 0 && !lstMarkedOrders.Contains(_GGlobals.iOrderId))
            {
                _Token.Cache.Orders.MarkDirty(Invoice.iResItemId, _GGlobals.iOrderId, 0, Convert.ToDateTime("2001-01-01"));
                _Token.Cache.ResLines.MarkDirty(Invoice.iResItemId, _GGlobals.iOrderId, 0);
                lstMarkedOrders.Add(_GGlobals.iOrderId);
            }
	    }
	    
	    
	    /// <summary>
	    /// For order-based, hotel and simple invoice types, and for receipt-only mode, updates the
	    /// orders' exchange rate unless the item parameter bNotUpdOrderExchRateOnInvoice reads
	    /// True.
	    /// </summary>
	    private bool Upd_Orders_cExchangeRate()
	    {
	    	bool bOk = true;
	    	try
	    	{
	    		if (_eInvoiceType == eInvoiceType_t.HotelOrders ||
                        (_eInvoiceType == eInvoiceType_t.OnlyOrders) ||
                            (!_Params.bRecieptsOnly && _eInvoiceType == eInvoiceType_t.SimpleInvoice) ||
                                (_Params.bRecieptsOnly && _eInvoiceType == eInvoiceType_t.OnlyReciept))
                {
                    bool bUpd = true;
                    try
                    {
                        // If reading the parameter throws, bUpd stays true and the update still
                        // runs.
                        bUpd = _mdb.GetParam(_GGlobals.Item.iInvoiceItemId, "bNotUpdOrderExchRateOnInvoice") != true.ToString();
                    }
                    catch { }
                    if (bUpd)
                    {
                        try
                        {
                            // A failure of the update itself is only logged, and the method still
                            // returns true.
                            Update_Order_cExchangeRate(_Invoice);
                        }
                        catch (Exception exc)
                        {
                            CLogger.LogErr("frmInvoice.btUpdate.Update_Order_cExchangeRate", exc);
                        }
                    }
                }
	    	}
	    	catch(Exception)
	    	{
	    		bOk = false;
	    	}
	        return bOk;
	    }
	    private bool Ex0()
	    {
	    	return true;
	    }
	    /// <summary>
	    /// The steps run in this order: check the cash state, fill the invoice, clear cards, then
	    /// insert. The insert is reached only when filling and every card clearing succeeded.
	    /// </summary>
	    private void btUpdate()
        {
            bool bAskedSerial;
            ArrayList lstMail = new ArrayList();

            if (!IsCashOpen())
            {
                return;
            }
        	
			bool bOk = false;
			bAskedSerial = false;

			bOk = FillByForm(ref _Invoice, ref lstMail, bAskedSerial);
			if (bOk)
			{
			    bOk = ClearCreditCard();
	            // The create-receipt button is shown whenever at least one card was cleared, even
	            // if a later card failed and the invoice was not inserted.
	            if (_lstCCClearsucceeded.Count > 0)
	            {
	                HtmlElement elem = webBrowser1.Document.GetElementById("btCCCleared_CreateReciept");
	                if (elem != null) 
	                    webBrowser1.Document.InvokeScript("Show", new []{elem.Id});
	            }
	            if (bOk)
	            {
	                DBInsert(lstMail);
	            }
			}
        }
    }
}
