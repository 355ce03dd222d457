/*
 * Finishes an invoice the user has confirmed. It saves the invoice, checks that the saved rows
 * exist, opens the cash drawer, prints card slips and the invoice, then closes the form. DBInsert
 * runs as one pass driven by bStatus: each stage runs only if earlier stages left it true, and
 * several later checks overwrite it with their own result. In manager mode the invoice object
 * writes itself directly. In other modes the insert returns a DataSet, whose key and type are
 * copied into the form's return fields and then into local tables. Form fields such as _Invoice,
 * _Reciept, _eInvoiceType and _bInvoiceCreatedSuccess are read and written throughout, so a
 * created invoice still closes the form after a later stage fails, with a warning.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Printing;
using System.Threading;
using System.Security.Permissions;
using System.Windows.Forms;
using EZCommon;
using EZdb;
using EZBrain;
using EZBrain.Invoice;
using EZBrain.Coupon;
using EzModel.Data.Entity;
using System.Collections;
using System.Linq;
using EZMiscForms;
using EZResMgr;
using EZResMgr.MyClasses;
namespace GarveZo
{
	public partial class frmInvoice : Form, InvoiceUser
	{
		/// <summary>
		/// Saves _Invoice and passes lstJoinLines unchanged to InsInvoiceJoin, then verifies,
		/// prints and closes the form. Failures are logged and shown as messages, not thrown,
		/// because each stage catches its own exceptions.
		/// </summary>
		private void DBInsert(ArrayList lstJoinLines)
		{
			// bStatus starts true so the outer blocks run, and each stage then replaces it with
			// its own result.
			bool bStatus = true;
			bool bStatus_Print = false;
			string sSql;
			// Starts true and becomes false only if card slip printing throws; it is used only in
			// the final error log.
			bool bStatus_CCSlipPrint = true;
			if (bStatus)
			{
				bool bStatus_UpdLocalTbls = false;
				bool bStatus_Repl;
				bool bInvUpdCheck;
				if (bStatus)
				{
					try
					{
						// For receipt types without details the lines are cleared before saving,
						// so only the header and tenders are written; the line-count check below
						// is not run for these types.
						if (_Invoice.InvoiceType == EZCommon.eInvoiceType_t.eInvoiceType_Receipt || _Invoice.InvoiceType == EZCommon.eInvoiceType_t.eInvoiceType_Receipt_Sales)
						{
							if (!_bReceiptWithDetails)
							{
								_Invoice.lstInvoiceLines.Clear();
							}
						}
						// Reservations get their paid marks updated with the close-out reason
						// before the save; a second update with the New_Invoice reason follows
						// once the save succeeds.
						if (_Invoice.InvoiceType == EZCommon.eInvoiceType_t.eInvoiceType_Resevation)
						{
							CPaidProcs.Upd_Paid_Marks(new CDBInterface(_mdb, _Service), _Invoice, eResPaidMark_WhatChanged_t.eResPaidMark_WhatChanged_t_CloseOut);
						}
						// Manager mode counts any positive return from DBInsert as success and
						// also treats local tables as updated, since this path has no separate
						// local copy step.
						if (_Token.eAppMode == AppMode.eAppMode_Manager)
						{
							bStatus = _Invoice.DBInsert(_GGlobals.Item, _Invoice.lstInvoiceLines) > 0;
							_bInvoiceCreatedSuccess = (bStatus_UpdLocalTbls = bStatus);
						}
						else
						{
							// Other modes save through DBInsert with the item, the current user
							// and one copy, and get the saved rows back as a DataSet.
							int iCopies = 1;
							DataSet dsResult = _Invoice.DBInsert(_Token.GetItem(_Invoice.iResItemId), _Token.iCurrUserId, iCopies);
							try
							{
								// Success only needs a non-null DataSet with at least one table,
								// but the key and type are read from table index 1; if that table
								// or its columns are missing, the empty catch leaves the key and
								// type as they were before the save.
								bStatus = (dsResult != null && dsResult.Tables.Count > 0);
								if (bStatus)
								{
									try
									{
										_Invoice.iInvoiceInternalKey = Convert.ToInt32(dsResult.Tables[1].Rows[0]["iInvoiceInternalKey"]);
										_Invoice.InvoiceType = (EZCommon.eInvoiceType_t)Convert.ToInt32(dsResult.Tables[1].Rows[0]["iInvoiceType"]);
									}
									catch
									{
									}
									// These return fields keep the saved key, type and amount;
									// _iRetVal_InvoiceInternalKey is checked again near the end to
									// choose the failure log text.
									_iRetVal_InvoiceInternalKey = _Invoice.iInvoiceInternalKey;
									_eRetVal_InvoiceType = _Invoice.InvoiceType;
									_cRetVal_InvoiceAmount = _Invoice.cAmount;
									_bInvoiceCreatedSuccess = true;
								}
							}
							catch (Exception ex)
							{
								bStatus = false;
								CLogger.LogErr("_Invoice.DBInsert Failed.3 !!", ex);
							}
							if (!bStatus)
							{
								CLogger.LogErr("_Invoice.DBInsert Failed.2 !!");
							}
							if (bStatus)
							{
								// Copies the returned rows into the local database. If this fails,
								// bStatus turns false while _bInvoiceCreatedSuccess stays true,
								// which leads to the partial-success message and the form still
								// closing at the end.
								bStatus = InsInvoiceToLocalDB(dsResult);
								bStatus_UpdLocalTbls = bStatus;
							}
							else
							{
								// Message 12 is shown here only when the DataSet check or key
								// handling failed; the outer else shows it again with extra text.
								CMsg.Show(_Token, _mdb.Msg(12, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
							}
							if (!bStatus)
							{
								CLogger.LogErr(_mdb.Msg(12, _Token.eLang) + "\n Invoice Created on db: " + _bInvoiceCreatedSuccess + "\nUpdLocalTbls: " + bStatus_UpdLocalTbls);
							}
						}
						if (bStatus)
						{
							// The join insert and exchange-rate update results are only logged and
							// never change bStatus.
							bool bJoinIns = InsInvoiceJoin(lstJoinLines);
							CLogger.LogErr("Insert InvoiceJoin: " + bJoinIns);
							bool bExchangeRateUpd = Upd_Orders_cExchangeRate();
							CLogger.LogErr("Upd_Orders_cExchangeRate: " + bExchangeRateUpd);
							// Each coupon at index i is matched to the page inputs "tbcPrice;i"
							// and "chkYesNo;i", so the list order must match the page's element
							// numbering. For example, a price of "0" or unreadable text gives 0
							// and the coupon is skipped, while "12.5" with the box checked links
							// the coupon to this invoice's key and saves it.
							if (_lstCouponsForInvoice != null)
							{
								CDBInterface data = new CDBInterface(_mdb, _Service);
								for (int i = 0; i < _lstCouponsForInvoice.Count; i++)
								{
									decimal value = default(decimal);
									HtmlElement elementById = webBrowser1.Document.GetElementById("tbcPrice;" + i);
									try
									{
										value = Convert.ToDecimal(elementById.GetAttribute("value"));
									}
									catch
									{
										value = default(decimal);
									}
									if (value != 0m)
									{
										elementById = webBrowser1.Document.GetElementById("chkYesNo;" + i);
										// The checked attribute is compared with the text of true,
										// that is "True".
										if (elementById.GetAttribute("checked") == true.ToString())
										{
											CCouponInvoiceLine couponLine = (CCouponInvoiceLine)_lstCouponsForInvoice[i];
											((FrmInvoice_LineToLoad_Coupon)couponLine).iInvoiceInternalKey = _Invoice.iInvoiceInternalKey;
											couponLine.Data = data;
											// Each saved coupon overwrites bStatus, so only the
											// last updated coupon's result decides whether later
											// stages run.
											bStatus = couponLine.Upd();
										}
									}
								}
							}
							// This check on _Token.iItemId and bSafeMode, repeated below, only
							// gates extra trace logging and never changes the flow.
							if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode)
							{
								CLogger.LogErr("Coupons done");
							}
							if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode)
							{
								CLogger.LogErr("Commission done");
							}
						}
						else
						{
							// Reached when the save itself failed in either mode.
							CMsg.Show(_Token, _mdb.Msg(12, _Token.eLang) + "\nDB Insert Falied", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
						}
					}
					catch (Exception ex2)
					{
						// Any unexpected exception in the save stage ends here and clears bStatus,
						// which skips the drawer, verification and printing stages.
						CLogger.LogErr("frmInvoice.Insert into DB, bStatus: " + bStatus, ex2);
						bStatus = false;
					}
				}
				// bStatus_Repl is set true here and never changed afterwards, so the checks that
				// combine it with bStatus depend on bStatus alone.
				bStatus_Repl = true;
				if (bStatus)
				{
					// The cash drawer opens only for Invoice_And_Receipt, Invoice_Receipt and
					// Receipt; Receipt_Sales is not in the list. Errors from the event are
					// ignored.
					if (_Invoice.InvoiceType == EZCommon.eInvoiceType_t.eInvoiceType_Invoice_And_Receipt || _Invoice.InvoiceType == EZCommon.eInvoiceType_t.eInvoiceType_Invoice_Receipt || _Invoice.InvoiceType == EZCommon.eInvoiceType_t.eInvoiceType_Receipt)
					{
						try
						{
							if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode)
							{
								CLogger.LogErr("Open drawer");
							}
							_Token.GeneralEvent.RaiseEvent("OpenDrawer", "");
						}
						catch
						{
						}
					}
					if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode)
					{
						CLogger.LogErr("Open drawer done");
					}
					bool bPaidMarks = false;
					try
					{
						// Marks the related items as paid for the new invoice; a failure or false
						// result is only logged and does not stop printing.
						bPaidMarks = CPaidProcs.Upd_Paid_Marks(new CDBInterface(_mdb, _Service), _Invoice, eResPaidMark_WhatChanged_t.eResPaidMark_WhatChanged_t_New_Invoice);
					}
					catch (Exception ex3)
					{
						CLogger.LogErr("frmInvoice.btUpdate.Upd_Paid_Marks Failed!", ex3);
					}
					if (!bPaidMarks)
					{
						CLogger.LogErr("frmInvoice.btUpdate.Upd_Paid_Marks, Return Failed!");
					}
					MarkDirty_Orders(_Invoice);
				}
				if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode)
				{
					CLogger.LogErr("6699 1");
				}
				bInvUpdCheck = true;
				try
				{
					EZCommon.eInvoiceType_t eInvoiceType;
					if (bStatus && bStatus_Repl)
					{
						if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode)
						{
							CLogger.LogErr("6699 2");
						}
						// Verification step: the header row for this invoice item id and key must
						// exist, or bStatus becomes false. The numbers are placed into the text in
						// place of the @ names.
						sSql = "select count(iInvoiceInternalKey) from InvoiceHeader where iItemId = @iItemId and iInvoiceInternalKey = @iInvoiceInternalKey";
						sSql = sSql.Replace("@iItemId", _GGlobals.Item.iInvoiceItemId.ToString());
						sSql = sSql.Replace("@iInvoiceInternalKey", _Invoice.iInvoiceInternalKey.ToString());
						bStatus = _mdb.ExecuteIntScalar(sSql) > 0;
						if (bStatus)
						{
							// The checks use the form's _eInvoiceType, not _Invoice.InvoiceType,
							// which may have been replaced from the server result above.
							eInvoiceType = _eInvoiceType;
							// At least one line row is required only for these types; receipt
							// types are left out because their lines may have been cleared before
							// saving.
							switch (eInvoiceType)
							{
							case EZCommon.eInvoiceType_t.eInvoiceType_Invoice:
							case EZCommon.eInvoiceType_t.eInvoiceType_Invoice_Receipt:
							case EZCommon.eInvoiceType_t.eInvoiceType_Resevation:
							case EZCommon.eInvoiceType_t.eInvoiceType_Invoice_And_Receipt:
							case EZCommon.eInvoiceType_t.eInvoiceType_Void:
							case EZCommon.eInvoiceType_t.eInvoiceType_DownPayment:
								if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode)
								{
									CLogger.LogErr("6699 3");
								}
								sSql = "select count(iInvoiceInternalKey) from InvoiceLines where iItemId = @iItemId and iInvoiceInternalKey = @iInvoiceInternalKey";
								sSql = sSql.Replace("@iItemId", _GGlobals.Item.iInvoiceItemId.ToString());
								sSql = sSql.Replace("@iInvoiceInternalKey", _Invoice.iInvoiceInternalKey.ToString());
								bStatus = _mdb.ExecuteIntScalar(sSql) > 0;
								// When no lines are found, bInvUpdCheck goes false and each
								// included line is logged with the key for diagnosis.
								if (!bStatus)
								{
									bInvUpdCheck = false;
									foreach (CInvoiceLine lstInvoiceLine in _Invoice.lstInvoiceLines)
									{
										if (lstInvoiceLine.bInclude)
										{
											CLogger.LogErr("Invoice Line: iInvoiceInternalKey: " + _Invoice.iInvoiceInternalKey + " - " + lstInvoiceLine.ToString());
										}
									}
								}
								break;
							}
						}
						if (bStatus)
						{
							eInvoiceType = _eInvoiceType;
							// At least one tender row is required for types that carry payments.
							if (eInvoiceType == EZCommon.eInvoiceType_t.eInvoiceType_Receipt || eInvoiceType == EZCommon.eInvoiceType_t.eInvoiceType_Invoice_Receipt || eInvoiceType == EZCommon.eInvoiceType_t.eInvoiceType_Receipt_Sales)
							{
								if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode)
								{
									CLogger.LogErr("6699 4");
								}
								sSql = "select count(iInvoiceInternalKey) from InvoiceTender where iItemId = @iItemId and iInvoiceInternalKey = @iInvoiceInternalKey";
								sSql = sSql.Replace("@iItemId", _GGlobals.Item.iInvoiceItemId.ToString());
								sSql = sSql.Replace("@iInvoiceInternalKey", _Invoice.iInvoiceInternalKey.ToString());
								bStatus = _mdb.ExecuteIntScalar(sSql) > 0;
								if (!bStatus)
								{
									bInvUpdCheck = false;
									foreach (CInvoiceTenderLine lstTenderLine in _Invoice.lstTenderLines)
									{
										CLogger.LogErr("Invoice Tender Line: iInvoiceInternalKey: " + _Invoice.iInvoiceInternalKey + " - " + lstTenderLine.ToString());
									}
								}
							}
						}
						// Message 93 is shown once if lines or tenders were missing; a missing
						// header alone only clears bStatus, without this message.
						if (!bInvUpdCheck)
						{
							CMsg.Show(_Token, _mdb.Msg(93, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Hand);
						}
					}
					if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode)
					{
						CLogger.LogErr("6699 5");
					}
					if (bStatus)
					{
						bool bPosPrinter = _Token.PrintSettings.bPosPrinter;
						try
						{
							bool bHasSlip = false;
							List<CInvoiceTenderLine> list;
							// For Invoice_And_Receipt the payments belong to the separate receipt
							// document, so its tender lines are used.
							if (_eInvoiceType == EZCommon.eInvoiceType_t.eInvoiceType_Invoice_And_Receipt)
							{
								list = _Reciept.lstTenderLines;
							}
							else
							{
								list = _Invoice.lstTenderLines;
							}
							// Stops at the first tender with non-empty sSlipXml; a null list means
							// there are no slips to print.
							for (int j = 0; list != null && !bHasSlip && j < list.Count; j++)
							{
								if (list[j].sSlipXml.Length > 0)
								{
									bHasSlip = true;
								}
							}
							if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode)
							{
								CLogger.LogErr("6699 6");
							}
							if (bHasSlip)
							{
								if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode)
								{
									CLogger.LogErr("6699 7");
								}
								string sOrigPrinter = "";
								string sAltPrn = "";
								// Without a POS printer, the optional parameter
								// sAltPrn_EZCreditSlip names a printer that is made the system
								// default while slips print. Values of length 0 or 1 count as
								// unset, and the current default name is saved so it can be
								// restored.
								if (!bPosPrinter)
								{
									if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode)
									{
										CLogger.LogErr("6699 8");
									}
									try
									{
										sAltPrn = _mdb.GetParam("sAltPrn_EZCreditSlip");
									}
									catch
									{
										sAltPrn = "";
									}
									if (sAltPrn == null)
									{
										sAltPrn = "";
									}
									if (sAltPrn.Length > 1)
									{
										try
										{
											if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode)
											{
												CLogger.LogErr("6699 9");
											}
											sOrigPrinter = new PrintDocument().PrinterSettings.PrinterName;
											CMisc2.SetDefaultPrinter(sAltPrn);
										}
										catch (Exception ex4)
										{
											CLogger.LogErr("EZCredit.sAltPrn_EZCreditSlip", ex4);
										}
									}
								}
								// Goes through every tender line; lines without slip text print
								// nothing but still reach the restore step at the end of the loop.
								for (int k = 0; k < list.Count; k++)
								{
									if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode)
									{
										CLogger.LogErr($"6699 10 {k}");
									}
									CInvoiceTenderLine cInvoiceTenderLine = list[k];
									// Slips for payments cleared by EMV are skipped, presumably because
									// the terminal prints those slips itself.
									string sSlipXml = cInvoiceTenderLine.sSlipXml;
									if (cInvoiceTenderLine.ClearedByEmv)
									{
										sSlipXml = "";
									}
									if (sSlipXml.Length > 0)
									{
										// A POS printer prints the slip directly; otherwise a
										// modal preview window is shown.
										if (bPosPrinter)
										{
											if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode)
											{
												CLogger.LogErr($"6699 11");
											}
											CPrintingProcs.PosPrint_CCSlip(_Token, _mdb, sSlipXml);
										}
										else
										{
											if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode)
											{
												CLogger.LogErr($"6699 12");
											}
											// With an alternate printer, narrow display flags are
											// placed right after the opening NewDataSet tag. The
											// width comes from iNarrowDisplayWidth, or 150 when
											// that value is missing, zero or unreadable; for
											// example an absent parameter gives
											// <NewDataSet><bNarrowDisplay>1</bNarrowDisplay><iNarrowDisplayWidth>150</iNarrowDisplayWidth>
											// followed by the original content.
											if (sAltPrn.Length > 1)
											{
												if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode)
												{
													CLogger.LogErr($"6699 13");
												}
												int iNarrowDisplayWidth = 0;
												try
												{
													iNarrowDisplayWidth = Convert.ToInt32(_mdb.GetParam("iNarrowDisplayWidth"));
												}
												catch
												{
												}
												if (iNarrowDisplayWidth == 0)
												{
													iNarrowDisplayWidth = 150;
												}
												sSlipXml = sSlipXml.Replace("<NewDataSet>", "<NewDataSet><bNarrowDisplay>1</bNarrowDisplay><iNarrowDisplayWidth>" + iNarrowDisplayWidth + "</iNarrowDisplayWidth>");
											}
											if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode)
											{
												CLogger.LogErr($"6699 14");
											}
											frmSimpleHtml frmHtml = new frmSimpleHtml(_Token);
											frmHtml.sTitle = _Token.Dictionary.Translate("EZCredit", _Token.eLang);
											frmHtml.sXslPath = XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "EZCredit_Slip.xsl");
											if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode)
											{
												CLogger.LogErr($"6699 15");
											}
											frmHtml.sXML = sSlipXml;
											// The slip text is passed twice: as XML for the XSL
											// display, and after the "EZCCSlip;" prefix as the
											// print parameter string.
											frmHtml.sPosPrintParams = "EZCCSlip;" + sSlipXml;
											// The HTML is built at 500 by 360 before sAltPrn is
											// assigned. Both branches below open the same modal
											// dialog, so the loop waits until the user closes each
											// slip.
											frmHtml.LoadHtml(500, 360, _mdb);
											frmHtml.sAltPrn = sAltPrn;
											if (sAltPrn.Length > 1)
											{
												if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode)
												{
													CLogger.LogErr($"6699 16");
												}
												frmHtml.ShowDialog(this);
											}
											else
											{
												if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode)
												{
													CLogger.LogErr($"6699 17");
												}
												frmHtml.ShowDialog(this);
											}
										}
									}
									if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode)
									{
										CLogger.LogErr($"6699 18");
									}
									// This runs inside the loop, so with an alternate printer the
									// message and the restore request happen once per tender line,
									// even lines that printed nothing. The printer name saved
									// earlier is sent with the event.
									if (sAltPrn.Length > 1 && !bPosPrinter)
									{
										if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode)
										{
											CLogger.LogErr($"6699 19");
										}
										CMsg.Show(_Token, _Token.Dictionary.Translate("DefaultPrinter", _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
										_Token.GeneralEvent.RaiseEvent("SetDefalutPrinter", sOrigPrinter);
									}
								}
							}
							if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode)
							{
								CLogger.LogErr($"6699 20");
							}
						}
						catch (Exception ex5)
						{
							// A slip printing error clears only its own flag; bStatus is
							// untouched, so the invoice itself is still printed.
							CLogger.LogErr("frmInvoice.Print Credit Card Slips:", ex5);
							bStatus_CCSlipPrint = false;
						}
					}
					if (bStatus && bStatus_Repl)
					{
						if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode)
						{
							CLogger.LogErr($"6699 21");
						}
						try
						{
							// Maps the invoice type to a slip type: Invoice_Receipt, Invoice,
							// Receipt and Void have their own slip types, and every other type,
							// including Invoice_And_Receipt, uses the invoice slip.
							ePrnSlipType_t eSlipType = ePrnSlipType_t.ePrnSlipType_Invoice;
							eInvoiceType = _eInvoiceType;
							switch (eInvoiceType)
							{
							case EZCommon.eInvoiceType_t.eInvoiceType_Invoice_Receipt:
								eSlipType = ePrnSlipType_t.ePrnSlipType_Invoice_Receipt;
								break;
							case EZCommon.eInvoiceType_t.eInvoiceType_Invoice:
								eSlipType = ePrnSlipType_t.ePrnSlipType_Invoice;
								break;
							case EZCommon.eInvoiceType_t.eInvoiceType_Receipt:
								eSlipType = ePrnSlipType_t.ePrnSlipType_Receipt;
								break;
							case EZCommon.eInvoiceType_t.eInvoiceType_Void:
								eSlipType = ePrnSlipType_t.ePrnSlipType_Void_Invoice;
								break;
							default:
								eSlipType = ePrnSlipType_t.ePrnSlipType_Invoice;
								break;
							}
							// The POS path is taken only when a POS printer is set and that slip
							// type is enabled for POS printing.
							if (_Token.PrintSettings.bPosPrinter && _Token.PrintSettings.bPosPrint(eSlipType))
							{
								if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode)
								{
									CLogger.LogErr($"6699 22");
								}
								_Invoice.PosPrinterPrint(_Token.Dictionary, _GGlobals.Item, _Invoice.iInvoiceInternalKey, (eLang_t)_Client.iLang);
								// After POS printing, the header is marked printed locally, and
								// online clients also report it to the service, which is created
								// first if it is null.
								sSql = "UPDATE InvoiceHeader SET bPrint = 1 WHERE iItemId = " + _GGlobals.Item.iInvoiceItemId + " and iInvoiceInternalKey = " + _Invoice.iInvoiceInternalKey;
								_mdb.ExecuteSQL(sSql);
								if (_Token.eAppMode == AppMode.eAppMode_OnlineClient)
								{
									try
									{
										if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode)
										{
											CLogger.LogErr($"6699 23");
										}
										if (_Service == null)
										{
											_Service = new CWebService(_Token);
										}
										_Service.InvoiceSetPrint(_GGlobals.Item.iInvoiceItemId, _Invoice.iInvoiceInternalKey);
									}
									catch (Exception ex6)
									{
										CLogger.LogErr("CInvoice.OnLine.Service.InvoiceSetPrint ", ex6);
									}
								}
								// For Invoice_And_Receipt the separate receipt is printed and
								// marked in the same way with its own key.
								if (_eInvoiceType == EZCommon.eInvoiceType_t.eInvoiceType_Invoice_And_Receipt)
								{
									if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode)
									{
										CLogger.LogErr($"6699 24");
									}
									_Reciept.PosPrinterPrint(_Token.Dictionary, _GGlobals.Item, _Reciept.iInvoiceInternalKey, (eLang_t)_Client.iLang);
									sSql = "UPDATE InvoiceHeader SET bPrint = 1 WHERE iItemId = " + _GGlobals.Item.iInvoiceItemId + " and iInvoiceInternalKey = " + _Reciept.iInvoiceInternalKey;
									_mdb.ExecuteSQL(sSql);
									if (_Token.eAppMode == AppMode.eAppMode_OnlineClient)
									{
										try
										{
											if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode)
											{
												CLogger.LogErr($"6699 25");
											}
											if (_Service == null)
											{
												_Service = new CWebService(_Token);
											}
											_Service.InvoiceSetPrint(_GGlobals.Item.iInvoiceItemId, _Reciept.iInvoiceInternalKey);
										}
										catch (Exception ex7)
										{
											CLogger.LogErr("CInvoice.OnLine.Service.InvoiceSetPrint ", ex7);
										}
									}
									if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode)
									{
										CLogger.LogErr($"6699 26");
									}
								}
							}
							else
							{
								if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode)
								{
									CLogger.LogErr($"6699 27");
								}
								// Preview defaults to on. A bInvShowBeforePrint value turns it off
								// unless it equals "True", and Print receives the opposite of
								// bPreview as its fourth argument.
								bool bPreview = true;
								string param = _mdb.GetParam("bInvShowBeforePrint");
								if (param != null)
								{
									bPreview = param == true.ToString();
								}
								bool isReceiptPrinter = true;
								_Invoice.Print(this, _GGlobals.Item, _Invoice.iInvoiceInternalKey, !bPreview, null, isReceiptPrinter);
								if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode)
								{
									CLogger.LogErr($"6699 28");
								}
								// The receipt is printed only once it has a nonzero key.
								if (_eInvoiceType == EZCommon.eInvoiceType_t.eInvoiceType_Invoice_And_Receipt && _Reciept.iInvoiceInternalKey != 0)
								{
									_Reciept.Print(this, _GGlobals.Item, _Reciept.iInvoiceInternalKey, !bPreview, null, isReceiptPrinter);
								}
								// Unless bInvShowPrintOriginalOnly is "True", a second copy is
								// printed when the header already shows bPrint = 1. For example, a
								// count of 1 leads to a 500 ms pause and then a second print of
								// the invoice, and of the receipt when there is one.
								if (!(_mdb.GetParam("bInvShowPrintOriginalOnly") == true.ToString()))
								{
									if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode)
									{
										CLogger.LogErr($"6699 29");
									}
									sSql = "select count(iItemId) from InvoiceHeader WHERE iItemId = " + _GGlobals.Item.iInvoiceItemId + " and iInvoiceInternalKey = " + _Invoice.iInvoiceInternalKey + " and bPrint = 1";
									if (_mdb.ExecuteIntScalar(sSql) > 0)
									{
										if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode)
										{
											CLogger.LogErr($"6699 30");
										}
										Thread.Sleep(500);
										_Invoice.Print(this, _GGlobals.Item, _Invoice.iInvoiceInternalKey, !bPreview, null, isReceiptPrinter);
										if (_eInvoiceType == EZCommon.eInvoiceType_t.eInvoiceType_Invoice_And_Receipt && _Reciept.iInvoiceInternalKey != 0)
										{
											_Reciept.Print(this, _GGlobals.Item, _Reciept.iInvoiceInternalKey, !bPreview, null, isReceiptPrinter);
										}
									}
									if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode)
									{
										CLogger.LogErr($"6699 31");
									}
								}
							}
							// The print flag is used only in the final error log.
							bStatus_Print = true;
						}
						catch (Exception ex8)
						{
							bStatus_Print = false;
							CLogger.LogErr("frmInvoice.Update.Print Failed!", ex8);
						}
					}
					else
					{
						// A positive saved key means the server save succeeded earlier, so the log
						// reports a later failure; otherwise it reports a failed save.
						if (_iRetVal_InvoiceInternalKey > 0)
						{
							CLogger.LogErr("frmInvoice, Invoice Updated but Replicate Failed!");
						}
						else
						{
							CLogger.LogErr("frmInvoice, Insert into DB return False!");
						}
					}
				}
				catch (Exception ex9)
				{
					// Catches errors from verification and printing; bStatus keeps whatever value
					// it had before the error.
					CLogger.LogErr("frmInvoice.Print Original", ex9);
				}
				if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode)
				{
					CLogger.LogErr($"6699 32");
				}
				this.Cursor = Cursors.Default;
				// The form closes when everything succeeded, or when the invoice was at least
				// created. For example, a server save that succeeds followed by a failed local
				// copy gives bStatus false and _bInvoiceCreatedSuccess true, so all stage flags
				// are logged, message 472 is shown and the form still closes.
				if (bStatus || _bInvoiceCreatedSuccess)
				{
					if (!bStatus && _bInvoiceCreatedSuccess)
					{
						if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode)
						{
							CLogger.LogErr($"6699 33");
						}
						CLogger.LogErr("frmInvoice.Update.SomeErrs" + " ~_bInvoiceCreatedSuccess: " + _bInvoiceCreatedSuccess + " ~bStatus_UpdLocalTbls: " + bStatus_UpdLocalTbls + " ~bInvUpdCheck: " + bInvUpdCheck + " ~bStatus_CCSlipPrint: " + bStatus_CCSlipPrint + " ~bStatus_Print: " + bStatus_Print);
						CMsg.Show(_Token, _mdb.Msg(472, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Hand);
					}
					// As a dialog the form returns OK to its opener. Otherwise it closes itself
					// and then raises OnReplBroughtData.
					if (_bIsDialog)
					{
						if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode)
						{
							CLogger.LogErr($"6699 333");
						}
						base.DialogResult = DialogResult.OK;
					}
					else
					{
						if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode)
						{
							CLogger.LogErr($"6699 334");
						}
						Close();
						if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode)
						{
							CLogger.LogErr($"6699 335");
						}
						_Token.GeneralEvent.RaiseEvent("OnReplBroughtData", "");
						if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode)
						{
							CLogger.LogErr($"6699 336");
						}
					}
				}
				if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode)
				{
					CLogger.LogErr($"6699 34");
				}
			}
			// Resets the cursor again at method level, outside the block that holds the first
			// reset.
			this.Cursor = Cursors.Default;
			if (_Token.iItemId == 6699 || _Token.iItemId == 6969 || _Token.bSafeMode)
			{
				CLogger.LogErr($"6699 35");
			}
		}
	}
}
