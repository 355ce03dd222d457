/*
 * Models an item's expense lines and writes them either as SQL text through the CMdb object or,
 * when a CWebService is set, through its InsUpdExpense call. A CExpenseLine loads its expense
 * type's rates when its type id is set. Once it has both a type id and a nonzero input amount, it
 * recomputes its net, VAT and booked amounts, and the depreciation type also builds yearly child
 * lines in _lstChilds. CExpenseLinesList loads top-level lines with their children and remarks,
 * saves the changed ones, and sums their amounts. Saving a parent also saves its children, after
 * handing them the parent's ids, and then its remark.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Data;
using System.Globalization;
using System.Security.Cryptography;
using System.Resources;
using EZCommon;
using EZdb;
using EZBrain;
using EZMisc;

namespace GarveZo
{
	/// <summary>
	/// One expense row; a row with iParentLineId 0 is top-level, and a depreciation parent owns one
	/// child row per later year in _lstChilds.
	/// </summary>
	public class CExpenseLine
	{
		private DateTime _dtCreated = dt.Now();
		public int iLineId, iParentLineId;
		public Int16 iHPIndex;
		public Int16 iItemId;
		public int iSubItemId;
		public Int16 iRoomId;
		/// <summary>
		/// May be negative; both the type lookup and the saved value use its absolute value.
		/// </summary>
		private Int16 _iExpenseId;
		private eExpenseType_t _eExpenseType;
		/// <summary>
		/// _cPartiality, _cDepreciation and _cVatPartiality are percentages read from
		/// ExpensesTypes, with null read as 0.
		/// </summary>
		private decimal _cPartiality;
		private decimal _cDepreciation;
		private decimal _cVatPartiality;
		/// <summary>
		/// Set by the type, amount and date setters; UpdDB saves only lines where it is true, and a
		/// save or a load clears it.
		/// </summary>
		public bool bChanged;
		private DateTime _dtValue;
		private decimal _cInputAmount;
		private decimal _cAmountNoVat;
		private decimal _cVat;
		private decimal _cAmount;
		private bool _bHasChild;
		private string _sSQL_Ins;
		private string _sSQL_Upd;
		private string _sSQLDel;
		private string sSQL;
		/// <summary>
		/// VAT rate in percent: with 17, a gross 117 splits into net 100.
		/// </summary>
		private decimal _cCurrVat;
		private CMdb _mdb;
		/// <summary>
		/// While _Service is null, lines are written by SQL through _mdb; otherwise writes go
		/// through the service.
		/// </summary>
		private CWebService _Service;
		private CDBInterface _DBInterface;		

		/// <summary>
		/// Children of a depreciation parent, filled by CalcLine or LoadFromDB; null until first
		/// needed.
		/// </summary>
		public CExpenseLinesList _lstChilds;
		public bool bRemarkChanged;
		/// <summary>
		/// Saved by InsUpd only when bRemarkChanged is set.
		/// </summary>
		public string sRemark = "";

		public CWebService Service
		{
			// Both setters rebuild _DBInterface so that it always pairs the current _mdb and
			// _Service, which remark saving uses.
			set{ _Service = value; _DBInterface = new CDBInterface(_mdb, _Service);}
		}

		public CMdb mdb
		{
			set{ _mdb = value; _DBInterface = new CDBInterface(_mdb, _Service);}
		}

		/// <summary>
		/// Only this constructor prepares the SQL templates that Delete and InsUpd use on the
		/// database path.
		/// </summary>
		public CExpenseLine(CMdb a_mdb, decimal a_cCurrVat)
		{			
			_mdb = a_mdb;
			_DBInterface = new CDBInterface(_mdb, _Service);
			_cCurrVat = a_cCurrVat;
			// Removes the line together with every row whose parent id is this line.
			_sSQLDel = "DELETE FROM tblExpenses WHERE iItemId = @iItemId and (iLineId = @iLineId OR iParentLineId = @iLineId)";
			// InsUpd replaces the placeholders with text; the date placeholders are already
			// wrapped in quotes here.
			_sSQL_Ins = "INSERT INTO tblExpenses (iItemId, iHPIndex, iLineId, iSubItemId, iRoomId, " +
									"iParentLineId, iExpenseId, dtCreated, dtValue, cInputAmount, cAmountNoVat, " +
									"cVat, cAmount, bHasChilds, dtRepl) VALUES (@iItemId, @iHPIndex, @iLineId, @iSubItemId, @iRoomId, " +
									"@iParentLineId, @iExpenseId, '@dtCreated', '@dtValue', @cInputAmount, @cAmountNoVat, " +
									"@cVat, @cAmount, @bHasChilds, '@dtNow')";
			_sSQL_Upd = "UPDATE tblExpenses SET iSubItemId = @iSubItemId, iRoomId = @iRoomId, " +
									"iParentLineId = @iParentLineId, iExpenseId = @iExpenseId, dtCreated = '@dtCreated', " +
									"dtValue = '@dtValue', cInputAmount = @cInputAmount, cAmountNoVat = @cAmountNoVat, " +
									"cVat = @cVat, cAmount = @cAmount, bHasChilds = @bHasChilds, dtRepl = '@dtNow' " +
									"WHERE iItemId = @iItemId and iLineId = @iLineId";
		}

		/// <summary>
		/// Leaves _mdb null and builds no SQL templates, so setting iExpenseId loads no type rates
		/// on such a line.
		/// </summary>
		public CExpenseLine(CWebService a_Service, decimal a_cCurrVat)
		{			
			_Service = a_Service;
			_DBInterface = new CDBInterface(_mdb, _Service);
			_cCurrVat = a_cCurrVat;
		}

		public Int16 iExpenseId
		{
			get
			{
				return _iExpenseId;
			}
			set
			{
				_iExpenseId = value;
				// Without _mdb, neither the type rates nor a recalculation are applied.
				if(_mdb != null)
				{
					string strSQL = "SELECT iExpenseType, case when cPartiality is null then 0 else cPartiality end as cPartiality1," +
						" case when cDepreciation is null then 0 else cDepreciation end as cDepreciation1," +
						" case when cVatPartiality is null then 0 else cVatPartiality end as cVatPartiality1" +
						" from ExpensesTypes WHERE iExpenseId = ";
					strSQL += Math.Abs(_iExpenseId);

					DataSet ds = _mdb.ds(strSQL);
					// When no type row is found, the previous type and rates stay.
					if(ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
					{
						_eExpenseType = (eExpenseType_t)Convert.ToInt32(ds.Tables[0].Rows[0]["iExpenseType"]);
						_cPartiality = Convert.ToDecimal(ds.Tables[0].Rows[0]["cPartiality1"]);
						_cDepreciation = Convert.ToDecimal(ds.Tables[0].Rows[0]["cDepreciation1"]);
						_cVatPartiality = Convert.ToDecimal(ds.Tables[0].Rows[0]["cVatPartiality1"]);
					}
					bChanged = true;
					// Lines still without an amount, such as ones being loaded, are not
					// recalculated here.
					if(_cInputAmount != 0)
						this.CalcLine();
				}
			}
		}

		public decimal cInputAmount
		{
			get
			{
				return _cInputAmount;
			}
			set
			{
				_cInputAmount = value;
				bChanged = true;
				// Recalculation needs a type id, whose rates must already have been loaded through
				// iExpenseId.
				if(Math.Abs(_iExpenseId) > 0) this.CalcLine();
			}
		}

		public decimal cAmountNoVat
		{
			get
			{
				return _cAmountNoVat;
			}
			set
			{
				_cAmountNoVat = value;
			}
		}

		public decimal cVat
		{
			get
			{
				return _cVat;
			}
			set
			{
				_cVat = value;
			}
		}

		public decimal cAmount
		{
			get
			{
				return _cAmount;
			}
			set
			{
				_cAmount = value;
			}
		}

		public DateTime dtValue
		{
			get
			{
				return _dtValue;
			}
			set
			{
				_dtValue = value;
				bChanged = true;
				// Only the depreciation type depends on the date, through its first-year share.
				if(Math.Abs(_iExpenseId) > 0 && _cInputAmount != 0)
					this.CalcLine();
			}
		}

		public DateTime dtCreated
		{
			get
			{
				return _dtCreated;
			}
			set
			{
				_dtCreated = value;
			}
		}

		public bool bHasChild
		{
			get
			{
				return _bHasChild;
			}
			set
			{
				_bHasChild = value;
			}
		}

		/// <summary>
		/// Copies stored amounts without recalculating and without marking the line changed;
		/// LoadFromDB calls it after the setters so that the loaded figures are kept.
		/// </summary>
		public void SetLine(decimal a_cInputAmount, decimal a_cAmountNoVat, decimal a_cVat, decimal a_Amount)
		{
			_cInputAmount = a_cInputAmount;
			_cAmountNoVat = a_cAmountNoVat;
			_cVat = a_cVat;
			_cAmount = a_Amount;
		}

		/// <summary>
		/// Derives the net, VAT and booked amounts from the input amount and the type's rates;
		/// types other than the three cases below leave the values unchanged.
		/// </summary>
		private void CalcLine()
		{
			decimal cAmount;

			switch(_eExpenseType)
			{
				// Refund: with VAT partiality 100 and rate 17, input 117 gives net 100, VAT 17 and
				// amount 100; with VAT partiality 0, net is the whole input and VAT is 0.
				case eExpenseType_t.refund:
					_bHasChild = false;
					if(_cVatPartiality > 0)		_cAmountNoVat = _cInputAmount / (Convert.ToDecimal(1) + (_cCurrVat / Convert.ToDecimal(100)));
					else						_cAmountNoVat = _cInputAmount;
					_cVat = (_cInputAmount - _cAmountNoVat) * (_cVatPartiality / Convert.ToDecimal(100));
					_cAmount = _cAmountNoVat;
					break;
				// Deduction first keeps the partiality share: input 234 at 50 percent gives 117,
				// which then splits like a refund into net 100 and VAT 17.
				case eExpenseType_t.deduction:
					_bHasChild = false;
					cAmount = _cInputAmount * (_cPartiality / Convert.ToDecimal(100));
					if(_cVatPartiality > 0)		_cAmountNoVat = cAmount / (Convert.ToDecimal(1) + (_cCurrVat / Convert.ToDecimal(100)));
					else						_cAmountNoVat = cAmount;
					_cVat = (cAmount - _cAmountNoVat) * (_cVatPartiality / Convert.ToDecimal(100));
					_cAmount = _cAmountNoVat;
					break;
				case eExpenseType_t.depreciation:
					// Child lines skip the whole calculation and keep the slices their parent gave
					// them.
					if(iParentLineId == 0)		//if only parent line
					{
						_bHasChild = true;
						if(_cVatPartiality > 0)		_cAmountNoVat = _cInputAmount / (Convert.ToDecimal(1) + (_cCurrVat / Convert.ToDecimal(100)));
						else						_cAmountNoVat = _cInputAmount;
						_cVat = (_cInputAmount - _cAmountNoVat) * (_cVatPartiality / Convert.ToDecimal(100));
					
						// The first-year share counts the days from the value date to the year's
						// end over 365: day 60 gives 306/365, so net 1000 at 20 percent books
						// 167.67.
						decimal cAmountYearRefund = (((Convert.ToDecimal(365) - Convert.ToDecimal(_dtValue.DayOfYear) + 1) / Convert.ToDecimal(365))) * (_cDepreciation / Convert.ToDecimal(100)) * _cAmountNoVat;
						cAmount = cAmountYearRefund;
						_cAmount = cAmount;

						// Full-year slice: 200 for net 1000 at 20 percent.
						decimal cAmountPerYear = _cAmountNoVat * (_cDepreciation/100);
						ArrayList lstLines = new ArrayList();
						// Splits the rest of the net amount into yearly slices of cAmountPerYear,
						// the last slice taking whatever remains. With net 1000 and first year
						// 167.67 at 200 per year this yields 200, 200, 200, 200, 32.33. A zero
						// cAmountPerYear (no depreciation rate) yields no slices.
						while(cAmount < _cAmountNoVat && cAmountPerYear > 0)
						{
							if(_cAmountNoVat - cAmount > cAmountPerYear)
							{
								lstLines.Add(cAmountPerYear);
								cAmount += cAmountPerYear;
							}
							else
							{
								lstLines.Add(_cAmountNoVat - cAmount);
								cAmount += (_cAmountNoVat - cAmount);
							}							
						}
						// Existing children are reused in order and first zeroed, so children
						// beyond the new slice count stay in the list with amount 0.
						if(_lstChilds == null)	_lstChilds = new CExpenseLinesList();
						else					foreach(CExpenseLine ExpenseLine in _lstChilds.lstExpenseLines) ExpenseLine._cAmount = 0;

						for(int i = 0; i < lstLines.Count; i++)
						{
							CExpenseLine oLine;
							if(_lstChilds.lstExpenseLines.Count > i)	oLine = (CExpenseLine)_lstChilds.lstExpenseLines[i];
							else
							{
								oLine = new CExpenseLine(_mdb, _cCurrVat);
								oLine.iParentLineId = iLineId;
								oLine.iItemId = iItemId; oLine.iHPIndex = iHPIndex;
								_lstChilds.lstExpenseLines.Add(oLine);
							}
							// The child takes the type id alone: its setter would recalculate a
							// reused child, which under a parent not yet saved (line id 0) has
							// parent id 0 too and would build slices of its own.
							oLine._iExpenseId = iExpenseId;
							// Child i falls on 1 January of the value year plus i+1, so the first
							// child is dated in the year after the value date.
							oLine._dtCreated = Convert.ToDateTime("01/01/" + ((i + 1) + dtValue.Year));
							oLine._dtValue = oLine._dtCreated;
							cAmount = cInputAmount;
							// Each child carries the parent's input amount, its slice as both net
							// and booked amount, and no VAT.
							oLine.SetLine(cAmount, Convert.ToDecimal(lstLines[i]), Convert.ToDecimal(0), Convert.ToDecimal(lstLines[i]));
						}
					}
					break;
			}
		}

		/// <summary>
		/// Returns true only when a delete was run and reported success; a line that was never
		/// saved returns false.
		/// </summary>
		public bool Delete()
		{
			bool bRetVal = false;
			if(_Service == null)
			{
				sSQL = _sSQLDel;
				sSQL = sSQL.Replace("@iItemId", iItemId.ToString());
				sSQL = sSQL.Replace("@iLineId", iLineId.ToString());
				// A line never saved (id 0) has no row; its id would match every top-level line.
				if(iLineId > 0) bRetVal = _mdb.ExecuteSQL(sSQL);
			}
			else if(iLineId > 0)
			{
				// The leading true selects deletion in the service call.
				bRetVal = (_Service.InsUpdExpense(true, iItemId, iHPIndex, iLineId, 0, 0, 0, false, 0, dt.Now(), dt.Now(), 0, 0, 0, 0) > 0);
			}
			return bRetVal;
		}

		/// <summary>
		/// Inserts a new line or updates a saved one, then saves its children and remark; the
		/// result reflects only this line's own write.
		/// </summary>
		public bool InsUpd()
		{
			bool bIns = false;
			bool bRetVal = false;
			if(_Service == null)
			{				
				if(iLineId > 0)
					sSQL = _sSQL_Upd;
				else
				{
					// An empty new line is not written and keeps its id, so that a later save,
					// once it has an amount, still inserts it.
					if(this.cInputAmount == 0)
						return true;
					// Ids are per item: one more than the largest so far, and 1 for an item with
					// no lines, since a failed or null result falls back to 0.
					sSQL = "select max(iLineId) from tblExpenses where iItemId = " + iItemId;
					try{iLineId = Convert.ToInt32(_mdb.ExecuteScaler(sSQL)); } catch{iLineId = 0;}
					iLineId++;
					sSQL = _sSQL_Ins;
					bIns = true;
				}
				sSQL = sSQL.Replace("@iItemId", iItemId.ToString());
				sSQL = sSQL.Replace("@iLineId", iLineId.ToString());
				sSQL = sSQL.Replace("@iHPIndex", iHPIndex.ToString());
				sSQL = sSQL.Replace("@iSubItemId", iSubItemId.ToString());	
				sSQL = sSQL.Replace("@iRoomId", iRoomId.ToString());	
				sSQL = sSQL.Replace("@iParentLineId", iParentLineId.ToString());	
				sSQL = sSQL.Replace("@iExpenseId", Math.Abs(this.iExpenseId).ToString());
				// Only the date part of dtCreated and dtValue is written.
				sSQL = sSQL.Replace("@dtCreated", _dtCreated.ToString("yyyy-MM-dd"));
				sSQL = sSQL.Replace("@dtValue", _dtValue.ToString("yyyy-MM-dd"));
				// Decimals are written with a point whatever the current culture.
				sSQL = sSQL.Replace("@cInputAmount", _cInputAmount.ToString(CultureInfo.InvariantCulture));
				// @cAmountNoVat must be replaced before @cAmount, whose text it contains.
				sSQL = sSQL.Replace("@cAmountNoVat", _cAmountNoVat.ToString(CultureInfo.InvariantCulture));
				sSQL = sSQL.Replace("@cVat", _cVat.ToString(CultureInfo.InvariantCulture));
				sSQL = sSQL.Replace("@cAmount", _cAmount.ToString(CultureInfo.InvariantCulture));
				sSQL = sSQL.Replace("@bHasChilds", _bHasChild ? "1" : "0");
				sSQL = sSQL.Replace("@dtNow", dt.Now().ToString("yyyy-MM-dd HH:mm:ss"));
				bRetVal = _mdb.ExecuteSQL(sSQL);

				// Children are saved after the parent so that a new parent's id can be passed down
				// first.
				if(_bHasChild && _lstChilds != null)
				{
					if(bIns)
					{
						foreach(CExpenseLine ExpenseLine in _lstChilds.lstExpenseLines)
						{
							ExpenseLine.iItemId = iItemId;
							ExpenseLine.iParentLineId = iLineId;
						}
					}
					// Each child saves itself, and a new child gets the next free id of the item.
					foreach(CExpenseLine ExpenseLine in _lstChilds.lstExpenseLines)
					{
						ExpenseLine.InsUpd();
					}
				}
				// Cleared whatever ExecuteSQL returned.
				this.bChanged = false;

				//Save remark.
				if(bRemarkChanged)
				{
					// The remark is keyed by item and this line's id, so it needs the id assigned
					// above.
					CtblRemarkLine RemarkLine = new CtblRemarkLine(_DBInterface);
					RemarkLine.etblTextRefType = etblTextRefType_t.invoiceexpenses;
					RemarkLine.iItemId = iItemId;
					RemarkLine.iRefId = iLineId;
					RemarkLine.sRemark = this.sRemark;
					RemarkLine.InsUpd();
					bRemarkChanged = false;
				}
			}
			else
			{
				// The service returns the line's id, new or existing; 0 or less counts as failure
				// and leaves the line marked changed.
				int iLineId = _Service.InsUpdExpense(false, iItemId, iHPIndex, this.iLineId, this.iSubItemId, this.iRoomId, iParentLineId,
							_bHasChild && _lstChilds != null, Math.Abs(this.iExpenseId), _dtCreated, this._dtValue,
							_cInputAmount, _cAmountNoVat, _cVat, _cAmount);
				if(iLineId > 0)
				{
					bRetVal = true;
					this.iLineId = iLineId;
					if(_bHasChild && _lstChilds != null)
					{
						if(bIns)
						{
							foreach(CExpenseLine ExpenseLine in _lstChilds.lstExpenseLines)
							{
								ExpenseLine.iParentLineId = this.iLineId;
							}
						}

						// Children take the parent's item, parent id, sub-item, room, HP index and
						// service before saving, so they are also written through the service.
						foreach(CExpenseLine ExpenseLine in _lstChilds.lstExpenseLines)
						{
							ExpenseLine.iItemId = iItemId;
							ExpenseLine.iParentLineId = this.iLineId;
							ExpenseLine.iSubItemId = this.iSubItemId;
							ExpenseLine.iRoomId = this.iRoomId;
							ExpenseLine.Service = this._Service;
							ExpenseLine.iHPIndex = this.iHPIndex;
							ExpenseLine.InsUpd();
						}
					}
					bChanged = false;

					//Save remark.
					if(bRemarkChanged)
					{
						CtblRemarkLine RemarkLine = new CtblRemarkLine(_DBInterface);
						RemarkLine.etblTextRefType = etblTextRefType_t.invoiceexpenses;
						RemarkLine.iItemId = iItemId;
						RemarkLine.iRefId = iLineId;
						RemarkLine.sRemark = this.sRemark;
						RemarkLine.InsUpd();
						bRemarkChanged = false;
					}
				}
			}
			return bRetVal;
		}
	}

	/// <summary>
	/// Holds top-level lines, each parent holding its own children, so the sums and UpdDB here see
	/// top-level lines only.
	/// </summary>
	public class CExpenseLinesList
	{
		private string _sSQL_Select;
		private string sSQL;
		private string _sSQL_Select_Childs;
		private string sSQLChilds;
		public ArrayList lstExpenseLines;

		public CExpenseLinesList()
		{	
			lstExpenseLines = new ArrayList();
		}

		private DataSet ds;
		private DataRow dr;
		private DataSet dsChilds;
		private DataRow drChilds;
		/// <summary>
		/// Replaces the list with the lines of one item and HP index in the date range, each with
		/// its remark and, for parents, its children.
		/// </summary>
		public void LoadFromDB(bool bHeadOffice, Int16 iItemId, Int16 iHPIndex, CMdb _mdb, DateTime a_dtStart, DateTime a_dtEnd, CWebService a_Service)
		{
			CDBInterface _DBInterface = new CDBInterface(_mdb, a_Service);
			lstExpenseLines.Clear();
			// The select text is the ninth '~'-separated part of the "Misc" query and is kept on
			// this list after the first load.
			if(_sSQL_Select == null || _sSQL_Select == "")
			{
				string[] strMiscParts = _mdb.SQLQuery("Misc").Split('~');
				_sSQL_Select = strMiscParts[8];
			}
			sSQL = _sSQL_Select;
			sSQL = sSQL.Replace("@bHeadOffice", (bHeadOffice) ? "1" : "0");
			sSQL = sSQL.Replace("@iItemId", iItemId.ToString());
			sSQL = sSQL.Replace("@dtStart", a_dtStart.ToString("yyyy-MM-dd"));
			sSQL = sSQL.Replace("@dtEnd", a_dtEnd.ToString("yyyy-MM-dd"));
			sSQL = sSQL.Replace("@iHPIndex", iHPIndex.ToString());

			// Children are read in line id order so that CalcLine reuses them in year order.
			_sSQL_Select_Childs = "SELECT iItemId, iHPIndex, iLineId, case when iSubItemId is null then 0 else iSubItemId end as iSubItemId, case when iRoomId is null then 0 else iRoomId end as iRoomId, case when iParentLineId is null then 0 else iParentLineId end as iParentLineId, iExpenseId, " +
				"dtCreated, dtValue, cInputAmount, cAmountNoVat, cVat, cAmount FROM tblExpenses WHERE iItemId = @iItemId and iHPIndex = @iHPIndex and iParentLineId = @iLineId ORDER BY iLineId";
			ds = _mdb.ds(sSQL);

			decimal cCurrVat;
			// The item's VAT rate, or 0 when the parameter can't be read.
			try{cCurrVat = Convert.ToDecimal(_mdb.GetParam(iItemId, "cVat")); } catch {cCurrVat = 0; }

			for(int i = 0; ds != null && ds.Tables.Count > 0 && i < ds.Tables[0].Rows.Count; i++)
			{
				dr = ds.Tables[0].Rows[i];
				CExpenseLine ExpenseLine = new CExpenseLine(_mdb, cCurrVat);
				ExpenseLine.Service = a_Service;
				ExpenseLine.iItemId = Convert.ToInt16(dr["iItemId"]);
				ExpenseLine.iHPIndex = Convert.ToInt16(dr["iHPIndex"]);
				ExpenseLine.iLineId = Convert.ToInt32(dr["iLineId"]);
				ExpenseLine.iSubItemId = Convert.ToInt32(dr["iSubItemId"]);
				ExpenseLine.iRoomId = Convert.ToInt16(dr["iRoomId"]);
				ExpenseLine.iParentLineId = Convert.ToInt32(dr["iParentLineId"]);
				// Setting the type id loads the rates; no recalculation runs yet because the input
				// amount is still 0.
				ExpenseLine.iExpenseId = Convert.ToInt16(dr["iExpenseId"]);
				ExpenseLine.dtValue = Convert.ToDateTime(dr["dtValue"]);
				ExpenseLine.dtCreated = Convert.ToDateTime(dr["dtCreated"]);
				// Read from a bHasChilds column, which the main select must return.
				ExpenseLine.bHasChild = Convert.ToBoolean(dr["bHasChilds"]);
				ExpenseLine.SetLine(Convert.ToDecimal(dr["cInputAmount"]), Convert.ToDecimal(dr["cAmountNoVat"]),
										Convert.ToDecimal(dr["cVat"]), Convert.ToDecimal(dr["cAmount"]));
				// The setters above marked the line changed; a freshly loaded line is not.
				ExpenseLine.bChanged = false;

				//Read line remark.
				CtblRemarkLine RemarkLine = new CtblRemarkLine(_DBInterface);
				RemarkLine.etblTextRefType = etblTextRefType_t.invoiceexpenses;
				RemarkLine.iItemId = ExpenseLine.iItemId;
				RemarkLine.iRefId = ExpenseLine.iLineId;
				RemarkLine.LoadFromDB();
				ExpenseLine.sRemark = RemarkLine.sRemark;

				lstExpenseLines.Add(ExpenseLine);
				if(ExpenseLine.bHasChild)
				{
					sSQLChilds = _sSQL_Select_Childs.Replace("@iItemId", ExpenseLine.iItemId.ToString());
					sSQLChilds = sSQLChilds.Replace("@iLineId", ExpenseLine.iLineId.ToString());
					sSQLChilds = sSQLChilds.Replace("@iHPIndex", iHPIndex.ToString());
					dsChilds = _mdb.ds(sSQLChilds);
					for(int j = 0; dsChilds != null && dsChilds.Tables.Count > 0 && j < dsChilds.Tables[0].Rows.Count; j++)
					{
						drChilds = dsChilds.Tables[0].Rows[j];
						// Children get no service or remark here; InsUpd passes the service down
						// before saving them.
						CExpenseLine ExpenseChildLine = new CExpenseLine(_mdb, cCurrVat);
						ExpenseChildLine.iItemId = Convert.ToInt16(drChilds["iItemId"]);
						ExpenseChildLine.iLineId = Convert.ToInt32(drChilds["iLineId"]);
						ExpenseChildLine.iHPIndex = Convert.ToInt16(drChilds["iHPIndex"]);
						ExpenseChildLine.iParentLineId = Convert.ToInt32(drChilds["iParentLineId"]);
						ExpenseChildLine.iExpenseId = Convert.ToInt16(drChilds["iExpenseId"]);
						ExpenseChildLine.dtValue = Convert.ToDateTime(drChilds["dtValue"]);
						ExpenseChildLine.SetLine(Convert.ToDecimal(drChilds["cInputAmount"]), Convert.ToDecimal(drChilds["cAmountNoVat"]),
							Convert.ToDecimal(drChilds["cVat"]), Convert.ToDecimal(drChilds["cAmount"]));
						ExpenseChildLine.bChanged = false;
						if(ExpenseLine._lstChilds == null) ExpenseLine._lstChilds = new CExpenseLinesList();
						ExpenseLine._lstChilds.lstExpenseLines.Add(ExpenseChildLine);
					}
				}
			}
		}

		/// <summary>
		/// Matches on line id alone and returns the last match, or null when none matches.
		/// </summary>
		public CExpenseLine GetExpenseLineBy_iLineId(CInfoToken _Token, Int16 iItemId, int iLineId)
		{
			CExpenseLine RetExpenseLine = null;
				for(int i = 0; i < lstExpenseLines.Count; i++)
				{
					Int16 iDBItemId = ((CExpenseLine)lstExpenseLines[i]).iItemId;
					if(((CExpenseLine)lstExpenseLines[i]).iLineId == iLineId)
					{
						RetExpenseLine = (CExpenseLine)lstExpenseLines[i];
					}
				}
			
			return RetExpenseLine;
		}

		/// <summary>
		/// Saves the changed top-level lines and returns true if any was saved, whatever each save
		/// reported.
		/// </summary>
		public bool UpdDB(Int16 iItemId)
		{
			bool bChanged = false;
			for(int i = 0; i < lstExpenseLines.Count; i++)
			{
				if(((CExpenseLine)lstExpenseLines[i]).bChanged)
				{
					((CExpenseLine)lstExpenseLines[i]).InsUpd();
					bChanged = true;
				}
			}
			return bChanged;
		}

		/// <summary>
		/// Sums over top-level lines only; depreciation children are not added.
		/// </summary>
		public decimal cSumInputAmount
		{
			get
			{
				decimal cSum = 0;
				for(int i = 0; i < lstExpenseLines.Count; i++)
				{
					CExpenseLine ExpenseLine = (CExpenseLine)lstExpenseLines[i];
					cSum += ExpenseLine.cInputAmount;
				}
				return cSum;
			}
		}

		public decimal cSumVat
		{
			get
			{
				decimal cSum = 0;
				for(int i = 0; i < lstExpenseLines.Count; i++)
				{
					CExpenseLine ExpenseLine = (CExpenseLine)lstExpenseLines[i];
					cSum += ExpenseLine.cVat;
				}
				return cSum;
			}
		}

		public decimal cSumAmount
		{
			get
			{
				decimal cSum = 0;
				for(int i = 0; i < lstExpenseLines.Count; i++)
				{
					CExpenseLine ExpenseLine = (CExpenseLine)lstExpenseLines[i];
					cSum += ExpenseLine.cAmount;
				}
				return cSum;
			}
		}
	}
}
