using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Data;
using System.Windows.Forms;

using EZBrain;
using EZCommon;
using EZdb;
using EZMisc;
using EZMiscForms;
using EzModel.Data.Types;

namespace GarveZo
{
  /// <summary>
  /// Every method gets its whole context through parameters: _Token supplies the current user,
  /// language, text direction, country currency and item hierarchy, and _mdb supplies SQL
  /// templates, parameters, translations and query execution.
  /// </summary>
  public static class CData
  {
    /// <summary>
    /// Builds the XML by string concatenation from the first table of ds, wrapping consecutive rows
    /// that share a currency and tender in a Tender element whose first child carries that pair's
    /// ids, symbol and short description, followed by one Table element per row. bRpt is written as
    /// 1 or 0, and the clerk is looked up from the token. An empty table still gives a well-formed
    /// document with bHasRows 0 and no Tender element.
    /// </summary>
    public static string sXmlKupaRpt(CInfoToken _Token, CMdb _mdb, DataSet ds, bool bRpt, string sRptName)
		{
			StringBuilder	sb;
			DataRow				dr;
			// Marks that no Tender group is open yet; a first row with a real currency differs
			// from it, and because it is negative the close-tag check does not write a </Tender>
			// before the first <Tender>.
			short					iCurrCurrency=-1;
			short					iCurrTender=0;
			short					iCurrency, iTender;

			sb=new StringBuilder();
			sb.Append( "<NewDataSet>" );
			sb.Append( "<bRpt>" + (bRpt ? "1" : "0") + "</bRpt>" );
			// sRptName goes through CStr.ParseXmlCompitible before insertion; the other fields in
			// this method are appended as their ToString text.
			sb.Append( "<sRptName>" + CStr.ParseXmlCompitible(sRptName) + "</sRptName>" );
			sb.Append( "<sdtNow>" + dt.Now().ToShortDateString() + " " + dt.Now().ToShortTimeString() + "</sdtNow>" );
			// iClerkId is written even when it is zero, while the name lookup below only runs for
			// a positive id.
			sb.Append( "<iClerkId>" + _Token.iCurrUserId.ToString() + "</iClerkId>" );
			string sSql;
			string sClerkName="";
			if ( _Token.iCurrUserId > 0 )
			{
				// The user row is matched on the token's iRealParentItemId together with the
				// current user id, so clerks are looked up under the real parent item rather than
				// the item the report is for.
				sSql="select sFullName from Users where iItemId = " + _Token.iRealParentItemId.ToString() + " AND iUserId = " + 
				  _Token.iCurrUserId.ToString();
				sClerkName=_mdb.ExecuteScaler( sSql );
			}
			sb.Append( "<sClerkName>" + sClerkName + "</sClerkName>" );
			// bHasRows lets the consuming layout tell an empty report from one with lines without
			// counting Table elements.
			sb.Append( "<bHasRows>" + (ds.Tables[0].Rows.Count > 0 ? "1" : "0") + "</bHasRows>" );
			
			// Numbers rows within a Tender group: it is raised before the group check and set back
			// to 0 when a new group opens, so the first row of each group gets 0. Example: three
			// rows in one group and one in the next give iLineCounter 0, 1, 2 and then 0.
			int iCounter=0;
			for ( int i=0; i<ds.Tables[0].Rows.Count; i++ )
			{
				dr=ds.Tables[0].Rows[i];
				++iCounter;							// relevant to UNION QUERY ... SHOW RECORD NO

				// Both keys are read as Int16; a DBNull or out-of-range value makes Convert throw,
				// and nothing in this method catches it.
				iCurrency=Convert.ToInt16( dr["iCurrency"] );
				iTender=Convert.ToInt16( dr["iTenderId"] );
				// A group is a run of consecutive rows with the same currency and tender, so the
				// query must order by these columns; if a pair reappears after a different pair,
				// it opens a second Tender element instead of joining the first one.
				if ( iCurrency != iCurrCurrency || iTender != iCurrTender )
				{
					if ( iCurrCurrency > -1 )
						sb.Append( "</Tender>" );

					sb.Append( "<Tender>" );
					sb.Append( "<iTenderId>" + iTender.ToString() + "</iTenderId>" );
					sb.Append( "<iCurrency>" + iCurrency.ToString() + "</iCurrency>" );
					// The symbol and short description come from the first row of the group only;
					// later rows in the group are not checked against them.
					sb.Append( "<sCurrencySymbol>" + dr["sCurrencySymbol"].ToString() + "</sCurrencySymbol>" );
					sb.Append( "<sCurrencyShortDesc>" + dr["sCurrencyShortDesc"].ToString() + "</sCurrencyShortDesc>" );
					iCurrCurrency=iCurrency;
					iCurrTender=iTender;
					iCounter=0;						// relevant to UNION QUERY ... SHOW RECORD NO
				}

				sb.Append( "<Table>" );
				sb.Append( "<iLineId>" + dr["iLineId"].ToString() + "</iLineId>" );
				sb.Append( "<iLineCounter>" + iCounter.ToString() + "</iLineCounter>" );
				sb.Append( "<iInvoiceType>" + dr["iInvoiceType"].ToString() + "</iInvoiceType>" );
				sb.Append( "<iInvoiceId>" + dr["iInvoiceId"].ToString() + "</iInvoiceId>" );
				sb.Append( "<cAmount>" + dr["cAmount"].ToString() + "</cAmount>" );
				// Default used when dtCreated is DBNull or cannot be converted, since
				// Convert.ToDateTime throws in those cases and the empty catch keeps this default.
				DateTime dtCreated=Convert.ToDateTime("2000-01-01");
				try
				{
					dtCreated=Convert.ToDateTime(dr["dtCreated"]);
				}
				catch {}
				sb.Append( "<dtValue>" + dtCreated.ToShortDateString() + "</dtValue>" );
				// idtValue carries the same date as an integer produced by EZMisc.CMisc.ToInt32,
				// next to the short date string in dtValue.
				sb.Append( "<idtValue>" + EZMisc.CMisc.ToInt32(dtCreated).ToString() + "</idtValue>" );
				sb.Append( "</Table>" );
			}
			// Closes the last group; a group is open exactly when at least one row was read, so
			// this keeps the opening and closing tags balanced.
			if ( ds.Tables[0].Rows.Count > 0 )
				sb.Append( "</Tender>" );

			sb.Append( "" );
			sb.Append( "</NewDataSet>" );

			return sb.ToString();
		}

		//  For month report only
		public static string sXmlRptZ( CInfoToken _Token, CMdb _mdb, bool bHeadOffice, short iInvoiceItemId, short iResItemId, short iHPIndex,
      string sRptName, DateTime dtStart, DateTime dtEnd, bool bDemoInvoice, eLocation_t eLocation, bool bSummaryOnly )
		{
			// Passes 0 as the minimum invoice key, which keeps the template's date-range condition
			// in force all the way down the overload chain.
			return sXmlRptZ( _Token, _mdb, bHeadOffice, iInvoiceItemId, iResItemId, iHPIndex, sRptName, dtStart, dtEnd, bDemoInvoice, eLocation, 0, bSummaryOnly );
		}

		//  From Z01 or Z09 Reset
		public static string sXmlRptZ( CInfoToken _Token, CMdb _mdb, bool bHeadOffice, short iInvoiceItemId, short iResItemId, short iHPIndex,
      string sRptName, DateTime dtStart, DateTime dtEnd, bool bDemoInvoice, eLocation_t eLocation, int iMinInvoiceInternalKey, bool bSummaryOnly )
		{
			// Adds 0 as the maximum key; the full overload treats a positive minimum with no
			// maximum as running from that invoice up to the newest one and looks the newest key
			// up itself.
			return sXmlRptZ( _Token, _mdb, bHeadOffice, iInvoiceItemId, iResItemId, iHPIndex, sRptName, dtStart, dtEnd, bDemoInvoice, eLocation, iMinInvoiceInternalKey, 0, bSummaryOnly );
		}

		//  From Z01 or Z09 Reset
		public static string sXmlRptZ( CInfoToken _Token, CMdb _mdb, bool bHeadOffice, short iInvoiceItemId, short iResItemId, short iHPIndex,
      string sRptName, DateTime dtStart, DateTime dtEnd, bool bDemoInvoice, eLocation_t eLocation, int iMinInvoiceInternalKey,
      int iMaxInvoiceInternalKey, bool bSummaryOnly )
		{
			// Adds cash register 0, which leaves the register filter off in every query further
			// down.
			return sXmlRptZ( _Token, _mdb, bHeadOffice, iInvoiceItemId, iResItemId, iHPIndex, sRptName, dtStart, dtEnd, bDemoInvoice, eLocation, iMinInvoiceInternalKey, iMaxInvoiceInternalKey, 0, bSummaryOnly );
		}

		//  From Z01 or Z09 Reset and cash shift filter
    public static string sXmlRptZ( CInfoToken _Token, CMdb _mdb, bool bHeadOffice, short iInvoiceItemId, short iResItemId, short iHPIndex,
      string sRptName, DateTime dtStart, DateTime dtEnd, bool bDemoInvoice, eLocation_t eLocation, int iMinInvoiceInternalKey,
      int iMaxInvoiceInternalKey, short iCashRegNo, bool bSummaryOnly )
    {
      // Adds 0 for both the history action type and the history line id; 0 equals
      // default(eCashRegHistory_ActionType_t), so the full overload skips its
      // cash-register-history section.
      return sXmlRptZ( _Token, _mdb, bHeadOffice, iInvoiceItemId, iResItemId, iHPIndex, sRptName, dtStart, dtEnd, bDemoInvoice, eLocation, iMinInvoiceInternalKey, iMaxInvoiceInternalKey, iCashRegNo, 0, 0, bSummaryOnly );
    }

    /// <summary>
    /// Returns the payment lines of a Z report: fills the RptZ template, takes part 4 as the line
    /// query, narrows it to a register when asked, unions parts 6 and 7 onto it, runs it, and then
    /// rewrites the coupon and mimush rows in place so they read as Coupons lines with a money
    /// amount and a card id carrying a 1 or 2 prefix. The full sXmlRptZ reads the card prefix back
    /// when it builds CCType groups.
    /// </summary>
    public static DataSet dsRptXLines( CInfoToken _Token, CMdb _mdb, bool bHeadOffice, short iInvoiceItemId, short iResItemId, short iHPIndex,
      DateTime dtStart, DateTime dtEnd, bool bDemoInvoice, eLocation_t eLocation, eCashRegHistory_ActionType_t eCashRegHistory_ActionType,
      int iCashRegHistoryLineId, bool bSummaryOnly, short iCashRegNo, int iMinInvoiceInternalKey, int iMaxInvoiceInternalKey )
    {
      string sSql, sRpt="RptZ";

      // The whole template is filled before it is split, so each placeholder is replaced in every
      // '~' part at once; the full sXmlRptZ runs the same replacements to reach part 0.
      sSql=_mdb.SQLQuery( sRpt );
      sSql=sSql.Replace( "@iItemId", iInvoiceItemId.ToString() );
      sSql=sSql.Replace( "@bHeadOffice", bHeadOffice ? "1" : "0" );
      sSql=sSql.Replace( "@iResItemId", iResItemId.ToString() );
      // With both keys positive, the date condition is swapped for a closed key range; the search
      // text must match the template character for character, or Replace changes nothing and the
      // date filter stays in place.
      if ( iMinInvoiceInternalKey > 0 && iMaxInvoiceInternalKey > 0)
      {
        sSql=sSql.Replace( "AND IH.dtCreated >= '@dtStart' AND IH.dtCreated < '@dtEnd'", "AND IH.iInvoiceInternalKey >= @iInvoiceInternalKey AND IH.iInvoiceInternalKey <= @iMaxInvoiceInternalKey" );
        sSql=sSql.Replace( "@iInvoiceInternalKey", iMinInvoiceInternalKey.ToString() );
        sSql=sSql.Replace( "@iMaxInvoiceInternalKey", iMaxInvoiceInternalKey.ToString() );
      }
      else if ( iMinInvoiceInternalKey > 0 )
      {
        // With only a minimum key the range is open-ended upward, covering every invoice from that
        // key on.
        sSql=sSql.Replace( "AND IH.dtCreated >= '@dtStart' AND IH.dtCreated < '@dtEnd'", "AND IH.iInvoiceInternalKey >= @iInvoiceInternalKey" );
        sSql=sSql.Replace( "@iInvoiceInternalKey", iMinInvoiceInternalKey.ToString() );
      }
      // The dates are formatted without time, and the template compares dtCreated >= start and <
      // end, so the range covers whole days from dtStart up to, but not including, the day of
      // dtEnd. When a key range replaced that condition, these two replacements only reach any
      // other use of the placeholders in the template.
      sSql=sSql.Replace( "@dtStart", dtStart.ToString( "yyyy-MM-dd" ) );
      sSql=sSql.Replace( "@dtEnd", dtEnd.ToString( "yyyy-MM-dd" ) );
      sSql=sSql.Replace( "@iHPIndex", iHPIndex.ToString() );
      // Splitting after all replacements gives numbered statements; this method uses parts 4, 6
      // and 7, so the template must contain at least eight parts or the indexing throws
      // IndexOutOfRangeException.
      string[] sPart=sSql.Split( Convert.ToChar( "~" ) );
      sSql=sPart[4];

      sSql=sSql.Replace( "@iTenderId", "-1" );
      if ( iCashRegNo > 0 )
      {
        // Every "WHERE" in the part gets the register condition, including any in subqueries.
        // Register 999 is matched as register 0. Example: iCashRegNo 3 turns "WHERE x" into "WHERE
        // iCashRegistrNo = 3 AND  x".
        sSql=sSql.Replace( "WHERE", "WHERE iCashRegistrNo = " + ( iCashRegNo == 999 ? "0" : iCashRegNo.ToString() ) + " AND " );
      }

      // feature 1337 : update
      string sSqlAdd;
      _mdb.GetParam( iInvoiceItemId, eParam.bRptZCoupons.ToString() );
      bool bRptZCoupons = true;
      _mdb.GetParam( iInvoiceItemId, eParam.bRptZMimush.ToString() );
      bool bRptZMimush = true;

      // Both flags are true at this point, so the query under the coupon flag (part 6) and the one
      // under the mimush flag (part 7) are both appended.
      sSqlAdd = "";
      if ( bRptZCoupons )
      {
        // Each appended part gets the same register condition as part 4, so every branch of the
        // union covers the same register.
        sSqlAdd = sPart[6];
        if ( iCashRegNo > 0 )
        {
          sSqlAdd = sSqlAdd.Replace( "WHERE", "WHERE iCashRegistrNo = " + ( iCashRegNo == 999 ? "0" : iCashRegNo.ToString() ) + " AND " );
        }
      }

      string sSqlMimush = "";
      if ( bRptZMimush )
      {
        sSqlMimush = sPart[7];
        if ( iCashRegNo > 0 )
        {
          sSqlMimush = sSqlMimush.Replace( "WHERE", "WHERE iCashRegistrNo = " + ( iCashRegNo == 999 ? "0" : iCashRegNo.ToString() ) + " AND " );
        }
      }

      // SQL allows one ORDER BY at the end of a union, so the ordering is cut from part 4 before
      // appending and an ordering with unqualified column names is added after the last part. The
      // cut works only if part 4 contains that exact text.
      if ( bRptZCoupons | bRptZMimush )
      {
        // feature request filter by cardid...
        sSql = sSql.Replace( "ORDER BY IT.iTenderId, IT.iCurrency, iCardId, IH.iInvoiceInternalKey", "" );
        if ( bRptZCoupons )
        {
          // UNION without ALL removes duplicate rows across all branches, so two identical result
          // rows count once.
          sSql = sSql + "UNION " + sSqlAdd;
        }

        if ( bRptZMimush )
        {
          sSql=sSql + " UNION" + sSqlMimush;
        }

        // feature request filter by cardid...
        sSql = sSql + " ORDER BY iTenderId, IT.iCurrency, iCardId, iInvoiceInternalKey";
      }

      // The result must include iTenderId, cAmount, iResItemId and iCardId for the rewrite below,
      // and bLocationHeadOffice, cExchangeRate, dtCreated and sDetails for the XML walk in
      // sXmlRptZ.
      DataSet ds=_mdb.ds( sSql );

      // The view shows only Coupons, MimushResLink and MimushAddLink rows. The loop sets each
      // visited row's tender to Coupons, which is still inside the filter, so rows stay in the
      // view and dv.Count and the indexes hold steady while it runs.
      DataView dv = ds.Tables[ 0 ].DefaultView;
      dv.RowFilter = "iTenderId = " + ( (int)eRefType_t.Coupons ).ToString() +
        " or iTenderId = " + ( (int)eRefType_t.MimushResLink ).ToString() + " or iTenderId = " + ( (int)eRefType_t.MimushAddLink ).ToString();
      for ( int i = 0 ; i < dv.Count ; i++ )
      {
        // The original tender must be read before the next line overwrites it, since the
        // classification below depends on it.
        eRefType_t eTenderId =  (eRefType_t)Convert.ToInt32( dv[i]["iTenderId"] );
        dv[ i ][ "iTenderId" ] = ( (short)eRefType_t.Coupons ).ToString();

        // For these rows cAmount is treated as a count of coupons; Convert.ToInt32 rounds a
        // fractional value to the nearest whole number, with halves going to the even neighbour,
        // so 2.5 becomes 2.
        int iAmount= Convert.ToInt32( dv[i]["cAmount"] );

        // Decides whose CouponTypes rows give the coupon value: the reservation item itself or the
        // parent of that item.
        short iParentClientId = 0;
        short iResItemIdR = Convert.ToInt16(dv[i]["iResItemId"]);
        short iCardId = Convert.ToInt16(dv[i]["iCardId"]);
        // A Coupons row whose reservation item has a different parent item is handled like
        // MimushAddLink and priced from the parent's table. An explicit MimushAddLink row uses the
        // parent too. Every other row, meaning Coupons on an item that is its own parent and
        // MimushResLink, is priced from the item's own table and marked MimushResLink.
        if ( eTenderId == eRefType_t.Coupons && _Token.GetItem( iResItemIdR ).iItemId != _Token.GetItem( iResItemIdR ).iParentItemId )
        {
          iParentClientId = _Token.GetItem(iResItemIdR).iParentItemId;
          eTenderId = eRefType_t.MimushAddLink;
        }
        else if ( eTenderId == eRefType_t.MimushAddLink )
        {
          iParentClientId = _Token.GetItem(iResItemIdR).iParentItemId;
        }
        else
        {
          iParentClientId = iResItemIdR;
          eTenderId = eRefType_t.MimushResLink;
        }
        // cCouponValue get from DB and multiply with the coupons count
        string sCmdSql = string.Format( "select cCouponValue from CouponTypes Where iItemId = {0} and iCouponId = {1}",
          iParentClientId, iCardId );
        // Stays 0 when the lookup fails or returns something that does not convert, so such a row
        // ends up with an amount of 0.
        decimal cCouponValue = 0;
        try
        {
          cCouponValue = Convert.ToDecimal( _mdb.ExecuteScaler( sCmdSql ) );
        }
        catch
        {
        }

        // Money value is count times unit value. Example: 3 coupons with cCouponValue 25.50 give
        // cAmount 76.50.
        dv[ i ][ "cAmount" ] = Convert.ToDecimal( iAmount ) * cCouponValue;
        // Encodes the table owner as a leading digit: 1 for MimushResLink, 2 otherwise. Example:
        // card 7 becomes 17 or 27, card 12 becomes 112 or 212. The caller reads the first digit
        // and the remainder back.
        dv[ i ][ "iCardId" ] = Convert.ToInt32( ( eTenderId == eRefType_t.MimushResLink ? 1 : 2 ).ToString() + iCardId.ToString() );
      }

      // The changes were made through the DataView rows, so they land in the rows of ds.Tables[0]
      // that the caller walks.
      return ds;
    }

    //  New with Map
    public static string sXmlRptZ( CInfoToken _Token, CMdb _mdb, bool bHeadOffice, short iInvoiceItemId, short iResItemId, short iHPIndex,
      string sRptName, DateTime dtStart, DateTime dtEnd, bool bDemoInvoice, eLocation_t eLocation, int iMinInvoiceInternalKey,
      int iMaxInvoiceInternalKey, short iCashRegNo, eCashRegHistory_ActionType_t eCashRegHistory_ActionType, int iCashRegHistoryLineId,
      bool bSummaryOnly )
    {
      // Ends up false only when the row loop throws; the method then returns an empty string even
      // though the rest of the document was built.
      bool bSuccess=true;
      string sSql, sRpt="RptZ";
      string sDoc="";
      string sInvoiceHeader="";
      string xmlBilling="";
      string sCurrencyDesc="", sCurrencySymbol="";

      // Taken before the maximum key may be filled in below, so it records whether the caller gave
      // a maximum; the history section uses it to choose between the X report and the paid-out
      // variant.
      bool bResetFromBeginning=(iMaxInvoiceInternalKey==0);
      // A positive minimum key means a reset-based report: the passed name is replaced by the
      // translated RptZ title plus the creation time of the first invoice, and later the creation
      // time of the last invoice or the current time.
      if (iMinInvoiceInternalKey > 0)
      {
        sRptName = _mdb.Translate("RptZ",_Token.eLang);
        DateTime dtMin = Convert.ToDateTime("2001-01-01");
        sSql = string.Format("select dtCreated from InvoiceHeader where iItemId = {0} and iInvoiceInternalKey = {1}",iInvoiceItemId,iMinInvoiceInternalKey);
        // This lookup and the ones below in this block run before the try starts, so an exception
        // here (for example a result that is not a date) reaches the caller without being logged.
        dtMin = Convert.ToDateTime(_mdb.ExecuteScaler(sSql));
        sRptName = sRptName + " " + _mdb.Translate("dates range",_Token.eLang) + " - ";
        // Left-to-right languages get time before date for the start; other directions get date
        // before time. The end of the range is always date then time.
        if (_Token.eLangDir == eDir_t.LeftToRight)
        {
          sRptName = sRptName + dtMin.ToShortTimeString() + " " + dtMin.ToShortDateString();
        }
        else
        {
          sRptName = sRptName + dtMin.ToShortDateString() + " " + dtMin.ToShortTimeString();
        }
        if (iMaxInvoiceInternalKey > 0)
        {
          sSql=string.Format("select dtCreated from InvoiceHeader where iItemId = {0} and iInvoiceInternalKey = {1}", iInvoiceItemId, iMaxInvoiceInternalKey);
          dtMin=Convert.ToDateTime(_mdb.ExecuteScaler(sSql));
          sRptName=sRptName+" - "+dtMin.ToShortDateString()+" "+dtMin.ToShortTimeString();
        }
        else
        {
          // With no maximum given, the range ends now, and the newest key is fetched so the
          // queries get a closed key range from the first invoice to the current last one.
          dtMin=DateTime.Now;
          sRptName=sRptName+" - "+dtMin.ToShortDateString()+" "+dtMin.ToShortTimeString();
          sSql=string.Format( "select max(iInvoiceInternalKey) from InvoiceHeader where iItemId = {0}", iInvoiceItemId );
          iMaxInvoiceInternalKey=_mdb.ExecuteIntScalar( sSql );
        }
      }

      try
      {
        // Keeps the connection open across the many queries and lookups below; the finally block
        // clears it on every exit from the try, including the early return.
        _mdb.bKeepConnOpen=true;

        // Beigin Set Cash Register Name
        if (iCashRegNo > 0)
        {
          // Register 999 is labelled as a register without a number, and the queries match it as
          // register 0.
          if (iCashRegNo == 999)
          {
            sRptName = sRptName + " - " + _mdb.Translate("CashRegister", _Token.eLang) + " " + _mdb.Translate("without",_Token.eLang) + " " + _mdb.Translate("No.",_Token.eLang);
          }
          else
          {
            sRptName=sRptName+" - "+_mdb.Translate("CashRegister",_Token.eLang)+" "+iCashRegNo.ToString();
          }
          string sCashRegNameBridge="";

          try
          {
            // Any name stored for the register in tblStatus is added to the title; a failed query
            // or a null result is swallowed by the empty catch and leaves the title as it is.
            sSql=string.Format( "select sDesc from tblStatus where iItemId = {0} and sTblName = 'CashRegName' and iStatusId = {1}", iInvoiceItemId, iCashRegNo );
            sCashRegNameBridge=_mdb.ExecuteScaler( sSql );
            if (sCashRegNameBridge.Length > 0)
            {
              sRptName=sRptName+" "+sCashRegNameBridge;
            }
          }
          catch {}
        }
        // End Set Cash Register Name

        // Prepare for InvoiceHeader
        sSql=_mdb.SQLQuery(sRpt);
        // Same placeholder and key-range substitution as in dsRptXLines, repeated here because
        // this method needs part 0 of the template.
        sSql=sSql.Replace( "@iItemId", iInvoiceItemId.ToString() );
        sSql=sSql.Replace( "@bHeadOffice", bHeadOffice ? "1" : "0" );
        sSql=sSql.Replace( "@iResItemId", iResItemId.ToString() );
        if (iMinInvoiceInternalKey > 0 && iMaxInvoiceInternalKey > 0)
        {
          sSql=sSql.Replace( "AND IH.dtCreated >= '@dtStart' AND IH.dtCreated < '@dtEnd'", "AND IH.iInvoiceInternalKey >= @iInvoiceInternalKey AND IH.iInvoiceInternalKey <= @iMaxInvoiceInternalKey" );
          sSql=sSql.Replace( "@iInvoiceInternalKey", iMinInvoiceInternalKey.ToString() );
          sSql=sSql.Replace( "@iMaxInvoiceInternalKey", iMaxInvoiceInternalKey.ToString() );
        }
        else if (iMinInvoiceInternalKey > 0)
        {
          sSql=sSql.Replace( "AND IH.dtCreated >= '@dtStart' AND IH.dtCreated < '@dtEnd'", "AND IH.iInvoiceInternalKey >= @iInvoiceInternalKey" );
          sSql=sSql.Replace( "@iInvoiceInternalKey", iMinInvoiceInternalKey.ToString() );
        }
        sSql=sSql.Replace( "@dtStart", dtStart.ToString( "yyyy-MM-dd" ) );
        sSql=sSql.Replace( "@dtEnd", dtEnd.ToString( "yyyy-MM-dd" ) );
        sSql=sSql.Replace( "@iHPIndex", iHPIndex.ToString() );
        // Part 0 is the header query whose rows become the InvoiceHeader block of the output.
        string[] sPart=sSql.Split( Convert.ToChar( "~" ) );

        // Prepare for InvoiceHeader if Cash Register
        sSql=sPart[0];
        // Same register condition as for the line queries, placed after every "WHERE" of part 0.
        if (iCashRegNo > 0)
        {
          sSql=sSql.Replace( "WHERE", "WHERE iCashRegistrNo = " + ( iCashRegNo == 999 ? "0" : iCashRegNo.ToString() ) + " AND " );
        }

        // The location condition is added only for date-based reports and is appended with AND at
        // the very end of part 0, so part 0 must end in a WHERE clause with no ORDER BY after it.
        // A null bLocationHeadOffice counts as 0, that is as the site.
        if (iMinInvoiceInternalKey == 0 && iMaxInvoiceInternalKey == 0)
        {
          switch (eLocation)
          {
            case eLocation_t.Indifferent :
              break;

            case eLocation_t.Site :
              sSql+=" AND case when IH.bLocationHeadOffice is null then 0 else IH.bLocationHeadOffice end = 0";
              sRptName=sRptName+" "+_mdb.Translate("Site",_Token.eLang)+" "+_mdb.Translate("Only" , _Token.eLang);
              break;
            
            case eLocation_t.HeadOffice :
              sSql+=" AND case when IH.bLocationHeadOffice is null then 0 else IH.bLocationHeadOffice end = 1";
              sRptName=sRptName+" "+_mdb.Translate("HeadOffice",_Token.eLang)+" "+_mdb.Translate("Only" , _Token.eLang);
              break;
          }
        }

        // GetXml gives NewDataSet/Table markup; renaming the root to InvoiceHeader keeps
        // "<NewDataSet>" unique in the final text, which the later insertions rely on. The renames
        // are plain text, so any column name or value containing "Table" or "NewDataSet" changes
        // too.
        DataSet dsHeader=_mdb.ds( sSql );
        sInvoiceHeader=dsHeader.GetXml();
        sInvoiceHeader=sInvoiceHeader.Replace( "NewDataSet", "InvoiceHeader" );
        sInvoiceHeader=sInvoiceHeader.Replace("Table","Invoice");

        // Prepare for Transactions
        DataSet ds = dsRptXLines( _Token, _mdb, bHeadOffice, iInvoiceItemId, iResItemId, iHPIndex,
          dtStart, dtEnd, bDemoInvoice, eLocation, eCashRegHistory_ActionType, iCashRegHistoryLineId, bSummaryOnly, iCashRegNo,
          iMinInvoiceInternalKey, iMaxInvoiceInternalKey );

        System.Xml.XmlDocument xmlDoc=new System.Xml.XmlDocument();
        XmlDeclaration xmldecl;
        xmldecl=xmlDoc.CreateXmlDeclaration( "1.0", "utf-8", null );

        System.Xml.XmlNode root;
        System.Xml.XmlElement xe1;

        // The open group at each level: xe2 is the Tender, xe3 the Currency under it, xe4 the
        // CCType under that, and xe5 the Table row. A null value means that level was never
        // opened, and the close checks use this to skip writing totals.
        System.Xml.XmlElement xe2 = null;
        System.Xml.XmlElement xe3 = null;
        System.Xml.XmlElement xe4 = null;
        System.Xml.XmlElement xe5 = null;
        System.Xml.XmlText xe3t;

        root=xmlDoc.CreateElement( "NewDataSet" );
        xmlDoc.AppendChild( root );

        // Optimazation to make the report printing the blink of eye...
        short iCurrCurrency=-1;
        int iCurrCard=-1;
        // Running totals: cSum and iCountTotal per Tender, fcSum, cSum_2 and iPayments per
        // Currency, cSumHelper, cSumHelper_2 and iCCPayments per CCType, cAllSum and iCountTotal2
        // for the whole report, and cRptZCashRegister for cash in the country currency. Each
        // group's totals reset when its group opens.
        decimal cSum=0;
        decimal cSum_2=0;
        decimal fcSum=0;
        decimal cAllSum=0;
        decimal cSumHelper=0;
        decimal cSumHelper_2=0;
        decimal cRptZCashRegister=0;
        int iPayments=0;
        int iCCPayments=0;
        int iCountTotal=0;
        int iCountTotal2=0;
        // Starts at -1 so the first row opens a Tender group; later rows compare their tender with
        // it.
        int iOldTenderId = -1;
        string sDetails;
        DataRow row;

        // Written before everything else, so bSummaryOnly is the first child of the root in the
        // serialized document.
        XmlNode xmlBegiSummaryOnly = xmlDoc.CreateElement( "bSummaryOnly" );
        XmlText xmlText = xmlDoc.CreateTextNode( (bSummaryOnly ? "1" : "0") );
        xmlBegiSummaryOnly.AppendChild( xmlText );
        root.AppendChild( xmlBegiSummaryOnly ); 

        string sCashRegName2="";
        // Register 999 gets a translated label instead of a name from
        // EZResMgr.CMisc.sCashRegistrName.
        if (iCashRegNo == 999)
        {
          sCashRegName2=_mdb.Translate("without" , _Token.eLang)+" "+_mdb.Translate("No." , _Token.eLang);
        }
        else
        {
          sCashRegName2=EZResMgr.CMisc.sCashRegistrName( _Token.Item, _mdb, iCashRegNo );
        }
        // Runs only when the caller passed an action type; the history row loaded by line id
        // supplies the creation time printed for the Z and paid-out variants.
        if (eCashRegHistory_ActionType != default(eCashRegHistory_ActionType_t))
        {
          CCashRegHistory CCashRegHistory=new CCashRegHistory_sValue2Ints_1Decimal();
          CCashRegHistory.FillByLineId( new CDBInterface( _mdb ), iInvoiceItemId, iCashRegNo, iCashRegHistoryLineId );
          // The Z variant replaces the title with RptZ-EOD, appends the history line id when
          // positive, and marks the document with RptZCashRegister 1.
          if (eCashRegHistory_ActionType==eCashRegHistory_ActionType_t.Z)
          {
            sRptName=_mdb.Translate("RptZ",_Token.eLang)+"-"+_mdb.Translate("EOD",_Token.eLang);
            if (iCashRegHistoryLineId > 0)
            {
              sRptName=sRptName+" "+iCashRegHistoryLineId.ToString();
            }
          
            xe1=xmlDoc.CreateElement( "RptZCashRegister" );
            xe3t=xmlDoc.CreateTextNode("1");
            xe1.AppendChild( xe3t );
            root.AppendChild( xe1 );
            xe1=xmlDoc.CreateElement( "iCashRegNo" );
            xe3t=xmlDoc.CreateTextNode(iCashRegNo.ToString());
            xe1.AppendChild( xe3t );
            root.AppendChild( xe1 );
            xe1=xmlDoc.CreateElement( "sCashRegistrName" );
            xe3t=xmlDoc.CreateTextNode(sCashRegName2);
            xe1.AppendChild( xe3t );
            root.AppendChild( xe1 );
            xe1=xmlDoc.CreateElement( "dtCreated" );
            xe3t=xmlDoc.CreateTextNode(CCashRegHistory._dtCreated.ToShortDateString() + " " + CCashRegHistory._dtCreated.ToShortTimeString());
            xe1.AppendChild( xe3t );
            root.AppendChild( xe1 );
          }
          else if (eCashRegHistory_ActionType==eCashRegHistory_ActionType_t.EOD)
          {
            // Whether a maximum key was passed at entry decides between the two EOD variants; the
            // X variant prints the current time, the other prints the history row's creation time.
            if (bResetFromBeginning) // report X
            {
              sRptName=_mdb.Translate("RptX",_Token.eLang);
              xe1=xmlDoc.CreateElement( "bRptX" );
              xe3t=xmlDoc.CreateTextNode("1");
              xe1.AppendChild( xe3t );
              root.AppendChild( xe1 );
              xe1=xmlDoc.CreateElement( "sRptName2" );
              // sRptName2 takes its text from _mdb.Msg in the session language; the paid-out
              // variant uses a different message number.
              xe3t=xmlDoc.CreateTextNode(_mdb.Msg(348,_Token.eLang));
              xe1.AppendChild( xe3t );
              root.AppendChild( xe1 );
              xe1=xmlDoc.CreateElement( "iCashRegNo" );
              xe3t=xmlDoc.CreateTextNode(iCashRegNo.ToString());
              xe1.AppendChild( xe3t );
              root.AppendChild( xe1 );
              xe1=xmlDoc.CreateElement( "sCashRegistrName" );
              xe3t=xmlDoc.CreateTextNode(sCashRegName2);
              xe1.AppendChild( xe3t );
              root.AppendChild( xe1 );
              xe1=xmlDoc.CreateElement( "dtCreated" );
              xe3t=xmlDoc.CreateTextNode(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString());
              xe1.AppendChild( xe3t );
              root.AppendChild( xe1 );
            }
            else // paid out
            {
              sRptName=_mdb.Translate("PaidOut",_Token.eLang);
              xe1=xmlDoc.CreateElement( "bPaidOut" );
              xe3t=xmlDoc.CreateTextNode("1");
              xe1.AppendChild( xe3t );
              root.AppendChild( xe1 );
              xe1=xmlDoc.CreateElement( "sRptName2" );
              xe3t=xmlDoc.CreateTextNode(_mdb.Msg(347,_Token.eLang));
              xe1.AppendChild( xe3t );
              root.AppendChild( xe1 );
              xe1=xmlDoc.CreateElement( "iCashRegNo" );
              xe3t=xmlDoc.CreateTextNode(iCashRegNo.ToString());
              xe1.AppendChild( xe3t );
              root.AppendChild( xe1 );
              xe1=xmlDoc.CreateElement( "sCashRegistrName" );
              xe3t=xmlDoc.CreateTextNode(sCashRegName2);
              xe1.AppendChild( xe3t );
              root.AppendChild( xe1 );
              xe1=xmlDoc.CreateElement( "dtCreated" );
              xe3t=xmlDoc.CreateTextNode(CCashRegHistory._dtCreated.ToShortDateString() + " " + CCashRegHistory._dtCreated.ToShortTimeString());
              xe1.AppendChild( xe3t );
              root.AppendChild( xe1 );
            }
          }
        }

        // Stays 300 when the parameter is missing or does not convert to an integer.
        int iInvNarrowPrintWidth = 300;
        try
        {
          iInvNarrowPrintWidth = Convert.ToInt32( _mdb.GetParam( "iInvNarrowPrintWidth" ) );
        }
        catch { }
        xe1=xmlDoc.CreateElement( "iCountryCurrency" );
        xe3t=xmlDoc.CreateTextNode(_Token.iCountryCurrency.ToString());
        xe1.AppendChild( xe3t );
        root.AppendChild( xe1 );
        xe1=xmlDoc.CreateElement( "sCurrencySymbol" );
        xe3t=xmlDoc.CreateTextNode(_Token.sCurrencySymbol.ToString());
        xe1.AppendChild( xe3t );
        root.AppendChild( xe1 );
        xe1=xmlDoc.CreateElement( "iLang" );
        xe3t=xmlDoc.CreateTextNode(((int)_Token.eLang).ToString());
        xe1.AppendChild( xe3t );
        root.AppendChild( xe1 );
        xe1=xmlDoc.CreateElement( "dir" );
        xe3t=xmlDoc.CreateTextNode(_Token.eLangDir.ToString());
        xe1.AppendChild( xe3t );
        root.AppendChild( xe1 );
        // bRptZReset is 1 whenever a minimum key was given, whether or not the caller also gave a
        // maximum.
        xe1=xmlDoc.CreateElement( "bRptZReset" );
        xe3t=xmlDoc.CreateTextNode(( iMinInvoiceInternalKey > 0 ? "1" : "0" ));
        xe1.AppendChild( xe3t );
        root.AppendChild( xe1 );
        xe1=xmlDoc.CreateElement( "iHPIndex" );
        xe3t=xmlDoc.CreateTextNode(iHPIndex.ToString());
        xe1.AppendChild( xe3t );
        root.AppendChild( xe1 );
        xe1=xmlDoc.CreateElement( "iMinInvoiceInternalKey" );
        xe3t=xmlDoc.CreateTextNode(iMinInvoiceInternalKey.ToString());
        xe1.AppendChild( xe3t );
        root.AppendChild( xe1 );
        xe1=xmlDoc.CreateElement( "iMaxInvoiceInternalKey" );
        // Shows the maximum after it may have been filled from the database, so a reset report
        // with no maximum prints the newest key found at run time.
        xe3t=xmlDoc.CreateTextNode(iMaxInvoiceInternalKey.ToString());
        xe1.AppendChild( xe3t );
        root.AppendChild( xe1 );
        xe1=xmlDoc.CreateElement( "iInvNarrowPrintWidth" );
        xe3t=xmlDoc.CreateTextNode(iInvNarrowPrintWidth.ToString());
        xe1.AppendChild( xe3t );
        root.AppendChild( xe1 );
        // Any exception in the row loop stops the walk at that row; groups opened so far still get
        // their closing totals below, but bSuccess turns false and the method returns an empty
        // string.
        try
        {
          // Loaded lazily on the first credit line with a numeric validation number and reused for
          // the rest of the report, so the card service is asked at most once per call.
          Dictionary<string, ZCreditTransaction> dCreditTransactions = null;
          for ( int i = 0 ; i < ds.Tables[ 0 ].Rows.Count ; i++ )
          {
            row = ds.Tables[ 0 ].Rows[ i ];

            // A DBNull in bLocationHeadOffice makes Convert.ToBoolean throw, which ends the loop
            // through the catch. Rows from the other location are skipped here even in key-range
            // reports, where no location condition was added to the SQL.
            bool bHO=Convert.ToBoolean(row["bLocationHeadOffice"]);
            if (eLocation == eLocation_t.Indifferent || (bHO && eLocation==eLocation_t.HeadOffice || !bHO && eLocation==eLocation_t.Site))
            {
              // Rows must be ordered by tender, then currency, then card, because each level opens
              // a new group only when its key differs from the previous row.
              if (iOldTenderId != Convert.ToInt16(row["iTenderId"]))
              {
                // Resetting the card and currency trackers forces the checks below to open a new
                // Currency and CCType under the new Tender; those checks close the old Currency
                // and CCType with their totals before the variables point to the new elements.
                if (xe4 != null)
                {
                  iCurrCard=-1;
                }
                if (xe3 != null)
                {
                  iCurrCurrency=-1;
                }
                // The old Tender's totals must be appended before xe2 is reassigned, because after
                // that line the old element can no longer be reached.
                if (xe2 != null) // file end
                {
                  xe1 = xmlDoc.CreateElement( "cSum" );
                  xe3t = xmlDoc.CreateTextNode( cSum.ToString() );
                  xe1.AppendChild( xe3t );
                  xe2.AppendChild( xe1 );

                  xe1 = xmlDoc.CreateElement( "fcSum" );
                  // The tender's fcSum is cSum formatted with N2, the current culture's group
                  // separator and two decimals: 1234.5 gives "1,234.50" in an English culture.
                  xe3t = xmlDoc.CreateTextNode( cSum.ToString( "N2" ) );
                  xe1.AppendChild( xe3t );
                  xe2.AppendChild( xe1 );

                  xe1 = xmlDoc.CreateElement( "iCountTotal" );
                  xe3t = xmlDoc.CreateTextNode( iCountTotal.ToString() );
                  xe1.AppendChild( xe3t );
                  xe2.AppendChild( xe1 );
                }

                xe2 = xmlDoc.CreateElement( "Tender" );
                root.AppendChild( xe2 );

                iOldTenderId = Convert.ToInt16( row["iTenderId"] );
                xe1 = xmlDoc.CreateElement( "iTenderId" );
                xe3t = xmlDoc.CreateTextNode( iOldTenderId.ToString() );
                xe1.AppendChild( xe3t );
                xe2.AppendChild( xe1 );

                string sTenderId = "";
                // Tender ids are turned into translation keys; ids with no case, including 4's
                // neighbours not listed, fall to the "Other" key.
                switch ( iOldTenderId )
                {
                  case 1:
                    sTenderId = _mdb.Translate( "Cash", _Token.eLang );
                    break;
                  case 2:
                    sTenderId = _mdb.Translate( "check_payMath", _Token.eLang );
                    break;
                  case 3:
                    sTenderId = _mdb.Translate( "credit card", _Token.eLang );
                    break;
                  case 4:
                    sTenderId = _mdb.Translate( "bank transfer", _Token.eLang );
                    break;
                  case 5:
                    sTenderId = _mdb.Translate( "Vouchers", _Token.eLang );
                    break;
                  case 10:
                    sTenderId = _mdb.Translate( "Coupons", _Token.eLang );
                    break;
                  case 11:
                    sTenderId = _mdb.Translate( "MimushRes", _Token.eLang );
                    break;
                  default:
                    sTenderId = _mdb.Translate( "Other", _Token.eLang );
                    break;
                }

                xe1 = xmlDoc.CreateElement( "sTenderId" );
                xe3t = xmlDoc.CreateTextNode( sTenderId );
                xe1.AppendChild( xe3t );
                xe2.AppendChild( xe1 );

                // The tender totals restart only after the old values were written above.
                cSum = 0;
                iCountTotal = 0;
              }

              // The currency check also fires right after a tender change, because the tender
              // block set iCurrCurrency to -1.
              if ( iCurrCurrency != Convert.ToInt16( row[ "iCurrency" ] ) )
              {
                if ( xe4 != null )
                {
                  iCurrCard = -1;
                }
                if ( xe3 != null ) // file end
                {

                  xe1 = xmlDoc.CreateElement( "cSum" );
                  xe3t = xmlDoc.CreateTextNode( fcSum.ToString() );
                  xe1.AppendChild( xe3t );
                  xe3.AppendChild( xe1 );
                  xe1 = xmlDoc.CreateElement( "fcSum" );
                  xe3t = xmlDoc.CreateTextNode( fcSum.ToString( "N2" ) );
                  xe1.AppendChild( xe3t );
                  xe3.AppendChild( xe1 );

                  xe1 = xmlDoc.CreateElement( "cSum_2" );
                  xe3t = xmlDoc.CreateTextNode( cSum_2.ToString() );
                  xe1.AppendChild( xe3t );
                  xe3.AppendChild( xe1 );
                  xe1 = xmlDoc.CreateElement( "fcSum_2" );
                  xe3t = xmlDoc.CreateTextNode( cSum_2.ToString( "N2" ) );
                  xe1.AppendChild( xe3t );
                  xe3.AppendChild( xe1 );

                  xe1 = xmlDoc.CreateElement( "iCountTotal" );
                  // The Currency's iCountTotal is the number of rows counted under it, iPayments,
                  // not the tender count.
                  xe3t = xmlDoc.CreateTextNode( iPayments.ToString() );
                  xe1.AppendChild( xe3t );
                  xe3.AppendChild( xe1 );
                }
                xe3 = xmlDoc.CreateElement( "Currency" );
                xe2.AppendChild( xe3 );
                iCurrCurrency = Convert.ToInt16( row[ "iCurrency" ] );

                xe1 = xmlDoc.CreateElement( "iCurrency" );
                xe3t = xmlDoc.CreateTextNode( iCurrCurrency.ToString() );
                xe1.AppendChild( xe3t );
                xe3.AppendChild( xe1 );

                // The description is the translated text of the short description the token holds
                // for this currency.
                sCurrencyDesc = _mdb.Translate( _Token.GetCurrencyShortDesc( iCurrCurrency ), _Token.eLang );
                sCurrencySymbol = _Token.GetCurrencySymbol( iCurrCurrency );

                xe1 = xmlDoc.CreateElement( "sCurrency" );
                xe3t = xmlDoc.CreateTextNode( sCurrencyDesc );
                xe1.AppendChild( xe3t );
                xe3.AppendChild( xe1 );

                xe1 = xmlDoc.CreateElement( "sCurrencySymbol" );
                xe3t = xmlDoc.CreateTextNode( sCurrencySymbol );
                xe1.AppendChild( xe3t );
                xe3.AppendChild( xe1 );

                fcSum = 0;
                // Both currency totals restart from 0 for the new Currency.
                cSum_2 = fcSum;
                iPayments = 0;
              }

              // Credit-card tender rows are grouped by the raw iCardId with fixed card labels;
              // rows of every other tender are grouped by the prefixed card id that dsRptXLines
              // produces and labelled from CouponTypes.
              if ( iOldTenderId == (short)eRefType_t.CreditCard )
              {
                // The card check also fires after a tender or currency change, because those
                // blocks set iCurrCard to -1, so every row sits under some CCType.
                if ( iCurrCard != Convert.ToInt16( row[ "iCardId" ] ) )
                {
                  if ( xe4 != null ) // file end
                  {
                    xe1 = xmlDoc.CreateElement( "cSum" );
                    xe3t = xmlDoc.CreateTextNode( cSumHelper.ToString() );
                    xe1.AppendChild( xe3t );
                    xe4.AppendChild( xe1 );

                    xe1 = xmlDoc.CreateElement( "cSum_2" );
                    xe3t = xmlDoc.CreateTextNode( cSumHelper_2.ToString() );
                    xe1.AppendChild( xe3t );
                    xe4.AppendChild( xe1 );

                    xe1 = xmlDoc.CreateElement( "fcSum" );
                    xe3t = xmlDoc.CreateTextNode( cSumHelper.ToString( "N2" ) );
                    xe1.AppendChild( xe3t );
                    xe4.AppendChild( xe1 );

                    xe1 = xmlDoc.CreateElement( "fcSum_2" );
                    xe3t = xmlDoc.CreateTextNode( cSumHelper_2.ToString( "N2" ) );
                    xe1.AppendChild( xe3t );
                    xe4.AppendChild( xe1 );

                    xe1 = xmlDoc.CreateElement( "iCountTotal" );
                    xe3t = xmlDoc.CreateTextNode( iCCPayments.ToString() );
                    xe1.AppendChild( xe3t );
                    xe4.AppendChild( xe1 );
                  }
                  xe4 = xmlDoc.CreateElement( "CCType" );
                  xe3.AppendChild( xe4 );
                  iCurrCard = Convert.ToInt16( row[ "iCardId" ] );

                  xe1 = xmlDoc.CreateElement( "iCCardId" );
                  xe3t = xmlDoc.CreateTextNode( iCurrCard.ToString() );
                  xe1.AppendChild( xe3t );
                  xe4.AppendChild( xe1 );

                  string sCCardId = "";
                  // Card ids map to translation keys; ids with no case, including 5, use the
                  // "Other" key.
                  switch ( iCurrCard )
                  {
                    case 1:
                      sCCardId = _mdb.Translate( "Master Card", _Token.eLang );
                      break;
                    case 2:
                      sCCardId = _mdb.Translate( "Visa", _Token.eLang );
                      break;
                    case 3:
                      sCCardId = _mdb.Translate( "Diners", _Token.eLang );
                      break;
                    case 4:
                      sCCardId = _mdb.Translate( "amex", _Token.eLang );
                      break;
                    case 6:
                      sCCardId = _mdb.Translate( "OtherCC", _Token.eLang );
                      break;
                    default:
                      sCCardId = _mdb.Translate( "Other", _Token.eLang );
                      break;
                  }
                  xe1 = xmlDoc.CreateElement( "sCCardId" );
                  xe3t = xmlDoc.CreateTextNode( sCCardId );
                  xe1.AppendChild( xe3t );
                  xe4.AppendChild( xe1 );

                  // The CCType gets the symbol of the currency group it sits in.
                  sCurrencySymbol = _Token.GetCurrencySymbol( iCurrCurrency );
                  xe1 = xmlDoc.CreateElement( "sCurrencySymbol" );
                  xe3t = xmlDoc.CreateTextNode( sCurrencySymbol );
                  xe1.AppendChild( xe3t );
                  xe4.AppendChild( xe1 );

                  cSumHelper_2 = 0;
                  cSumHelper = 0;
                  iCCPayments = 0;
                }
              }
              // feature 1337 : 05-05-2012
              else
              {
                // The prefixed id is stored in iCurrCard as Int16, so it must be at most 32767; a
                // larger value throws and ends the loop through the catch.
                if ( iCurrCard != Convert.ToInt32( row[ "iCardId" ] ) )
                {
                  if ( xe4 != null ) // file end
                  {
                    xe1 = xmlDoc.CreateElement( "cSum" );
                    xe3t = xmlDoc.CreateTextNode( cSumHelper.ToString() );
                    xe1.AppendChild( xe3t );
                    xe4.AppendChild( xe1 );

                    xe1 = xmlDoc.CreateElement( "cSum_2" );
                    xe3t = xmlDoc.CreateTextNode( cSumHelper_2.ToString() );
                    xe1.AppendChild( xe3t );
                    xe4.AppendChild( xe1 );

                    xe1 = xmlDoc.CreateElement( "fcSum" );
                    xe3t = xmlDoc.CreateTextNode( cSumHelper.ToString( "N2" ) );
                    xe1.AppendChild( xe3t );
                    xe4.AppendChild( xe1 );

                    xe1 = xmlDoc.CreateElement( "fcSum_2" );
                    xe3t = xmlDoc.CreateTextNode( cSumHelper_2.ToString( "N2" ) );
                    xe1.AppendChild( xe3t );
                    xe4.AppendChild( xe1 );

                    xe1 = xmlDoc.CreateElement( "iCountTotal" );
                    xe3t = xmlDoc.CreateTextNode( iCCPayments.ToString() );
                    xe1.AppendChild( xe3t );
                    xe4.AppendChild( xe1 );
                  }
                  xe4 = xmlDoc.CreateElement( "CCType" );
                  xe3.AppendChild( xe4 );
                  iCurrCard = Convert.ToInt16( row[ "iCardId" ] );

                  // the first digit of the card id tells whose coupon table it belongs to
                  eRefType_t tableType = eRefType_t.Undefined;
                  // Example: 27 gives MimushAddLink with coupon id 7, and 13 gives MimushResLink
                  // with coupon id 3. A one-digit id such as 5 is not "1", so it counts as
                  // MimushAddLink; its remainder is empty, Convert.ToInt32 throws, and the id
                  // stays 5.
                  string sCardIdFull = iCurrCard.ToString();
                  try
                  {
                    if ( sCardIdFull.Substring( 0, 1 ) == "1" )
                    {
                      tableType = eRefType_t.MimushResLink;
                    }
                    else
                    { // it is == "2"
                      tableType = eRefType_t.MimushAddLink;
                    }
                  }
                  catch { }

                  // Falls back to the whole id when the remainder is empty or not a number.
                  int iCCardId = iCurrCard;
                  try
                  {             
                    iCCardId = Convert.ToInt32( sCardIdFull.Substring( 1 ) );
                  }
                  catch { }
                  
                  xe1 = xmlDoc.CreateElement( "iCCardId" );
                  xe3t = xmlDoc.CreateTextNode( iCCardId.ToString() );
                  xe1.AppendChild( xe3t );
                  xe4.AppendChild( xe1 );

                  string sCCardId = "";
                  short iResItemIdDiferIfRes = 0;
                  // MimushAddLink groups read coupon names from the parent item of the row's
                  // reservation item, matching the owner chosen when dsRptXLines priced the row.
                  if ( tableType == eRefType_t.MimushAddLink )
                  {
                    iResItemIdDiferIfRes = _Token.GetItem( Convert.ToInt16( row[ "iResItemId" ] ) ).iParentItemId;
                  }
                  else
                  {
                    iResItemIdDiferIfRes = Convert.ToInt16( row[ "iResItemId" ] );
                  }
                  // Zero or negative ids get an empty label instead of a lookup.
                  if ( iCCardId > 0 )
                  {
                    sCCardId = _mdb.ExecuteScaler( string.Format( "select sDesc from CouponTypes where iItemId = {0} and iCouponId = {1}", iResItemIdDiferIfRes, iCCardId ) );
                  }
                  else
                  {
                    sCCardId = "";
                  }
                  xe1 = xmlDoc.CreateElement( "sCCardId" );
                  xe3t = xmlDoc.CreateTextNode( sCCardId );
                  xe1.AppendChild( xe3t );
                  xe4.AppendChild( xe1 );

                  sCurrencySymbol = _Token.GetCurrencySymbol( iCurrCurrency );
                  xe1 = xmlDoc.CreateElement( "sCurrencySymbol" );
                  xe3t = xmlDoc.CreateTextNode( sCurrencySymbol );
                  xe1.AppendChild( xe3t );
                  xe4.AppendChild( xe1 );

                  cSumHelper_2 = 0;
                  cSumHelper = 0;
                  iCCPayments = 0;
                }
              }

              // Each payment row becomes a Table under the current CCType; xe4 is always set by
              // this point, because the first row always opens a card group.
              xe5 = xmlDoc.CreateElement( "Table" );
              xe4.AppendChild( xe5 );

              // A DBNull dtCreated throws here and ends the loop through the catch.
              DateTime dtCreated = Convert.ToDateTime( row[ "dtCreated" ] );
              xe1 = xmlDoc.CreateElement( "dtCreated" );
              // Shortens the year by replacing the four-digit year text with its last two digits
              // wherever it appears in the culture's short date string.
              xe3t = xmlDoc.CreateTextNode( dtCreated.ToShortDateString().Replace( dtCreated.Year.ToString(), dtCreated.Year.ToString().Substring( 2 ) ) );
              xe1.AppendChild( xe3t );
              xe5.AppendChild( xe1 );

              xe1 = xmlDoc.CreateElement( "iInvoiceId" );
              xe3t = xmlDoc.CreateTextNode( row[ "iInvoiceId" ].ToString() );
              xe1.AppendChild( xe3t );
              xe5.AppendChild( xe1 );

              xe1 = xmlDoc.CreateElement( "iInvoiceType" );
              xe3t = xmlDoc.CreateTextNode( row[ "iInvoiceType" ].ToString() );
              xe1.AppendChild( xe3t );
              xe5.AppendChild( xe1 );

              // A zero exchange rate is treated as 1, so the division below never divides by zero
              // and a rate-less row keeps its amount in the converted fields.
              decimal cAmountExchangePay = Convert.ToDecimal( row[ "cAmount" ] );
              decimal cExchangeRateRptZ = Convert.ToDecimal( row[ "cExchangeRate" ] );
              if ( cExchangeRateRptZ == 0 )
                cExchangeRateRptZ = 1;

              xe1 = xmlDoc.CreateElement( "cAmount" );
              xe3t = xmlDoc.CreateTextNode( cAmountExchangePay.ToString() );
              xe1.AppendChild( xe3t );
              xe5.AppendChild( xe1 );

              xe1 = xmlDoc.CreateElement( "cAmount2" );
              // cAmount2 is the amount divided by the row's rate. Example: 350 at rate 3.5 gives
              // 100.
              xe3t = xmlDoc.CreateTextNode( (cAmountExchangePay / cExchangeRateRptZ).ToString() );
              xe1.AppendChild( xe3t );
              xe5.AppendChild( xe1 );

              xe1 = xmlDoc.CreateElement( "fcAmount" );
              xe3t = xmlDoc.CreateTextNode( cAmountExchangePay.ToString( "N2" ) );
              xe1.AppendChild( xe3t );
              xe5.AppendChild( xe1 );

              xe1 = xmlDoc.CreateElement( "fcAmount2" );
              xe3t = xmlDoc.CreateTextNode( ( cAmountExchangePay / cExchangeRateRptZ ).ToString( "N2" ) );
              xe1.AppendChild( xe3t );
              xe5.AppendChild( xe1 );

              // Reassigning from the row gives the same value as the currency check above, since
              // the row is inside the current group.
              iCurrCurrency = Convert.ToInt16( row[ "iCurrency" ] );
              xe1 = xmlDoc.CreateElement( "iCurrency" );
              xe3t = xmlDoc.CreateTextNode( iCurrCurrency.ToString() );
              xe1.AppendChild( xe3t );
              xe5.AppendChild( xe1 );

              sCurrencySymbol = _Token.GetCurrencySymbol( iCurrCurrency );
              xe1 = xmlDoc.CreateElement( "sCurrencySymbol" );
              xe3t = xmlDoc.CreateTextNode( sCurrencySymbol );
              xe1.AppendChild( xe3t );
              xe5.AppendChild( xe1 );

              // The location flag is copied as its text form, for example "True" or "False".
              xe1 = xmlDoc.CreateElement( "bLocationHeadOffice" );
              xe3t = xmlDoc.CreateTextNode( row[ "bLocationHeadOffice" ].ToString().ToString() );
              xe1.AppendChild( xe3t );
              xe5.AppendChild( xe1 );

              // sDetails is a ';'-separated string whose fields depend on the tender; the branches
              // below pick fields by position.
              sDetails = (row["sDetails"]).ToString();

              // Optimazation to make the report printing the blink of eye...
              if ( iOldTenderId == 2 )
              {
                // Cheque details use fields 0 to 4; a shorter string throws
                // IndexOutOfRangeException after the earlier fields were appended, and the empty
                // catch keeps those partial elements.
                string[] sPart2 = sDetails.Split( Convert.ToChar( ";" ) );
                try
                {
                  xe1 = xmlDoc.CreateElement( "CheckNo" );
                  xe3t = xmlDoc.CreateTextNode( sPart2[ 0 ].ToString() );
                  xe1.AppendChild( xe3t );
                  xe5.AppendChild( xe1 );

                  xe1 = xmlDoc.CreateElement( "Bk" );
                  xe3t = xmlDoc.CreateTextNode( sPart2[ 1 ].ToString() );
                  xe1.AppendChild( xe3t );
                  xe5.AppendChild( xe1 );

                  xe1 = xmlDoc.CreateElement( "Branch" );
                  xe3t = xmlDoc.CreateTextNode( sPart2[ 2 ].ToString() );
                  xe1.AppendChild( xe3t );
                  xe5.AppendChild( xe1 );

                  xe1 = xmlDoc.CreateElement( "Acc" );
                  xe3t = xmlDoc.CreateTextNode( sPart2[ 3 ].ToString() );
                  xe1.AppendChild( xe3t );
                  xe5.AppendChild( xe1 );

                  xe1 = xmlDoc.CreateElement( "dtValue" );
                  xe3t = xmlDoc.CreateTextNode( sPart2[ 4 ].ToString() );
                  xe1.AppendChild( xe3t );
                  xe5.AppendChild( xe1 );
                }
                catch {}
              }
              else
              if ( iOldTenderId == 3 )
              {
                // Credit details use fields 1, 2, 5, 6, 7 and, when present, 9; a missing field
                // ends the branch through the empty catch with the elements appended so far kept.
                string[] sPart2 = sDetails.Split( Convert.ToChar( ";" ) );
                try
                {
                  xe1 = xmlDoc.CreateElement( "iPaymentType" );
                  xe3t = xmlDoc.CreateTextNode( sPart2[ 1 ].ToString() );
                  xe1.AppendChild( xe3t );
                  xe5.AppendChild( xe1 );

                  xe1 = xmlDoc.CreateElement( "iPayments" );
                  xe3t = xmlDoc.CreateTextNode( sPart2[ 2 ].ToString() );
                  xe1.AppendChild( xe3t );
                  xe5.AppendChild( xe1 );

                  string sCCNo = sPart2[ 5 ];
                  xe1 = xmlDoc.CreateElement( "CCNoFull" );
                  xe3t = xmlDoc.CreateTextNode( sCCNo.ToString() );
                  xe1.AppendChild( xe3t );
                  xe5.AppendChild( xe1 );

                  // Keeps only the last four characters. Example: "123456789" gives "6789"; a
                  // value of four characters or fewer is kept whole.
                  if ( sCCNo.Length > 4 )
                  {
                    sCCNo = sCCNo.Substring( sCCNo.Length - 4 );
                  }
                  xe1 = xmlDoc.CreateElement( "CCNo" );
                  xe3t = xmlDoc.CreateTextNode( sCCNo.ToString() );
                  xe1.AppendChild( xe3t );
                  xe5.AppendChild( xe1 );

                  xe1 = xmlDoc.CreateElement( "Expr" );
                  xe3t = xmlDoc.CreateTextNode( sPart2[ 6 ].ToString() );
                  xe1.AppendChild( xe3t );
                  xe5.AppendChild( xe1 );

                  xe1 = xmlDoc.CreateElement( "OwnerId" );
                  xe3t = xmlDoc.CreateTextNode( sPart2[ 7 ].ToString() );
                  xe1.AppendChild( xe3t );
                  xe5.AppendChild( xe1 );


                  string sValidationNumber = "";
                  // The length check is needed because field 9 only exists when the string has at
                  // least ten fields.
                  if ( sPart2.Length > 9 )
                  {
                    try // before change index sPart2[8] we need to see to relevant to older invoices.
                    {
                      sValidationNumber = sPart2[ 9 ];
                    }
                    catch { }
                  }

                  // validation number exist and valid
                  bool bVerified = false;
                  // Stays 0 when the line is not verified; otherwise it holds the StatusCode of
                  // the matching transaction, which GetCreditTransactions limits to 1 or 2.
                  byte yVerifiedStatus = 0;
                  try
                  {
                    // A non-numeric or empty validation number throws here, so the card service is
                    // not called for it and the line is marked unverified.
                    Convert.ToInt64( sValidationNumber ); // we want make sure that value is as number

                    // The terminal id and password are read from the token's item parameters on
                    // every credit line, though they only matter the first time the list is
                    // loaded.
                    string sTerminalId = _mdb.GetParam( _Token.iItemId, eParam.sEZCredit_TermId.ToString() );
                    string sPassword = _mdb.GetParam( _Token.iItemId, eParam.sEZCredit_TermPwd.ToString() );
                    if ( dCreditTransactions == null )
                    {
                      // The transaction list covers dtStart to dtEnd with search type "0", even
                      // when the report itself is limited by invoice keys.
                      dCreditTransactions = GetCreditTransactions( sTerminalId, sPassword, dtStart, dtEnd, "0" );
                    }

                    try
                    {
                      // The dictionary indexer throws KeyNotFoundException when no transaction has
                      // this reference number, which the inner catch turns into unverified.
                      ZCreditTransaction ZCreditTransaction = dCreditTransactions[ sValidationNumber ];
                      bVerified = true;
                      yVerifiedStatus = ZCreditTransaction.StatusCode;
                    }
                    catch
                    {
                      bVerified = false;
                    }
                  }
                  catch
                  {
                    bVerified = false;
                  }

                  xe1 = xmlDoc.CreateElement( "sValidationNumber" );
                  xe3t = xmlDoc.CreateTextNode( sValidationNumber );
                  xe1.AppendChild( xe3t );
                  xe5.AppendChild( xe1 );

                  xe1 = xmlDoc.CreateElement( "bVerified" );
                  xe3t = xmlDoc.CreateTextNode( bVerified ? "1" : "0" );
                  xe1.AppendChild( xe3t );
                  xe5.AppendChild( xe1 );

                  xe1 = xmlDoc.CreateElement( "iVerifiedStatus" );
                  xe3t = xmlDoc.CreateTextNode( yVerifiedStatus.ToString() );
                  xe1.AppendChild( xe3t );
                  xe5.AppendChild( xe1 );
                }
                catch { }
              }
              else
              if ( iOldTenderId == 5 )
              {
                // description for each voucher
                string[] sPart2 = sDetails.Split( Convert.ToChar( ";" ) );
                // This branch has no try, so the first field must have at least two characters and
                // a second field must exist; otherwise the exception ends the whole row loop and
                // the report comes back empty.
                xe1 = xmlDoc.CreateElement( "sVoucherDesc" );
                xe3t = xmlDoc.CreateTextNode( sPart2[ 0 ].ToString().Substring( 2 ) );
                xe1.AppendChild( xe3t );
                xe5.AppendChild( xe1 );

                xe1 = xmlDoc.CreateElement( "sVoucherNo" );
                xe3t = xmlDoc.CreateTextNode( sPart2[ 1 ].ToString() );
                xe1.AppendChild( xe3t );
                xe5.AppendChild( xe1 );
              }
              else
              if ( iOldTenderId == (int)eRefType_t.Coupons )
              {
                // Only the first field is used, as the coupon number.
                string[] sPart2 = sDetails.Split( Convert.ToChar( ";" ) );
                try
                {
                  xe1 = xmlDoc.CreateElement( "sCouponNo" );
                  xe3t = xmlDoc.CreateTextNode( sPart2[ 0 ].ToString() );
                  xe1.AppendChild( xe3t );
                  xe5.AppendChild( xe1 );
                }
                catch { }
              }
              else
              if ( iOldTenderId == (int)eRefType_t.MimushRes ) //mimush
              {
                // Field 1 is taken as the order id; a string with a single field leaves the
                // element out.
                string[] sPart2 = sDetails.Split( Convert.ToChar( ";" ) );
                try
                {
                  xe1 = xmlDoc.CreateElement( "iOrderId" );
                  xe3t = xmlDoc.CreateTextNode( sPart2[ 1 ].ToString() );
                  xe1.AppendChild( xe3t );
                  xe5.AppendChild( xe1 );
                }
                catch { }
              }

              // default currency
              if ( iOldTenderId == 1 && iCurrCurrency == _Token.iCountryCurrency )
              {
                // Counts cash (tender 1) only when the row's currency equals the token's country
                // currency.
                cRptZCashRegister += cAmountExchangePay;
              }

              // Total payment for each currency
              fcSum += cAmountExchangePay;
              // Total payuemt for each tender
              cSum += cAmountExchangePay;
              // cSum_2 collects the rate-converted amounts of the current Currency, matching
              // cAmount2 of each row.
              cSum_2 += cAmountExchangePay / cExchangeRateRptZ;

              // print total
              cAllSum += cAmountExchangePay;

              // One row counts once at each level, whatever its amount.
              iPayments++;
              iCountTotal++;
              iCountTotal2++;
              // Card totals grow only for tender 3 and Coupons lines, so CCType groups under other
              // tenders report 0 in cSum and a count of 0.
              if ( iOldTenderId == 3 || iOldTenderId == (int)eRefType_t.Coupons )// visa special party...
              {
                cSumHelper += cAmountExchangePay;
                cSumHelper_2 += cAmountExchangePay / cExchangeRateRptZ;
                iCCPayments++;
              }
            }
          }
        }
        catch
        {
          bSuccess=false;
        }

        // Closes the groups still open after the last row; each one receives the totals that were
        // built since it opened.
        if ( xe4 != null )
        {
          xe1 = xmlDoc.CreateElement( "cSum" );
          xe3t = xmlDoc.CreateTextNode( cSumHelper.ToString() );
          xe1.AppendChild( xe3t );
          xe4.AppendChild( xe1 );

          xe1 = xmlDoc.CreateElement( "cSum_2" );
          xe3t = xmlDoc.CreateTextNode( cSumHelper_2.ToString() );
          xe1.AppendChild( xe3t );
          xe4.AppendChild( xe1 );

          xe1 = xmlDoc.CreateElement( "fcSum" );
          xe3t = xmlDoc.CreateTextNode( cSumHelper.ToString( "N2" ) );
          xe1.AppendChild( xe3t );
          xe4.AppendChild( xe1 );

          xe1 = xmlDoc.CreateElement( "fcSum_2" );
          xe3t = xmlDoc.CreateTextNode( cSumHelper_2.ToString( "N2" ) );
          xe1.AppendChild( xe3t );
          xe4.AppendChild( xe1 );

          xe1 = xmlDoc.CreateElement( "iCountTotal" );
          xe3t = xmlDoc.CreateTextNode( iCCPayments.ToString() );
          xe1.AppendChild( xe3t );
          xe4.AppendChild( xe1 );
        }
        if ( xe2 != null )
        {
          xe1 = xmlDoc.CreateElement( "cSum" );
          xe3t = xmlDoc.CreateTextNode( cSum.ToString() );
          xe1.AppendChild( xe3t );
          xe2.AppendChild( xe1 );

          xe1 = xmlDoc.CreateElement( "fcSum" );
          xe3t = xmlDoc.CreateTextNode( cSum.ToString( "N2" ) );
          xe1.AppendChild( xe3t );
          xe2.AppendChild( xe1 );

          xe1 = xmlDoc.CreateElement( "iCountTotal" );
          xe3t = xmlDoc.CreateTextNode( iCountTotal.ToString() );
          xe1.AppendChild( xe3t );
          xe2.AppendChild( xe1 );
        }
        // The Currency closing here writes the same values as the mid-loop closing, in a different
        // child order.
        if ( xe3 != null ) // file end
        {
          xe1 = xmlDoc.CreateElement( "cSum" );
          xe3t = xmlDoc.CreateTextNode( fcSum.ToString() );
          xe1.AppendChild( xe3t );
          xe3.AppendChild( xe1 );

          xe1 = xmlDoc.CreateElement( "cSum_2" );
          xe3t = xmlDoc.CreateTextNode( cSum_2.ToString() );
          xe1.AppendChild( xe3t );
          xe3.AppendChild( xe1 );

          xe1 = xmlDoc.CreateElement( "fcSum" );
          xe3t = xmlDoc.CreateTextNode( fcSum.ToString( "N2" ) );
          xe1.AppendChild( xe3t );
          xe3.AppendChild( xe1 );

          xe1 = xmlDoc.CreateElement( "fcSum_2" );
          xe3t = xmlDoc.CreateTextNode( cSum_2.ToString( "N2" ) );
          xe1.AppendChild( xe3t );
          xe3.AppendChild( xe1 );

          xe1 = xmlDoc.CreateElement( "iCountTotal" );
          xe3t = xmlDoc.CreateTextNode( iPayments.ToString() );
          xe1.AppendChild( xe3t );
          xe3.AppendChild( xe1 );
        }

        // Report-wide totals are written at the root after all groups, regardless of location or
        // tender.
        xe1 = xmlDoc.CreateElement( "cSumTotal" );
        xe3t = xmlDoc.CreateTextNode( cAllSum.ToString() );
        xe1.AppendChild( xe3t );
        root.AppendChild( xe1 );

        xe1 = xmlDoc.CreateElement( "fcSumTotal" );
        xe3t = xmlDoc.CreateTextNode( cAllSum.ToString( "N2" ) );
        xe1.AppendChild( xe3t );
        root.AppendChild( xe1 );

        xe1 = xmlDoc.CreateElement( "iCountTotal" );
        xe3t = xmlDoc.CreateTextNode( iCountTotal2.ToString() );
        xe1.AppendChild( xe3t );
        root.AppendChild( xe1 );

        xe1 = xmlDoc.CreateElement( "cTotalCountry_Cash" );
        xe3t = xmlDoc.CreateTextNode( cRptZCashRegister.ToString() );
        xe1.AppendChild( xe3t );
        root.AppendChild( xe1 );

        xe1 = xmlDoc.CreateElement( "fcTotalCountry_Cash" );
        xe3t = xmlDoc.CreateTextNode( cRptZCashRegister.ToString("N2") );
        xe1.AppendChild( xe3t );
        root.AppendChild( xe1 );

        // The serialized root starts with the exact text "<NewDataSet>", so each Replace below
        // inserts right after the opening tag. The insertion applied last ends up first:
        // InvoiceHeader, then sRptName, then the item info, then bHeadOffice, and demo
        // placeholders ahead of all of them.
        xmlBilling = xmlDoc.OuterXml;
        if (bHeadOffice) {
          xmlBilling = xmlBilling.Replace("<NewDataSet>", "<NewDataSet><bHeadOffice>1</bHeadOffice>");
        }
        // The item info block is built for the token's invoice item, not the iInvoiceItemId
        // parameter.
        sDoc=_mdb.xmlItemInfo(_Token.iInvoiceItemId, iHPIndex, _Token.eLang);
        xmlBilling=xmlBilling.Replace("<NewDataSet>","<NewDataSet>"+sDoc);
        // Only '&' is escaped in the title before it is inserted as raw text.
        xmlBilling = xmlBilling.Replace("<NewDataSet>","<NewDataSet><sRptName>" + sRptName.Replace("&","&amp;") + "</sRptName>" );
        xmlBilling=xmlBilling.Replace("<NewDataSet>","<NewDataSet>"+sInvoiceHeader);
        // Demo output renames the real business name and HP number elements by text replacement,
        // which hits both opening and closing tags, and inserts elements of the same names holding
        // X characters at the top of the document.
        if (bDemoInvoice)
        {
          xmlBilling=xmlBilling.Replace("InvoiceBusinessName","InvoiceBusinessNameXXX");
          xmlBilling=xmlBilling.Replace("<NewDataSet>","<NewDataSet><InvoiceBusinessName>XXXXXXXXX</InvoiceBusinessName>");
          xmlBilling=xmlBilling.Replace("HPNumber","HPNumberXXX");
          xmlBilling=xmlBilling.Replace("<NewDataSet>","<NewDataSet><HPNumber>XXXXXXXXX</HPNumber>");
        }
        // The finally block still runs on this return, clearing bKeepConnOpen.
        return (bSuccess ? xmlBilling : "");
      }
      catch (Exception e)
      {
        // Any exception outside the row loop, including from dsRptXLines or the header query, is
        // logged and the code after the finally block returns xmlBilling as it stood at that
        // moment.
        CLogger.LogErr( "xmlInvoiceRpt sRpt: "+sRpt , e );
      }
      finally
      {
        _mdb.bKeepConnOpen=false;
      }

      // Reached only after an exception; xmlBilling is empty if the failure came before
      // serialization, otherwise it holds the partly built text.
      xmlBilling=xmlBilling.Replace( "&amp;amp;", "&amp;" );
      return xmlBilling;
    }

    // feature 1337
    private static Dictionary<string, ZCreditTransaction> GetCreditTransactions( string Terminal, string Password, DateTime From, DateTime To, string SearchType ) // inner new search type
    {
      // Asks the card service for the terminal's transactions between the two times, formatted
      // with seconds, excluding J5 transactions and passing a 20-second TimeSpan. Returns a map
      // from reference number to transaction.
      var response = new EZBrain.CreditCard.CreditCard().RequestTransactions( new ZCreditTransactionsRequest
      {
        TerminalNumber = Terminal,
        Password = Password,
        FromDate = From.ToString( "yyyy-MM-dd HH:mm:ss" ),
        ToDate = To.ToString( "yyyy-MM-dd HH:mm:ss" ),
        SearchType = SearchType,
        IncludeJ5 = false
      }, new TimeSpan( 0, 0, 20 ) );

      // An error response yields an empty map, so every later lookup misses and each credit line
      // is marked unverified.
      if ( response.HasError )
      {
        return new Dictionary<string, ZCreditTransaction>();
      }

      var dict = new Dictionary<string, ZCreditTransaction>();
      foreach ( ZCreditTransaction row in response.Transactions )
      {
        // Only transactions with StatusCode 1 or 2, without an error flag and with a non-empty
        // reference number, enter the map.
        if ( row.StatusCode == 1 || row.StatusCode == 2 )
        {
          if ( !row.HasError && !string.IsNullOrEmpty( row.ReferenceNumber ) )
          {
            // Indexer assignment keeps the last transaction when two share a reference number
            // instead of throwing.
            dict[ row.ReferenceNumber ] = row;
          }
        }
      }

      return dict;
    }

    /// <summary>
    /// Builds the vouchers report from part 4 of the RptMaam template: rows are sorted by sDetails
    /// and grouped into Company, then VoucherType, then one Table per voucher line. sDetails must
    /// start with an integer voucher id followed by '-', then the name, then ';' and the voucher
    /// number. Example: "12-Gift;889" gives voucher id 12, name "Gift" and number "889".
    /// </summary>
    public static string sXmlRptVouchers(CInfoToken _Token , CMdb _mdb , bool bHeadOffice , short iItemId , short iHPIndex,
      string sRptName , DateTime dtStart , DateTime dtEnd)
    {
      string sSql;
      sSql=_mdb.SQLQuery("RptMaam");
      sSql=sSql.Replace( "@bHeadOffice", bHeadOffice ? "1" : "0" );
      sSql=sSql.Replace("@iItemId" , iItemId.ToString());
      sSql=sSql.Replace( "@dtStart", dtStart.ToString( "yyyy-MM-dd" ) );
      sSql=sSql.Replace( "@dtEnd", dtEnd.ToString( "yyyy-MM-dd" ) );
      sSql=sSql.Replace( "@iHPIndex", iHPIndex.ToString() );
      string[] sPart=sSql.Split(Convert.ToChar("~"));
      // Only part 4 runs; bHeadOffice, iItemId, dates and iHPIndex reach it through the
      // replacements above.
      sSql=sPart[4];
      DataSet ds=_mdb.ds(sSql);

      System.Xml.XmlDocument xmlDoc=new System.Xml.XmlDocument();
      XmlDeclaration xmldecl;
      xmldecl=xmlDoc.CreateXmlDeclaration( "1.0", "utf-8", null );

      System.Xml.XmlNode root;
      System.Xml.XmlElement xe1;
      System.Xml.XmlElement xe2;
      System.Xml.XmlElement xe3=null;
      System.Xml.XmlElement xe4=null;
      System.Xml.XmlText xe2t;

      root=xmlDoc.CreateElement( "NewDataSet" );
      xmlDoc.AppendChild( root );

      xe1=xmlDoc.CreateElement( "sRptName" );
      xe2t=xmlDoc.CreateTextNode(sRptName);
      xe1.AppendChild(xe2t);
      root.AppendChild(xe1);
      xe1=xmlDoc.CreateElement( "sdtNow" );
      xe2t=xmlDoc.CreateTextNode(dt.Now().ToShortDateString() + " " + dt.Now().ToShortTimeString());
      xe1.AppendChild(xe2t);
      root.AppendChild(xe1);
      xe1=xmlDoc.CreateElement( "iClerkId" );
      xe2t=xmlDoc.CreateTextNode(_Token.iCurrUserId.ToString());
      xe1.AppendChild(xe2t);
      root.AppendChild(xe1);
      // Same clerk lookup as in sXmlKupaRpt, keyed by the token's real parent item and user id.
      string sClerkName="";
      if (_Token.iCurrUserId > 0)
      {
        sSql="select sFullName from Users where iItemId = "+_Token.iRealParentItemId.ToString()+" AND iUserId = "+_Token.iCurrUserId.ToString();
        sClerkName=_mdb.ExecuteScaler(sSql);
      }
      xe1=xmlDoc.CreateElement( "sClerkName" );
      xe2t=xmlDoc.CreateTextNode(sClerkName);
      xe1.AppendChild(xe2t);
      root.AppendChild(xe1);
      
      // Sorting the view by sDetails groups rows with the same voucher id prefix together, which
      // the change checks below depend on; ordering is by text, so id 12 sorts before id 3.
      DataView dv = ds.Tables[0].DefaultView;
      dv.Sort="sDetails";
      string sData;
      DataRowView drv;
      int iVoucherId=0;
      int iCompanyId_Old=-1;
      int iVoucherId_Old=0;

      int iCompanyId=0;
      string sVoucherName="";
      string sVoucherNo="";
      for (int i=0; i<dv.Count; i++)
      {
        drv=dv[i];
        // The dash position is taken in the whole string and then used on the first field; this
        // only lines up because the dash sits inside the first field.
        int iDash=drv["sDetails"].ToString().IndexOf("-");
        string[] sPart3=drv["sDetails"].ToString().Split(Convert.ToChar(";"));
        try
        {
          sVoucherName=sPart3[0].Substring(iDash+1);
        }
        catch
        {
          sVoucherName="";
        }
        try
        {
          sVoucherNo=sPart3[1];
        }
        catch
        {
          sVoucherNo="";
        }
        // Without a dash iDash is -1 and Substring(0, -1) throws ArgumentOutOfRangeException;
        // nothing catches it, so the exception leaves the method.
        iVoucherId=Convert.ToInt32(drv["sDetails"].ToString().Substring(0,iDash));

        // The voucher's company is looked up under the token's invoice item, not the iItemId
        // parameter; a failed lookup counts as company 0.
        sSql=string.Format("select iCompanyId from VoucherTypes where iItemId = {0} and iVoucherId = {1}",_Token.iInvoiceItemId,iVoucherId);
        try
        {
          iCompanyId=_mdb.ExecuteIntScalar(sSql);
        }
        catch
        {
          iCompanyId=0;
        }
        // A Company element opens whenever the company differs from the previous row's, so a
        // company whose voucher types are not adjacent in the sort appears more than once.
        if (iCompanyId != iCompanyId_Old)
        {
          xe3=xmlDoc.CreateElement("Company");
          root.AppendChild(xe3); // company

          iCompanyId_Old=iCompanyId;

          xe1=xmlDoc.CreateElement( "iCompanyId" );
          xe2t=xmlDoc.CreateTextNode(iCompanyId.ToString());
          xe1.AppendChild(xe2t);
          xe3.AppendChild(xe1);
          
          string sCompanyName1;
          // Company 0 has no client record and gets the translated "CouponCompany" label.
          if (iCompanyId == 0)
          {
            sCompanyName1=_mdb.Translate("CouponCompany" , _Token.eLang);
          }
          else
          {
            sCompanyName1=_mdb.sClientName( _Token.iItemId , iCompanyId );
          }
          xe1=xmlDoc.CreateElement( "sCompanyName" );
          xe2t=xmlDoc.CreateTextNode(sCompanyName1);
          xe1.AppendChild(xe2t);
          xe3.AppendChild(xe1);
        }

        // The voucher type check is independent of the company check, so a new Company element
        // opens but keeps adding rows to the previous VoucherType when the voucher id is
        // unchanged.
        if (iVoucherId != iVoucherId_Old)
        {
          xe4=xmlDoc.CreateElement( "VoucherType" );
          xe3.AppendChild( xe4 );
          iVoucherId_Old=iVoucherId;

          xe1=xmlDoc.CreateElement( "iVoucherId" );
          xe2t=xmlDoc.CreateTextNode(iVoucherId.ToString());
          xe1.AppendChild(xe2t);
          xe4.AppendChild(xe1);

          xe1=xmlDoc.CreateElement( "sVoucherName" );
          xe2t=xmlDoc.CreateTextNode(sVoucherName);
          xe1.AppendChild(xe2t);
          xe4.AppendChild(xe1);
        }

        xe2=xmlDoc.CreateElement( "Table" );
        xe4.AppendChild( xe2 );

        // Copies every column generically: DateTime columns become date and time text, or today's
        // date when the value does not convert (for example DBNull); Decimal columns produce an N2
        // element prefixed with 'f' plus a raw element; everything else is copied with ToString.
        // Example: cAmount 1234.50 gives fcAmount "1,234.50" in an English culture and cAmount
        // "1234.50".
        for (int j=0; j<ds.Tables[0].Columns.Count; j++)
        {
          if (ds.Tables[0].Columns[j].DataType.ToString().IndexOf("DateTime") > -1)
          {
            try
            {
              sData=Convert.ToDateTime(drv[j]).ToShortDateString() + " " + Convert.ToDateTime(drv[j]).ToShortTimeString();
            }
            catch
            {
              sData=dt.Now().ToShortDateString();
            }
          }
          else
            if (ds.Tables[0].Columns[j].DataType.ToString().IndexOf("Decimal") > -1)
          {
            try
            {
              sData=Convert.ToDecimal(drv[j]).ToString("N2");
            }
            catch
            {
              sData=drv[j].ToString();
            }
            xe1=xmlDoc.CreateElement("f"+ds.Tables[0].Columns[j].ColumnName);
            xe2t=xmlDoc.CreateTextNode(sData);
            xe1.AppendChild(xe2t);
            xe2.AppendChild(xe1);

            try
            {
              sData=Convert.ToDecimal(drv[j]).ToString();
            }
            catch
            {
              sData=drv[j].ToString();
            }
          }
          else
          {
            sData=drv[j].ToString();
          }        
          xe1=xmlDoc.CreateElement(ds.Tables[0].Columns[j].ColumnName);
          xe2t=xmlDoc.CreateTextNode(sData);
          xe1.AppendChild(xe2t);
          xe2.AppendChild(xe1);
        }
        // The voucher number split from sDetails is added after the generic columns.
        xe1=xmlDoc.CreateElement( "sVoucherNo" );
        xe2t=xmlDoc.CreateTextNode(sVoucherNo);
        xe1.AppendChild(xe2t);
        xe2.AppendChild(xe1);
      }
      return (xmlDoc.OuterXml);
    }

    /// <summary>
    /// Builds the VAT summary from part 0 of the RptMaam template. Rows with CreditDebit -1 are
    /// stored, by line index, into two sets of variables; every other row emits a combined Table
    /// built from those stored values with two SubTables, then a Table for the row itself. The
    /// stored values stay in place until another -1 row overwrites them, and the total VAT collects
    /// the combined VAT and each row's own VAT.
    /// </summary>
    public static string sXmlRptMaam(CInfoToken _Token , CMdb _mdb , bool bHeadOffice , short iItemId , short iHPIndex,
      string sRptName , DateTime dtStart , DateTime dtEnd)
    {
      // Item info for the report's item, inserted after the root tag at the end.
      string sXml1=_mdb.xmlItemInfo(iItemId , iHPIndex);

      string sSql;
      sSql=_mdb.SQLQuery("RptMaam");
      // Remarks are removed before splitting, unlike in sXmlRptVouchers, which reads part 4 of the
      // same template without this step.
      sSql=_mdb.RemoveRemarks(sSql);
      sSql=sSql.Replace( "@bHeadOffice", bHeadOffice ? "1" : "0" );
      sSql=sSql.Replace("@iItemId" , iItemId.ToString());
      sSql=sSql.Replace( "@dtStart", dtStart.ToString( "yyyy-MM-dd" ) );
      sSql=sSql.Replace( "@dtEnd", dtEnd.ToString( "yyyy-MM-dd" ) );
      sSql=sSql.Replace( "@iHPIndex", iHPIndex.ToString() );
      string[] sPart=sSql.Split(Convert.ToChar("~"));
      sSql=sPart[0];
      DataSet ds=_mdb.ds(sSql);

      System.Xml.XmlDocument xmlDoc=new System.Xml.XmlDocument();
      XmlDeclaration xmldecl;
      xmldecl=xmlDoc.CreateXmlDeclaration( "1.0", "utf-8", null );

      System.Xml.XmlNode root;
      System.Xml.XmlElement xe1;
      System.Xml.XmlElement xe2 = null;
      System.Xml.XmlElement xe3 = null;
      System.Xml.XmlText xe2t;

      root=xmlDoc.CreateElement( "NewDataSet" );
      xmlDoc.AppendChild( root );

      xe1=xmlDoc.CreateElement( "sRptName" );
      xe2t=xmlDoc.CreateTextNode(sRptName);
      xe1.AppendChild(xe2t);
      root.AppendChild(xe1);
      xe1=xmlDoc.CreateElement( "sdtNow" );
      xe2t=xmlDoc.CreateTextNode(dt.Now().ToShortDateString() + " " + dt.Now().ToShortTimeString());
      xe1.AppendChild(xe2t);
      root.AppendChild(xe1);
      xe1=xmlDoc.CreateElement( "iClerkId" );
      xe2t=xmlDoc.CreateTextNode(_Token.iCurrUserId.ToString());
      xe1.AppendChild(xe2t);
      root.AppendChild(xe1);
      string sClerkName="";
      if (_Token.iCurrUserId > 0)
      {
        sSql="select sFullName from Users where iItemId = "+_Token.iRealParentItemId.ToString()+" AND iUserId = "+_Token.iCurrUserId.ToString();
        sClerkName=_mdb.ExecuteScaler(sSql);
      }
      xe1=xmlDoc.CreateElement( "sClerkName" );
      xe2t=xmlDoc.CreateTextNode(sClerkName);
      xe1.AppendChild(xe2t);
      root.AppendChild(xe1);

      decimal cSum,fcSum,fcHayav;
      cSum=Convert.ToDecimal(0.0); fcSum=Convert.ToDecimal(0.0); fcHayav=Convert.ToDecimal(0.0);
      decimal fcVat,fcHayav2;
      fcVat=Convert.ToDecimal(0.0); fcHayav2=Convert.ToDecimal(0.0);
      decimal fcHayav0,fcVat0;
      fcHayav0=Convert.ToDecimal(0.0); fcVat0=Convert.ToDecimal(0.0);
      decimal fcHayav1,fcVat1;
      fcHayav1=Convert.ToDecimal(0.0); fcVat1=Convert.ToDecimal(0.0);
      decimal fcTotalVat;
      fcTotalVat=Convert.ToDecimal(0.0);

      for (int i=0; i<ds.Tables[0].Rows.Count; i++)
      {
        DataRow row=ds.Tables[0].Rows[i];
        // The comparison is on text, so the column must convert to exactly "-1".
        if (row["CreditDebit"].ToString() == "-1")
        {
          // patur
          if (row["iLineIndex"].ToString() == "1")
          {
            // Only cSumPatur is tested for null; when it is null all three stored values for that
            // line index are 0, and when it is not, cSumHayav and cSumVat are converted too and
            // throw if either is DBNull.
            if (row.IsNull("cSumPatur"))
            {
              fcVat0=Convert.ToDecimal(0.0); 
              fcHayav0=fcHayav=fcVat0;
            }
            else
            {
              fcHayav0=Convert.ToDecimal(row["cSumPatur"]);
              fcHayav=Convert.ToDecimal(row["cSumHayav"]);
              fcVat0=Convert.ToDecimal(row["cSumVat"]);
            }
          }
          // hayav
          else
          {
            // Any line index other than 1 fills the second set, so a third -1 line overwrites what
            // the second one stored.
            if (row.IsNull("cSumPatur"))
            {
              fcVat1=Convert.ToDecimal(0.0); fcHayav1=fcHayav2=fcVat1;
            }
            else
            {
              fcHayav1=Convert.ToDecimal(row["cSumPatur"]);
              fcHayav2=Convert.ToDecimal(row["cSumHayav"]);
              fcVat1=Convert.ToDecimal(row["cSumVat"]);
            }
          }
        }
        else
        {
          // The combined block is added once per non -1 row, so with two such rows the same stored
          // values are printed twice and added to fcTotalVat twice.
          xe2=xmlDoc.CreateElement( "Table" );
          root.AppendChild( xe2 );

          cSum=fcHayav0+fcHayav1;
          fcSum=fcHayav+fcHayav2;
          fcVat=fcVat0+fcVat1;
          fcTotalVat+=fcVat;

          xe1=xmlDoc.CreateElement( "CreditDebit" );
          xe2t=xmlDoc.CreateTextNode("-1");
          xe1.AppendChild(xe2t);
          xe2.AppendChild(xe1);

          xe1=xmlDoc.CreateElement( "iLineIndex" );
          xe2t=xmlDoc.CreateTextNode("1");
          xe1.AppendChild(xe2t);
          xe2.AppendChild(xe1);

          xe1=xmlDoc.CreateElement( "cSumPatur" );
          xe2t=xmlDoc.CreateTextNode(cSum.ToString("N0"));
          xe1.AppendChild(xe2t);
          xe2.AppendChild(xe1);

          xe1=xmlDoc.CreateElement( "cSumHayav" );
          xe2t=xmlDoc.CreateTextNode(fcSum.ToString("N0"));
          xe1.AppendChild(xe2t);
          xe2.AppendChild(xe1);

          xe1=xmlDoc.CreateElement( "cSumVat" );
          xe2t=xmlDoc.CreateTextNode(fcVat.ToString());
          xe1.AppendChild(xe2t);
          xe2.AppendChild(xe1);

          xe1=xmlDoc.CreateElement( "fcSumVat" );
          xe2t=xmlDoc.CreateTextNode(fcVat.ToString("N0"));
          xe1.AppendChild(xe2t);
          xe2.AppendChild(xe1);

          // The two SubTables show the stored lines separately under the combined Table, with
          // iLineIndex 1 and 2.
          xe3=xmlDoc.CreateElement( "SubTable" );
          xe2.AppendChild( xe3 );
          
          xe1=xmlDoc.CreateElement( "iLineIndex" );
          xe2t=xmlDoc.CreateTextNode("1");
          xe1.AppendChild(xe2t);
          xe3.AppendChild(xe1);

          xe1=xmlDoc.CreateElement( "cSumPatur" );
          xe2t=xmlDoc.CreateTextNode(fcHayav0.ToString("N0"));
          xe1.AppendChild(xe2t);
          xe3.AppendChild(xe1);

          xe1=xmlDoc.CreateElement( "cSumHayav" );
          xe2t=xmlDoc.CreateTextNode(fcHayav.ToString("N0"));
          xe1.AppendChild(xe2t);
          xe3.AppendChild(xe1);

          xe1=xmlDoc.CreateElement( "cSumVat" );
          xe2t=xmlDoc.CreateTextNode(fcVat0.ToString("N0"));
          xe1.AppendChild(xe2t);
          xe3.AppendChild(xe1);

          xe3=xmlDoc.CreateElement( "SubTable" );
          xe2.AppendChild( xe3 );
          
          xe1=xmlDoc.CreateElement( "iLineIndex" );
          xe2t=xmlDoc.CreateTextNode("2");
          xe1.AppendChild(xe2t);
          xe3.AppendChild(xe1);

          xe1=xmlDoc.CreateElement( "cSumPatur" );
          xe2t=xmlDoc.CreateTextNode(fcHayav1.ToString("N0"));
          xe1.AppendChild(xe2t);
          xe3.AppendChild(xe1);

          xe1=xmlDoc.CreateElement( "cSumHayav" );
          xe2t=xmlDoc.CreateTextNode(fcHayav2.ToString("N0"));
          xe1.AppendChild(xe2t);
          xe3.AppendChild(xe1);

          xe1=xmlDoc.CreateElement( "cSumVat" );
          xe2t=xmlDoc.CreateTextNode(fcVat1.ToString("N0"));
          xe1.AppendChild(xe2t);
          xe3.AppendChild(xe1);

          // The row's own values are printed in a second Table; a DBNull or non-numeric column
          // leaves its value at 0 through the empty catches.
          xe2=xmlDoc.CreateElement( "Table" );
          root.AppendChild( xe2 );
          decimal cPatur=0;
          try
          {
            cPatur=Convert.ToDecimal(row["cSumPatur"]);
          }
          catch {}
          decimal cHayav=0;
          try
          {
            cHayav=Convert.ToDecimal(row["cSumHayav"]);
          }
          catch {}
          decimal cVat=0;
          try
          {
            cVat=Convert.ToDecimal(row["cSumVat"]);
          }
          catch {}

          xe1=xmlDoc.CreateElement( "CreditDebit" );
          xe2t=xmlDoc.CreateTextNode(row["CreditDebit"].ToString());
          xe1.AppendChild(xe2t);
          xe2.AppendChild(xe1);

          xe1=xmlDoc.CreateElement( "iLineIndex" );
          xe2t=xmlDoc.CreateTextNode(row["iLineIndex"].ToString());
          xe1.AppendChild(xe2t);
          xe2.AppendChild(xe1);

          xe1=xmlDoc.CreateElement( "cSumPatur" );
          xe2t=xmlDoc.CreateTextNode(cPatur.ToString("N0"));
          xe1.AppendChild(xe2t);
          xe2.AppendChild(xe1);

          xe1=xmlDoc.CreateElement( "cSumHayav" );
          xe2t=xmlDoc.CreateTextNode(cHayav.ToString("N0"));
          xe1.AppendChild(xe2t);
          xe2.AppendChild(xe1);

          xe1=xmlDoc.CreateElement( "cSumVat" );
          xe2t=xmlDoc.CreateTextNode(cVat.ToString());
          xe1.AppendChild(xe2t);
          xe2.AppendChild(xe1);

          xe1=xmlDoc.CreateElement( "fcSumVat" );
          xe2t=xmlDoc.CreateTextNode(cVat.ToString("N0"));
          xe1.AppendChild(xe2t);
          xe2.AppendChild(xe1);

          fcTotalVat+=cVat;
        }
      }

      xe1=xmlDoc.CreateElement( "cTotalVat" );
      xe2t=xmlDoc.CreateTextNode(fcTotalVat.ToString());
      xe1.AppendChild(xe2t);
      root.AppendChild(xe1);

      xe1=xmlDoc.CreateElement( "fcTotalVat" );
      xe2t=xmlDoc.CreateTextNode(fcTotalVat.ToString("N0"));
      xe1.AppendChild(xe2t);
      root.AppendChild(xe1);
      
      // The item info is inserted by text replacement, so the root must serialize as exactly
      // "<NewDataSet>", which holds because it has children and no attributes.
      return( xmlDoc.OuterXml.Replace( "<NewDataSet>","<NewDataSet>"+sXml1 ) );
    }

		/// <summary>
		/// Updates bHasTenderLines on each invoice header that part 20 of the Misc template returns
		/// for the period since the last run, then stores the run time so the next call starts from
		/// there.
		/// </summary>
		public static void Calc_bHasTenderLines(CMdb _mdb)
		{
			// The time is taken before the query, so rows created while this runs fall into the
			// next run's period instead of being skipped.
			DateTime dtNow=DateTime.Now;
			DateTime dtLast=Convert.ToDateTime(" 2001-01-01");
			dtLast=_mdb.GetdtParam("dtLastbHasTenderLines");
			string sql = _mdb.SQLQuery("Misc");
			// Each result row must carry iItemId, iInvoiceInternalKey and iCount; the flag column
			// is set to the count itself, not to 0 or 1.
			sql=sql.Split(Convert.ToChar("~"))[20];
			sql=sql.Replace("@dtDate" , dtLast.ToString("yyy-MM-dd"));
			DataSet ds=_mdb.ds(sql);
			DataRow dr;
			bool bSuccess=true;
			// The loop stops at the first update that reports failure, leaving later headers for
			// the next run.
			for (int i=0 ; bSuccess && i<ds.Tables[0].Rows.Count ; i++)
			{
				dr=ds.Tables[0].Rows[i];
				sql=string.Format("UPDATE InvoiceHeader set bHasTenderLines = {2} WHERE iItemId = {0} and iInvoiceInternalKey = {1}" ,dr["iItemId"].ToString(),dr["iInvoiceInternalKey"].ToString() , dr["iCount"].ToString());
				bSuccess=_mdb.ExecuteSQL(sql);
			}
			// The stored date moves forward only when every update succeeded and there was at
			// least one row, so a failed or empty run repeats the same period next time.
			if (bSuccess && ds.Tables[0].Rows.Count > 0)
			{
				_mdb.SetParam("dtLastbHasTenderLines" , dtNow);
			}
		}

    /// <summary>
    /// Returns the monthly payments rows from part 0 of the RptMonthlyPayments template plus a
    /// MoreInfo table listing which filters were applied, so the report layout can show them.
    /// </summary>
    public static DataSet dsMonthlyPayments(CInfoToken _Token, CMdb _mdb, bool bHeadOffice, short iItemId,
      string sRptName, DateTime dtStart, DateTime dtEnd, int iFilterApt, int iFilterPropertyOwner)
    {
      string sSql;
      sSql=_mdb.SQLQuery("RptMonthlyPayments");
      sSql=sSql.Split(Convert.ToChar("~"))[0];

      sSql=sSql.Replace( "@bHeadOffice", bHeadOffice ? "1" : "0" );
      sSql=sSql.Replace("@iItemId" , iItemId.ToString());
      sSql=sSql.Replace( "@dtStart", dtStart.ToString( "yyyy-MM-dd" ) );
      // The end placeholder gets the day before dtEnd.
      sSql=sSql.Replace( "@dtEnd", dtEnd.AddDays(-1).ToString( "yyyy-MM-dd" ) );

      // Stays 0 when the cLastCPI parameter is missing or not a number, and 0 is then written into
      // the query.
      decimal cCurrCPI=0;
      try
      {
        cCurrCPI=Convert.ToDecimal(_mdb.GetParam("cLastCPI"));
      }
      catch {}
      sSql=sSql.Replace("@cCurrCPI" , cCurrCPI.ToString());

      if (iFilterApt > 0)
      {
        // The apartment condition is placed after every "WHERE" in the part, including any in
        // subqueries.
        sSql=sSql.Replace("WHERE" , "WHERE R.iRoomId = "+iFilterApt.ToString()+" AND ");
      }

      // Deleting both markers turns a commented-out block of the template into live SQL, so the
      // owner filter only exists when an owner is given.
      if (iFilterPropertyOwner > 0)
      {
        sSql=sSql.Replace("/*FilterByPropOwner", "");
        sSql=sSql.Replace("FilterByPropOwner*/", "");
        sSql=sSql.Replace("@iPropertyOwnerClientId", iFilterPropertyOwner.ToString());
      }

      DataSet ds=_mdb.ds(sSql);

      // One row per active filter, with its name and value; with no filters the table is added
      // empty.
      DataTable dt = new DataTable("MoreInfo");
      dt.Columns.Add(new DataColumn("sDesc", typeof(System.String)));
      dt.Columns.Add(new DataColumn("iValue", typeof(System.Int32)));
      
      DataRow dr;
      if (iFilterApt > 0)
      {
        dr = dt.NewRow();
        dt.Rows.Add(dr);
        dr["sDesc"] = "iFilterApt";
        dr["iValue"] = iFilterApt;
      }
      if (iFilterPropertyOwner > 0)
      {
        dr = dt.NewRow();
        dt.Rows.Add(dr);
        dr["sDesc"] = "iFilterPropertyOwner";
        dr["iValue"] = iFilterPropertyOwner;
      }
      ds.Tables.Add(dt);

      return ds;
    }

    public static DataSet dsMonthlyPayments_AptMng(CInfoToken _Token , CMdb _mdb , bool bHeadOffice , short iItemId , 
      string sRptName , DateTime dtStart , DateTime dtEnd)
    {
      string sSql;
      sSql=_mdb.SQLQuery("RptMonthlyPayments");
      // Part 6 gets the same date and CPI substitutions as part 0, without the apartment or owner
      // filters.
      sSql=sSql.Split(Convert.ToChar("~"))[6];
      sSql=sSql.Replace( "@bHeadOffice", bHeadOffice ? "1" : "0" );
      sSql=sSql.Replace("@iItemId" , iItemId.ToString());
      sSql=sSql.Replace( "@dtStart", dtStart.ToString( "yyyy-MM-dd" ) );
      sSql=sSql.Replace( "@dtEnd", dtEnd.AddDays(-1).ToString( "yyyy-MM-dd" ) );

      decimal cCurrCPI=0;
      try
      {
        cCurrCPI=Convert.ToDecimal(_mdb.GetParam("cLastCPI"));
      }
      catch {}
      sSql=sSql.Replace("@cCurrCPI" , cCurrCPI.ToString());

      return _mdb.ds(sSql);
    }

    // feature 1291
    public static DataSet dsRptRevenueByInv( CInfoToken _Token, CMdb _mdb, bool bHeadOffice, short iItemId, string sRptName,
      DateTime dtStart, DateTime dtEnd, eIncludeCouponsAndMimushim_t eIncludeCouponsAndMimushim, bool ProfitCenters )
    {
      // The public overloads pass 1 to choose the date-based path, with zero keys, register and
      // ids.
      return dsRptRevenueByInv( _Token, _mdb, bHeadOffice, iItemId, sRptName, 1, dtStart, dtEnd, eIncludeCouponsAndMimushim, ProfitCenters, 0, 0, 0 );
    }

    public static DataSet dsRptRevenueByInv( CInfoToken _Token, CMdb _mdb, bool bHeadOffice, short iItemId, string sRptName,
    DateTime dtStart, DateTime dtEnd, eIncludeCouponsAndMimushim_t eIncludeCouponsAndMimushim, bool ProfitCenters, short iResItemId )
    {
      return dsRptRevenueByInv( _Token, _mdb, bHeadOffice, iItemId, sRptName, 1, dtStart, dtEnd, eIncludeCouponsAndMimushim, ProfitCenters, 0, 0, 0, iResItemId );
    }

    public static DataSet dsRptRevenueByInv( CInfoToken _Token, CMdb _mdb, bool bHeadOffice, short iItemId, string sRptName,
      DateTime dtStart, DateTime dtEnd, eIncludeCouponsAndMimushim_t eIncludeCouponsAndMimushim, bool ProfitCenters, 
      short iResItemId, short iExtraId)
    {
      return dsRptRevenueByInv(_Token, _mdb, bHeadOffice, iItemId, sRptName, 1, dtStart, dtEnd, eIncludeCouponsAndMimushim, ProfitCenters, 0, 0, 0, iResItemId, iExtraId);
    }

    public static DataSet dsRptRevenueByInv_ByShift( CInfoToken _Token, CMdb _mdb, bool bHeadOffice, short iItemId, string sRptName,
      int iMinInvoiceInternalKey, int iMaxInvoiceInternalKey, short iCashRegNo )
    {
      // Passes 2 for the key-based path; the dates are fixed values that the key branch does not
      // pass to dsLines, and coupons and mimush come separately.
      return dsRptRevenueByInv( _Token, _mdb, bHeadOffice, iItemId, sRptName, 2, new DateTime( 2001, 1, 1 ), new DateTime( 2001, 1, 1 ), eIncludeCouponsAndMimushim_t.CouponsAndMimushimSeparately, false, iMinInvoiceInternalKey, iMaxInvoiceInternalKey, iCashRegNo );
    }

    private static DataSet dsRptRevenueByInv(CInfoToken _Token, CMdb _mdb, bool bHeadOffice, short iItemId, string sRptName, 
      int iBy_1Dates_2InInternalKey, DateTime dtStart, DateTime dtEnd, eIncludeCouponsAndMimushim_t eIncludeCouponsAndMimushim,
      bool ProfitCenters, int iMinInvoiceInternalKey, int iMaxInvoiceInternalKey, short iCashRegNo )
    {
      return dsRptRevenueByInv( _Token, _mdb, bHeadOffice, iItemId, sRptName, iBy_1Dates_2InInternalKey, dtStart, dtEnd, eIncludeCouponsAndMimushim, ProfitCenters, iMinInvoiceInternalKey, iMaxInvoiceInternalKey, iCashRegNo, 0 );
    }

    private static DataSet dsRptRevenueByInv( CInfoToken _Token, CMdb _mdb, bool bHeadOffice, short iItemId, string sRptName,
      int iBy_1Dates_2InInternalKey, DateTime dtStart, DateTime dtEnd, eIncludeCouponsAndMimushim_t eIncludeCouponsAndMimushim,
      bool ProfitCenters, int iMinInvoiceInternalKey, int iMaxInvoiceInternalKey, short iCashRegNo, short a_iResItemId )
    {
      return dsRptRevenueByInv( _Token, _mdb, bHeadOffice, iItemId, sRptName, iBy_1Dates_2InInternalKey, dtStart, dtEnd, eIncludeCouponsAndMimushim, ProfitCenters, iMinInvoiceInternalKey, iMaxInvoiceInternalKey, iCashRegNo, a_iResItemId, 0 );
    }

      
    /// <summary>
    /// Runs the revenue-by-invoice report through RptRevenueByInv.dsLines, by dates or by invoice
    /// keys as the path flag says. Any exception from dsLines is swallowed and the method returns
    /// null, so callers must check the result.
    /// </summary>
    private static DataSet dsRptRevenueByInv(CInfoToken _Token, CMdb _mdb, bool bHeadOffice, short iItemId, string sRptName, 
      int iBy_1Dates_2InInternalKey, DateTime dtStart, DateTime dtEnd, eIncludeCouponsAndMimushim_t eIncludeCouponsAndMimushim,
      bool ProfitCenters, int iMinInvoiceInternalKey, int iMaxInvoiceInternalKey, short iCashRegNo, short a_iResItemId, short a_iExtraId)
    {
      DataSet ds = null;

      short iHPIndex = 0;
      // Falls back to 0 when the iHPIndex parameter is missing or not a number.
      try
      {
        iHPIndex = Convert.ToInt16( _mdb.GetParam( _Token.iInvoiceItemId, eParam.iHPIndex.ToString() ) );
      }
      catch { }

      RptRevenueByInv _RptRevenueByInv = new RptRevenueByInv( new CDBInterface( _mdb ), _Token.eLang );
      try
      {
        bool bResetCashierShift = true; // the new version always print cashier filter
        // Any flag other than 1 takes the key path.
        if (iBy_1Dates_2InInternalKey == 1) // Dates method
        {
          ds = _RptRevenueByInv.dsLines( iItemId, dtStart, dtEnd, eIncludeCouponsAndMimushim, bResetCashierShift, iCashRegNo, a_iResItemId, a_iExtraId );
        }
        else // Internal Key method
        {
          ds = _RptRevenueByInv.dsLines( iItemId, iMinInvoiceInternalKey, iMaxInvoiceInternalKey, eIncludeCouponsAndMimushim, bResetCashierShift, iCashRegNo, a_iResItemId, a_iExtraId );
        }
      }
      catch ( Exception )
      {
      }

      return ds;
    }

    /// <summary>
    /// Restaurant statistics without a group filter.
    /// </summary>
    public static DataSet dsRptRestuarantStatistics( CInfoToken _Token, CMdb _mdb, bool bHeadOffice,
      short iItemId, string sRptName, DateTime dtStart, DateTime dtEnd, eRptGroupBy_t eGroupBy )
    {
      return dsRptRestuarantStatistics( _Token, _mdb, bHeadOffice, iItemId, sRptName, dtStart, dtEnd, eGroupBy, 0 );
    }

    /// <summary>
    /// Fills part 3 of the Restaurant template, adds a group filter for item or sub-department
    /// grouping, and swaps up to four placeholder CASE branches for configured default meal prices
    /// before running the query.
    /// </summary>
    public static DataSet dsRptRestuarantStatistics( CInfoToken _Token, CMdb _mdb, bool bHeadOffice,
      short iItemId, string sRptName, DateTime dtStart, DateTime dtEnd, eRptGroupBy_t eGroupBy, int iFilterByGroup )
    {
      string sSql;
      sSql=_mdb.SQLQuery("Restaurant");
      sSql=sSql.Split(Convert.ToChar("~"))[3];
      sSql=sSql.Replace( "@bHeadOffice", bHeadOffice ? "1" : "0" );
      sSql=sSql.Replace("@iItemId" , iItemId.ToString());
      sSql=sSql.Replace( "@dtStart", dtStart.ToString( "yyyy-MM-dd" ) );
      sSql=sSql.Replace( "@dtEnd", dtEnd.AddDays(0).ToString( "yyyy-MM-dd" ) );

      short iHPIndex=0;
      try
      {
        iHPIndex=Convert.ToInt16(_mdb.GetParam(_Token.iInvoiceItemId , eParam.iHPIndex.ToString()));
      }
      catch {}
      sSql=sSql.Replace("@iHPIndex",iHPIndex.ToString());

      // The filter is appended with "and" at the very end of part 3, so the part must end inside a
      // WHERE clause; other group types ignore the filter.
      if (iFilterByGroup > 0)
      {
        switch (eGroupBy)
        {
          case eRptGroupBy_t.ByItem:
            sSql = sSql + " and IL.iItemInternalKey = " + iFilterByGroup.ToString();
            break;
          case eRptGroupBy_t.BySubDept:
            sSql = sSql + " and EX.iSubDeptId = " + iFilterByGroup.ToString();
            break;
        }
      }

      decimal cInMealPrice=0;
      int iInMealItem=0;
      try
      {
        iInMealItem=Convert.ToInt32(_mdb.GetParam(_Token.iItemId , eParam.iDefaultInPriceMeal_1.ToString()));
      }
      catch {}
      try
      {
        cInMealPrice=Convert.ToDecimal(_mdb.GetParam(_Token.iItemId , eParam.cDefaultInPriceMealValue_1.ToString()));
      }
      catch {}
      // Both the item key and the price must be positive. Example: item 57 at price 45 turns "when
      // IL.cAmount = 0 and IL.iItemInternalKey = -1 then 0" into "... = 57 then 45", so
      // zero-priced lines of item 57 count as 45.
      if (iInMealItem > 0 && cInMealPrice > 0)
      {
        sSql=sSql.Replace("when IL.cAmount = 0 and IL.iItemInternalKey = -1 then 0" , "when IL.cAmount = 0 and IL.iItemInternalKey = "+iInMealItem.ToString()+" then "+cInMealPrice.ToString());
      }

      // Both values are reset before each pair is read, so a missing later parameter cannot reuse
      // the earlier pair's values.
      cInMealPrice=0;
      iInMealItem=0;
      try
      {
        iInMealItem=Convert.ToInt32(_mdb.GetParam(_Token.iItemId , eParam.iDefaultInPriceMeal_2.ToString()));
      }
      catch {}
      try
      {
        cInMealPrice=Convert.ToDecimal(_mdb.GetParam(_Token.iItemId , eParam.cDefaultInPriceMealValue_2.ToString()));
      }
      catch {}
      if (iInMealItem > 0 && cInMealPrice > 0)
      {
        sSql=sSql.Replace("when IL.cAmount = 0 and IL.iItemInternalKey = -2 then 0" , "when IL.cAmount = 0 and IL.iItemInternalKey = "+iInMealItem.ToString()+" then "+cInMealPrice.ToString());
      }

      cInMealPrice=0;
      iInMealItem=0;
      try
      {
        iInMealItem=Convert.ToInt32(_mdb.GetParam(_Token.iItemId , eParam.iDefaultInPriceMeal_3.ToString()));
      }
      catch {}
      try
      {
        cInMealPrice=Convert.ToDecimal(_mdb.GetParam(_Token.iItemId , eParam.cDefaultInPriceMealValue_3.ToString()));
      }
      catch {}
      if (iInMealItem > 0 && cInMealPrice > 0)
      {
        sSql=sSql.Replace("when IL.cAmount = 0 and IL.iItemInternalKey = -3 then 0" , "when IL.cAmount = 0 and IL.iItemInternalKey = "+iInMealItem.ToString()+" then "+cInMealPrice.ToString());
      }

      cInMealPrice=0;
      iInMealItem=0;
      try
      {
        iInMealItem=Convert.ToInt32(_mdb.GetParam(_Token.iItemId , eParam.iDefaultInPriceMeal_3_Friday.ToString()));
      }
      catch {}
      try
      {
        cInMealPrice=Convert.ToDecimal(_mdb.GetParam(_Token.iItemId , eParam.cDefaultInPriceMealValue_3_Friday.ToString()));
      }
      catch {}
      if (iInMealItem > 0 && cInMealPrice > 0)
      {
        sSql=sSql.Replace("when IL.cAmount = 0 and IL.iItemInternalKey = -4 then 0" , "when IL.cAmount = 0 and IL.iItemInternalKey = "+iInMealItem.ToString()+" then "+cInMealPrice.ToString());
      }

      return _mdb.ds(sSql);
    }

    /// <summary>
    /// Same substitutions as the statistics query, on part 4, without group filter or meal prices.
    /// </summary>
    public static DataSet dsRptRestuarantStatistics_Qty(CInfoToken _Token, CMdb _mdb, bool bHeadOffice,
      short iItemId, string sRptName, DateTime dtStart, DateTime dtEnd)
    {
      string sSql;
      sSql=_mdb.SQLQuery("Restaurant");
      sSql=sSql.Split(Convert.ToChar("~"))[4];
      sSql=sSql.Replace( "@bHeadOffice", bHeadOffice ? "1" : "0" );
      sSql=sSql.Replace("@iItemId" , iItemId.ToString());
      sSql=sSql.Replace( "@dtStart", dtStart.ToString( "yyyy-MM-dd" ) );
      sSql=sSql.Replace( "@dtEnd", dtEnd.AddDays(0).ToString( "yyyy-MM-dd" ) );

      short iHPIndex=0;
      try
      {
        iHPIndex=Convert.ToInt16(_mdb.GetParam(_Token.iInvoiceItemId , eParam.iHPIndex.ToString()));
      }
      catch {}
      sSql=sSql.Replace("@iHPIndex",iHPIndex.ToString());

      return _mdb.ds(sSql);
    }

    public static string RptMonthlyPayments(CInfoToken _Token, CMdb _mdb, bool bHeadOffice, short iItemId,
      string sRptName, DateTime dtStart, DateTime dtEnd)
    {
      return "";
    }

    /// <summary>
    /// Builds the payment balance for an order from part 3 of the RptMonthlyPayments template: rows
    /// are grouped by order id into Order elements, each row gets its payment date, value and value
    /// after CPI indexing, and each Order closes with cTotal and cTotal_PlusCPI.
    /// </summary>
    public static string xmlResMonthlyPaymentsBalance(CInfoToken _Token , CMdb _mdb , short iItemId , int iOrderId ,
      eOrderLineType_t eLineType , string sRptName)
    {
      // begin Get Parameters from Common DataBase
      string sSql;
      sSql=_mdb.SQLQuery("RptMonthlyPayments");
      sSql=sSql.Split(Convert.ToChar("~"))[3];

      sSql=sSql.Replace( "@iItemId", iItemId.ToString() );
      sSql=sSql.Replace( "@iOrderId", iOrderId.ToString() );
      
      // End Get Parameters from Common DataBase

      // Begin CPI
      decimal cCurrCPI=0;
      // cCurrCPI stays 0 when the parameter is missing or not a number, which turns CPI indexing
      // off for every row.
      try
      {
        cCurrCPI=Convert.ToDecimal(_mdb.GetParam("cLastCPI"));
      }
      catch {}

      DataSet ds = _mdb.ds( sSql );
      DataRow row;
      
      XmlDocument xmlDoc=new System.Xml.XmlDocument();
      xmlDoc.CreateXmlDeclaration("1.0" , "utf-8" , null);
      System.Xml.XmlElement xe1 , xe2=null, xe3=null;
      System.Xml.XmlText xt1;
      System.Xml.XmlElement root=xmlDoc.CreateElement("NewDataSet");
      xmlDoc.AppendChild(root);
      
      string sValue;
      int iPaymentIndex;
      DateTime dtPayment;
      // Starts at 0, so a row with order id 0 does not open an Order and the first row's order id
      // must be non-zero for xe3 to exist.
      int iOrderId_Old=0;
      decimal cTotal=0;
      decimal cTotalCPI=0;
      for (int i=0 ; i<ds.Tables[0].Rows.Count ; i++)
      {
        // begin Calculation Payment Grid
				row=ds.Tables[0].Rows[i];
        // An index of -1 counts as month 0, that is the start month itself.
        iPaymentIndex=Convert.ToInt32(row["iPaymentIndex"]);
        dtPayment=Convert.ToDateTime(row["dtStart"]);
        dtPayment=dtPayment.AddMonths(iPaymentIndex==-1 ? 0 : iPaymentIndex);
        // end Calculation Payment Grid

         //begin Recipe
        if (iOrderId_Old != Convert.ToInt32(row["iOrderId"]))
        {
          // The previous Order's totals are written before xe3 points to the new Order.
          if (iOrderId_Old > 0)
          {
            xe2=xmlDoc.CreateElement("cTotal");
            xt1=xmlDoc.CreateTextNode(cTotal.ToString("N2"));
            xe2.AppendChild(xt1);
            xe3.AppendChild(xe2);

            xe2=xmlDoc.CreateElement("cTotal_PlusCPI");
            xt1=xmlDoc.CreateTextNode(cTotalCPI.ToString("N2"));
            xe2.AppendChild(xt1);
            xe3.AppendChild(xe2);
          }
          xe3=xmlDoc.CreateElement("Order");
          root.AppendChild(xe3);

          xe2=xmlDoc.CreateElement("iItemId");
          xt1=xmlDoc.CreateTextNode(row["iItemId"].ToString());
          xe2.AppendChild(xt1);
          xe3.AppendChild(xe2);

          xe2=xmlDoc.CreateElement("iOrderId");
          xt1=xmlDoc.CreateTextNode(row["iOrderId"].ToString());
          xe2.AppendChild(xt1);
          xe3.AppendChild(xe2);

          iOrderId_Old=Convert.ToInt32(row["iOrderId"]);
          cTotal=0;
          cTotalCPI=0;
        }
        //end Recipe

        xe2=xmlDoc.CreateElement("Table");
        xe3.AppendChild(xe2);

        xe1=xmlDoc.CreateElement("iItemId");
        xt1=xmlDoc.CreateTextNode(row["iItemId"].ToString());
        xe1.AppendChild(xt1);
        xe2.AppendChild(xe1);

        xe1=xmlDoc.CreateElement("iOrderId");
        xt1=xmlDoc.CreateTextNode(row["iOrderId"].ToString());
        xe1.AppendChild(xt1);
        xe2.AppendChild(xe1);

        xe1=xmlDoc.CreateElement("iReservationsLineId");
        xt1=xmlDoc.CreateTextNode(row["iReservationsLineId"].ToString());
        xe1.AppendChild(xt1);
        xe2.AppendChild(xe1);

        xe1=xmlDoc.CreateElement("iAddsLineId");
        xt1=xmlDoc.CreateTextNode(row["iAddsLineId"].ToString());
        xe1.AppendChild(xt1);
        xe2.AppendChild(xe1);

        xe1=xmlDoc.CreateElement("iPaymentIndex");
        xt1=xmlDoc.CreateTextNode(row["iPaymentIndex"].ToString());
        xe1.AppendChild(xt1);
        xe2.AppendChild(xe1);

        xe1=xmlDoc.CreateElement("iRefType");
        xt1=xmlDoc.CreateTextNode(row["iRefType"].ToString());
        xe1.AppendChild(xt1);
        xe2.AppendChild(xe1);

        // cValue stays 0 when sValue is empty or not a number.
        decimal cValue=0, cValueCPI;
        try
        {
          cValue=Convert.ToDecimal(row["sValue"]);
        }
        catch {}
        cTotal=cTotal+cValue;
        {
          // sValue is the text shown; an empty value is printed as 0, while a non-empty
          // non-numeric value throws on the conversion below with nothing to catch it.
          sValue=row["sValue"].ToString();
          if (sValue == null || sValue.Length == 0)
          {
            sValue="0";
          }
        }
        xe1=xmlDoc.CreateElement("cValue");
        xt1=xmlDoc.CreateTextNode(Convert.ToDecimal(sValue).ToString("N2"));
        xe1.AppendChild(xt1);
        xe2.AppendChild(xe1);

        xe1=xmlDoc.CreateElement("iInvoiceId");
        xt1=xmlDoc.CreateTextNode(row["iInvoiceId"].ToString());
        xe1.AppendChild(xt1);
        xe2.AppendChild(xe1);

        xe1=xmlDoc.CreateElement("iClientId");
        xt1=xmlDoc.CreateTextNode(row["iClientId"].ToString());
        xe1.AppendChild(xt1);
        xe2.AppendChild(xe1);

        xe1=xmlDoc.CreateElement("sClientName");
        xt1=xmlDoc.CreateTextNode(row["sClientName"].ToString());
        xe1.AppendChild(xt1);
        xe2.AppendChild(xe1);

        xe1=xmlDoc.CreateElement("sLineDesc");
        xt1=xmlDoc.CreateTextNode(row["sLineDesc"].ToString());
        xe1.AppendChild(xt1);
        xe2.AppendChild(xe1);

        short iRefType=Convert.ToInt16(row["iRefType"]);
        decimal cBaseCPI=0;
        // The base CPI is read only for iRefType 1, or 2 with bCPI set; bCPI is not read for other
        // types because of short-circuit evaluation, so it may be DBNull there.
        if (iRefType==1 || (iRefType==2 && Convert.ToBoolean(row["bCPI"])))
        {
          cBaseCPI=Convert.ToDecimal(row["cBaseCPI"]);
        }
        xe1=xmlDoc.CreateElement("cBaseCPI");
        xt1=xmlDoc.CreateTextNode(cBaseCPI.ToString("N2"));
        xe1.AppendChild(xt1);
        xe2.AppendChild(xe1);

        // CPI : begin
        if (cCurrCPI>0 && cBaseCPI>0 && cCurrCPI>cBaseCPI && iRefType==1) // Cash Paym
        {
          // Indexing scales the value by current over base CPI. Example: 1000 with base 100 and
          // current 110 gives 1100. It applies only when both indices are positive and the current
          // one is higher.
          cValueCPI=cValue*cCurrCPI/cBaseCPI;
        }
        else if (cCurrCPI>0 && cBaseCPI>0 && cCurrCPI>cBaseCPI && iRefType==2) // Linkage - DocBilling
        {
          if (Convert.ToBoolean(row["bCPI"]))
          {
            cValueCPI=cValue*cCurrCPI/cBaseCPI;
          }
          else
          {
            cValueCPI=cValue;
          }
        }
        else
        {
          cValueCPI=cValue;
        }
        xe1=xmlDoc.CreateElement("cValueAfterCPI");
        xt1=xmlDoc.CreateTextNode(cValueCPI.ToString("N2"));
        xe1.AppendChild(xt1);
        xe2.AppendChild(xe1);
        // cTotalCPI adds the indexed values, while cTotal adds the raw ones.
        cTotalCPI=cTotalCPI+cValueCPI;
        // CPI : end

        if (iPaymentIndex > 0)
        {
          // For positive indexes the date is moved to the first of its month by subtracting Day -
          // 1 days; index 0 and -1 keep the start day.
          dtPayment=dtPayment.AddDays(dtPayment.Day*-1+1);
        }
        xe1=xmlDoc.CreateElement( "dtPayment" );
        xt1=xmlDoc.CreateTextNode(dtPayment.ToShortDateString());
        xe1.AppendChild(xt1);
        xe2.AppendChild(xe1);

        // iIndex is the row position in the whole result, not within its Order.
        xe1=xmlDoc.CreateElement( "iIndex" );
        xt1=xmlDoc.CreateTextNode(i.ToString());
        xe1.AppendChild(xt1);
        xe2.AppendChild(xe1);
      }
      // Closes the last Order; with no rows no Order exists and only the empty root is returned.
      if (xe3 != null)
      {
        xe2=xmlDoc.CreateElement("cTotal");
        xt1=xmlDoc.CreateTextNode(cTotal.ToString("N2"));
        xe2.AppendChild(xt1);
        xe3.AppendChild(xe2);

        xe2=xmlDoc.CreateElement("cTotal_PlusCPI");
        xt1=xmlDoc.CreateTextNode(cTotalCPI.ToString("N2"));
        xe2.AppendChild(xt1);
        xe3.AppendChild(xe2);
      }
      return( xmlDoc.OuterXml );
    }

		/// <summary>
		/// Lists the cash register history rows of the token's invoice item between the two dates,
		/// with the register name from tblStatus or an empty string and its length, as one Table
		/// per row sorted by line id. The iInvoiceItemId and iResItemId parameters are not used in
		/// the query.
		/// </summary>
		public static string xmlCashRegRptZ_Header(CInfoToken _Token, CMdb _mdb, short iInvoiceItemId, short iResItemId, string sRptName, 
			DateTime dtStart, DateTime dtEnd)
		{
			// The left join keeps history rows whose register has no name; the CASE expressions
			// turn the missing name into '' and length 0.
			string sSql=string.Format("select H.iItemId, H.iLineId, H.iCashRegisterNo, H.iActionType, H.iUpdateBy, H.dtCreated, H.sValue, "+
				"case when S.sDesc is null then '' else S.sDesc end as sDesc, case when S.sDesc is null then 0 else len(S.sDesc) end as iLenDesc " +
				"from CashRegisterHistory as H left join tblStatus as S on S.sTblName = 'CashRegName' and H.iItemId = S.iItemId and " +
				"H.iCashRegisterNo = S.iStatusId where H.iItemId = {0} and dtCreated >= '{1}' and dtCreated < '{2}'" , _Token.iInvoiceItemId , dtStart.ToString("yyyy-MM-dd") , dtEnd.ToString("yyyy-MM-dd"));
			DataSet ds=_mdb.ds(sSql);

			string sData;
			DataRowView drv;
			System.Xml.XmlDocument xmlDoc=new System.Xml.XmlDocument();
			System.Xml.XmlDeclaration xmldecl=xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);

			System.Xml.XmlElement xe1, xe2;
			System.Xml.XmlText xe1t;
			System.Xml.XmlElement root=xmlDoc.CreateElement("NewDataSet");
			// Unlike most builders in this class, the declaration is inserted into the document,
			// though OuterXml of the root alone does not include it.
			xmlDoc.InsertBefore(xmldecl , xmlDoc.DocumentElement);
			xmlDoc.AppendChild(root);

			xe1=xmlDoc.CreateElement("sRptName");
			xe1t=xmlDoc.CreateTextNode(sRptName);
			xe1.AppendChild(xe1t);
			root.AppendChild(xe1);

			DataView dv=ds.Tables[0].DefaultView;
			dv.Sort="iLineId";
			for (int i=0 ; i<dv.Count ; i++)
			{
				xe2=xmlDoc.CreateElement("Table");
				root.AppendChild(xe2);

				// Same generic column copy as in sXmlRptVouchers: dates as date and time text,
				// decimals as an 'f' N2 element plus a raw element, the rest with ToString.
				for (int j=0 ; j<ds.Tables[0].Columns.Count ; j++)
				{
					drv=dv[i];
					if (ds.Tables[0].Columns[j].DataType.ToString().IndexOf("DateTime") > -1)
					{
						try
						{
							sData=Convert.ToDateTime(drv[j]).ToShortDateString() + " " + Convert.ToDateTime(drv[j]).ToShortTimeString();
						}
						catch
						{
							sData=dt.Now().ToShortDateString();
						}
					}
					else
						if (ds.Tables[0].Columns[j].DataType.ToString().IndexOf("Decimal") > -1)
					{
						try
						{
							sData=Convert.ToDecimal(drv[j]).ToString("N2");
						}
						catch
						{
							sData=drv[j].ToString();
						}
						xe1=xmlDoc.CreateElement("f"+ds.Tables[0].Columns[j].ColumnName);
						xe1t=xmlDoc.CreateTextNode(sData);
						xe1.AppendChild(xe1t);
						xe2.AppendChild(xe1);

						try
						{
							sData=Convert.ToDecimal(drv[j]).ToString();
						}
						catch
						{
							sData=drv[j].ToString();
						}
					}
					else
					{
						sData=drv[j].ToString();
					}        
					xe1=xmlDoc.CreateElement(ds.Tables[0].Columns[j].ColumnName);
					xe1t=xmlDoc.CreateTextNode(sData);
					xe1.AppendChild(xe1t);
					xe2.AppendChild(xe1);
				}
			}
			return( xmlDoc.OuterXml );
		}

    /// <summary>
    /// Builds a ledger of receipts and deposits from the Deposit template. Opening balances per
    /// tender come from the lines of the last deposit; then receipts (part 6) and deposits (part 5)
    /// are merged by date, receipts adding to the running balances and each deposit subtracting its
    /// lines (part 7). Rows carry iLineType: 3 for the opening and closing balance rows, 0 for a
    /// receipt, 1 for a deposit, 2 for the balance row after a deposit.
    /// </summary>
    public static string xmlRptRecieptsDeposits(CInfoToken _Token, CMdb _mdb, bool bHeadOffice,
			short iInvoiceItemId, short iResItemId, string sRptName, short iHPIndex, DateTime dtStart, DateTime dtEnd)
		{
      string sSql;
      string sData;
      sSql=_mdb.SQLQuery("Deposit");
      sSql=sSql.Replace("@bHeadOffice" , bHeadOffice ? "1" : "0");
      sSql=sSql.Replace("@iInvoiceItemId" , iInvoiceItemId.ToString());
      sSql=sSql.Replace("@iResItemId" , iResItemId.ToString());
      sSql=sSql.Replace( "@dtStart", dtStart.ToString( "yyyy-MM-dd" ) );
      sSql=sSql.Replace( "@dtEnd", dtEnd.ToString( "yyyy-MM-dd" ) );
      sSql=sSql.Replace("@iHPIndex" , iHPIndex.ToString());

			// dtRptMin stays at its default when the parameter is missing or not a date, and is
			// written with hours and minutes.
			DateTime dtRptMin=Convert.ToDateTime("2001-01-01");
			try
			{
				dtRptMin=Convert.ToDateTime(_mdb.GetParam(iInvoiceItemId, "dtRptMin_Z_Deposits"));
			}
			catch {}

			sSql=sSql.Replace("@dtRptMin", dtRptMin.ToString("yyyy-MM-dd HH:mm"));

			string[] sPart=sSql.Split(Convert.ToChar("~"));
			sSql=sPart[3];

			// Part 3 yields a single deposit index; it is narrowed to Int16, so a larger value
			// throws.
			short iLastDepositIndex=Convert.ToInt16(_mdb.ExecuteIntScalar(sSql));

			sSql=sPart[4];
      sSql=sSql.Replace("@iDepositId", iLastDepositIndex.ToString());

			// The rows that part 4 returns for that deposit set the opening balances.
			DataSet dsx = _mdb.ds( sSql );
			short iCurrency, iTender, iDepositId;
			DataRow drx;
			decimal cAmount;

			decimal cTotalCash_0=0;
			decimal cTotalCash_1=0;
			decimal cTotalCash_2=0;
			decimal cTotalCheck_0=0;
			decimal cTotalVoucher_0=0;

			// Only cash in currencies 0, 1 and 2, tender 2 and tender 5 are summed; any other
			// tender or currency is left out of every balance.
			for (int i=0 ; i<dsx.Tables[0].Rows.Count ; i++)
			{
        // Begin Payment Sum Calculation
				drx=dsx.Tables[0].Rows[i];
				iTender=Convert.ToInt16(drx["iTenderId"]);
				iCurrency=Convert.ToInt16(drx["iCurrency"]);
				cAmount=Convert.ToDecimal(drx["cAmount"]);

				switch (iTender)
				{
					case 1 : // Cash
						switch (iCurrency)
						{
							case 0 : // NisSum
								cTotalCash_0=cTotalCash_0+cAmount;
								break;
							
							case 1 : // USD
								cTotalCash_1=cTotalCash_1+cAmount;
								break;

							case 2 : // Euro
								cTotalCash_2=cTotalCash_2+cAmount;
								break;
						}
						break;

					case 2 : // Payment - Check
						cTotalCheck_0=cTotalCheck_0+cAmount;
						break;

					case 5 : // Payment - Voucher
						cTotalVoucher_0=cTotalVoucher_0+cAmount;
						break;
				}
        // end Payment Sum Calculation
			}

			// Both lists must be ordered by date ascending for the merge to keep ledger order.
			sSql=sPart[5];
			DataSet dsDeposits=_mdb.ds(sSql);
			DataRow drDeposits=null;

			sSql=sPart[6];
			DataSet dsRecepies=_mdb.ds(sSql);
			DataRow drRecepies;

			System.Xml.XmlDocument xmlDoc=new System.Xml.XmlDocument();
			System.Xml.XmlDeclaration xmldecl=xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);

			System.Xml.XmlElement root=xmlDoc.CreateElement("NewDataSet");
			xmlDoc.InsertBefore(xmldecl , xmlDoc.DocumentElement);
			xmlDoc.AppendChild(root);

			System.Xml.XmlElement xe1 , xe2=null, xe3=null;
			System.Xml.XmlText xe1t;
			
      xe1=xmlDoc.CreateElement("sRptName");
      xe1t=xmlDoc.CreateTextNode(sRptName);
      xe1.AppendChild(xe1t);
			root.AppendChild(xe1);

			// Deposit Start Year
			xe2=xmlDoc.CreateElement("Table");
			// Opening row: dated at dtStart with deposit id 0, followed by one CashStateNode per
			// balance.
			root.AppendChild(xe2);
			xe1=xmlDoc.CreateElement("iLineType");
			xe1t=xmlDoc.CreateTextNode("3");
			xe1.AppendChild(xe1t);
			xe2.AppendChild(xe1);
			xe1=xmlDoc.CreateElement("dtDate");
			xe1t=xmlDoc.CreateTextNode(dtStart.ToShortDateString() + " " + dtStart.ToShortTimeString());
			xe1.AppendChild(xe1t);
			xe2.AppendChild(xe1);
			xe1=xmlDoc.CreateElement("iDepositId");
			xe1t=xmlDoc.CreateTextNode("0");
			xe1.AppendChild(xe1t);
			xe2.AppendChild(xe1);

			// Deposit Start Year - Cash
			xe3=xmlDoc.CreateElement("CashStateNode");
			// The cash balance in currency 0 is always shown; the other balances only when above
			// 0, so a zero or negative balance for them is not printed.
			xe2.AppendChild(xe3);
			xe1=xmlDoc.CreateElement("iTenderId");
			xe1t=xmlDoc.CreateTextNode("1");
			xe1.AppendChild(xe1t);
			xe3.AppendChild(xe1);
			xe1=xmlDoc.CreateElement("iCurrency");
			xe1t=xmlDoc.CreateTextNode("0");
			xe1.AppendChild(xe1t);
			xe3.AppendChild(xe1);
			xe1=xmlDoc.CreateElement("fcAmount");
			xe1t=xmlDoc.CreateTextNode(cTotalCash_0.ToString("N2"));
			xe1.AppendChild(xe1t);
			xe3.AppendChild(xe1);

			// Deposit Start Year - Cash
			if (cTotalCash_1 > Convert.ToDecimal(0.0))
			{
				xe3=xmlDoc.CreateElement("CashStateNode");
				xe2.AppendChild(xe3);
				xe1=xmlDoc.CreateElement("iTenderId");
				xe1t=xmlDoc.CreateTextNode("1");
				xe1.AppendChild(xe1t);
				xe3.AppendChild(xe1);
				xe1=xmlDoc.CreateElement("iCurrency");
				xe1t=xmlDoc.CreateTextNode("1");
				xe1.AppendChild(xe1t);
				xe3.AppendChild(xe1);
				xe1=xmlDoc.CreateElement("fcAmount");
				xe1t=xmlDoc.CreateTextNode(cTotalCash_1.ToString("N2"));
				xe1.AppendChild(xe1t);
				xe3.AppendChild(xe1);
			}
			if (cTotalCash_2 > Convert.ToDecimal(0.0))
			{
				xe3=xmlDoc.CreateElement("CashStateNode");
				xe2.AppendChild(xe3);
				xe1=xmlDoc.CreateElement("iTenderId");
				xe1t=xmlDoc.CreateTextNode("1");
				xe1.AppendChild(xe1t);
				xe3.AppendChild(xe1);
				xe1=xmlDoc.CreateElement("iCurrency");
				xe1t=xmlDoc.CreateTextNode("2");
				xe1.AppendChild(xe1t);
				xe3.AppendChild(xe1);
				xe1=xmlDoc.CreateElement("fcAmount");
				xe1t=xmlDoc.CreateTextNode(cTotalCash_2.ToString("N2"));
				xe1.AppendChild(xe1t);
				xe3.AppendChild(xe1);
			}

			// Deposit Start Year - Check
			if (cTotalCheck_0 > Convert.ToDecimal(0.0))
			{
				xe3=xmlDoc.CreateElement("CashStateNode");
				xe2.AppendChild(xe3);
				xe1=xmlDoc.CreateElement("iTenderId");
				xe1t=xmlDoc.CreateTextNode("2");
				xe1.AppendChild(xe1t);
				xe3.AppendChild(xe1);
				xe1=xmlDoc.CreateElement("iCurrency");
				xe1t=xmlDoc.CreateTextNode("0");
				xe1.AppendChild(xe1t);
				xe3.AppendChild(xe1);
				xe1=xmlDoc.CreateElement("fcAmount");
				xe1t=xmlDoc.CreateTextNode(cTotalCheck_0.ToString("N2"));
				xe1.AppendChild(xe1t);
				xe3.AppendChild(xe1);
			}

			// Deposit Start Year - Voucher
			if (cTotalVoucher_0 > Convert.ToDecimal(0.0))
			{
				xe3=xmlDoc.CreateElement("CashStateNode");
				xe2.AppendChild(xe3);
				xe1=xmlDoc.CreateElement("iTenderId");
				xe1t=xmlDoc.CreateTextNode("5");
				xe1.AppendChild(xe1t);
				xe3.AppendChild(xe1);
				xe1=xmlDoc.CreateElement("iCurrency");
				xe1t=xmlDoc.CreateTextNode("0");
				xe1.AppendChild(xe1t);
				xe3.AppendChild(xe1);
				xe1=xmlDoc.CreateElement("fcAmount");
				xe1t=xmlDoc.CreateTextNode(cTotalVoucher_0.ToString("N2"));
				xe1.AppendChild(xe1t);
				xe3.AppendChild(xe1);
			}

			// Begin - For Union between Lines of Daposit and Recipe
			int iCounterRecipe=0;
			// Indexes of the next receipt and next deposit; the loop below runs until all receipts
			// are used, and deposits left over are handled after it.
			int iCounterDeposit=0;
			DateTime dtDate=System.Convert.ToDateTime("2001-01-01");
			while (iCounterRecipe < dsRecepies.Tables[0].Rows.Count)
			{
				drRecepies=dsRecepies.Tables[0].Rows[iCounterRecipe];
				DateTime dtDate1=Convert.ToDateTime(drRecepies["dtCreated"]);
				// The next deposit's date is compared with the current receipt's; once deposits
				// run out, a date ten years ahead makes every remaining receipt come first.
				if (iCounterDeposit < dsDeposits.Tables[0].Rows.Count)
				{
					drDeposits=dsDeposits.Tables[0].Rows[iCounterDeposit];
					dtDate=Convert.ToDateTime(drDeposits["dtDate"]);
				}
				else
				{
					dtDate=DateTime.Now.AddYears(10);
				}
				// End - For Union between Lines of Daposit and Recipe

				// Union - Lines : Deposit and Recipe
				if (dtDate1 < dtDate)
				{
					// A receipt dated strictly before the next deposit is printed first; on equal
					// times the deposit goes first.
					iTender=Convert.ToInt16(drRecepies["iTenderId"]);
					iCurrency=Convert.ToInt16(drRecepies["iCurrency"]);
					cAmount=Convert.ToDecimal(drRecepies["cAmount"]);

					xe2=xmlDoc.CreateElement("Table");
					root.AppendChild(xe2);
					xe1=xmlDoc.CreateElement("iLineType");
					xe1t=xmlDoc.CreateTextNode("0");
					xe1.AppendChild(xe1t);
					xe2.AppendChild(xe1);

          // begin copy records from Recipe to xmlDoc field by field
          dsx = dsRecepies;
          drx = drRecepies;
          // Same generic column copy as elsewhere, with iDepositId given "0" when blank.
          for (int j=0 ; j<dsx.Tables[0].Columns.Count ; j++)
          {
            if (dsx.Tables[0].Columns[j].DataType.ToString().IndexOf("DateTime") > -1)
            {
              try
              {
                sData=Convert.ToDateTime(drx[j]).ToShortDateString() + " " + Convert.ToDateTime(drx[j]).ToShortTimeString();
              }
              catch
              {
                sData=dt.Now().ToShortDateString();
              }
            }
            else
            if (dsx.Tables[0].Columns[j].DataType.ToString().IndexOf("Decimal") > -1)
            {
              try
              {
                sData=Convert.ToDecimal(drx[j]).ToString("N2");
              }
              catch
              {
                sData=drx[j].ToString();
              }
              xe1=xmlDoc.CreateElement("f"+dsx.Tables[0].Columns[j].ColumnName);
              xe1t=xmlDoc.CreateTextNode(sData);
              xe1.AppendChild(xe1t);
              xe2.AppendChild(xe1);

              try
              {
                sData=Convert.ToDecimal(drx[j]).ToString();
              }
              catch
              {
                sData=drx[j].ToString();
              }
            }
            else
            if (dsx.Tables[0].Columns[j].ColumnName == "iDepositId")
            {
              try
              {
                sData=drx[j].ToString();
              }
              catch
              {
                sData="0";
              }
              if (sData == "")
              {
                sData="0";
              }
              xe1=xmlDoc.CreateElement(dsx.Tables[0].Columns[j].ColumnName);
              xe1t=xmlDoc.CreateTextNode(sData);
              xe1.AppendChild(xe1t);
              xe2.AppendChild(xe1);
            }
            else
            {
              sData=drx[j].ToString();
            }        
            xe1=xmlDoc.CreateElement(dsx.Tables[0].Columns[j].ColumnName);
            xe1t=xmlDoc.CreateTextNode(sData);
            xe1.AppendChild(xe1t);
            xe2.AppendChild(xe1);
          }
          // end copy records from Recipe to xmlDoc field by field

				switch (iTender)
				{
					// The receipt adds to the same running totals as the opening lines, using the
					// tender and currency read from it.
					case 1 : // Cash
						switch (iCurrency)
						{
							case 0 : // NisSum
								cTotalCash_0=cTotalCash_0+cAmount;
								break;
                            
							case 1 : // USD
								cTotalCash_1=cTotalCash_1+cAmount;
								break;

							case 2 : // Euro
								cTotalCash_2=cTotalCash_2+cAmount;
								break;
						}
						break;

					case 2 : // Payment - Check
						cTotalCheck_0=cTotalCheck_0+cAmount;
						break;

					case 5 : // Payment - Voucher
						cTotalVoucher_0=cTotalVoucher_0+cAmount;
						break;
				}

				// The row carries the balances after this receipt: currency 0 cash always, the
				// others only when above 0.
				xe1=xmlDoc.CreateElement("fcCash_0");
				xe1t=xmlDoc.CreateTextNode(cTotalCash_0.ToString("N2"));
				xe1.AppendChild(xe1t);
				xe2.AppendChild(xe1);

				if (cTotalCash_1 > Convert.ToDecimal(0.0))
				{
					xe1=xmlDoc.CreateElement("fcCash_1");
					xe1t=xmlDoc.CreateTextNode(cTotalCash_1.ToString("N2"));
					xe1.AppendChild(xe1t);
					xe2.AppendChild(xe1);
				}

				if (cTotalCash_2 > Convert.ToDecimal(0.0))
				{
					xe1=xmlDoc.CreateElement("fcCash_2");
					xe1t=xmlDoc.CreateTextNode(cTotalCash_2.ToString("N2"));
					xe1.AppendChild(xe1t);
					xe2.AppendChild(xe1);
				}

				if (cTotalCheck_0 > Convert.ToDecimal(0.0))
				{
					xe1=xmlDoc.CreateElement("fcCheck_0");
					xe1t=xmlDoc.CreateTextNode(cTotalCheck_0.ToString("N2"));
					xe1.AppendChild(xe1t);
					xe2.AppendChild(xe1);
				}

				if (cTotalVoucher_0 > Convert.ToDecimal(0.0))
				{
					xe1=xmlDoc.CreateElement("fcVoucher_0");
					xe1t=xmlDoc.CreateTextNode(cTotalVoucher_0.ToString("N2"));
					xe1.AppendChild(xe1t);
					xe2.AppendChild(xe1);
				}
				// Only a printed receipt moves the receipt index; the deposit branch moves the
				// deposit index instead, so each pass handles exactly one row.
				iCounterRecipe++;
				}
				// Union - Lines : Deposit and Recipe
				else // iCounterDeposit
					{
					// Deposit row: its columns are copied the same way as a receipt's, then its
					// lines are fetched and subtracted from the running balances.
					xe2=xmlDoc.CreateElement("Table");
					root.AppendChild(xe2);
					xe1=xmlDoc.CreateElement("iLineType");
					xe1t=xmlDoc.CreateTextNode("1");
					xe1.AppendChild(xe1t);
					xe2.AppendChild(xe1);

          // begin copy records from Deposit to xmlDoc field by field
          dsx = dsDeposits;
          drx = drDeposits;
          for (int j=0 ; j<dsx.Tables[0].Columns.Count ; j++)
          {
            if (dsx.Tables[0].Columns[j].DataType.ToString().IndexOf("DateTime") > -1)
            {
              try
              {
                sData=Convert.ToDateTime(drx[j]).ToShortDateString() + " " + Convert.ToDateTime(drx[j]).ToShortTimeString();
              }
              catch
              {
                sData=dt.Now().ToShortDateString();
              }
            }
            else
            if (dsx.Tables[0].Columns[j].DataType.ToString().IndexOf("Decimal") > -1)
            {
              try
              {
                sData=Convert.ToDecimal(drx[j]).ToString("N2");
              }
              catch
              {
                sData=drx[j].ToString();
              }
              xe1=xmlDoc.CreateElement("f"+dsx.Tables[0].Columns[j].ColumnName);
              xe1t=xmlDoc.CreateTextNode(sData);
              xe1.AppendChild(xe1t);
              xe2.AppendChild(xe1);

              try
              {
                sData=Convert.ToDecimal(drx[j]).ToString();
              }
              catch
              {
                sData=drx[j].ToString();
              }
            }
            else
            if (dsx.Tables[0].Columns[j].ColumnName == "iDepositId")
            {
              try
              {
                sData=drx[j].ToString();
              }
              catch
              {
                sData="0";
              }
              if (sData == "")
              {
                sData="0";
              }
              xe1=xmlDoc.CreateElement(dsx.Tables[0].Columns[j].ColumnName);
              xe1t=xmlDoc.CreateTextNode(sData);
              xe1.AppendChild(xe1t);
              xe2.AppendChild(xe1);
            }
            else
            {
              sData=drx[j].ToString();
            }        
            xe1=xmlDoc.CreateElement(dsx.Tables[0].Columns[j].ColumnName);
            xe1t=xmlDoc.CreateTextNode(sData);
            xe1.AppendChild(xe1t);
            xe2.AppendChild(xe1);
          }
          // end copy records from Deposit to xmlDoc field by field

          iDepositId=Convert.ToInt16(drDeposits["iDepositId"]);

					// Part 7 lists the lines of one deposit; each becomes a Details element with
					// tender, currency and amount.
					sSql=sPart[7];
          sSql=sSql.Replace("@iDepositId", iDepositId.ToString());
          dsx = _mdb.ds(sSql);

					for (int j=0 ; j<dsx.Tables[0].Rows.Count ; j++)
					{
						drx=dsx.Tables[0].Rows[j];
						iTender=Convert.ToInt16(drx["iTenderId"]);
						iCurrency=Convert.ToInt16(drx["iCurrency"]);
						cAmount=Convert.ToDecimal(drx["cAmount"]);

						// Deposited amounts are subtracted per tender and currency, mirroring the
						// sums added for receipts.
						switch (iTender)
						{
							case 1 : // Cash
								switch (iCurrency)
								{
									case 0 : // NisSum
										cTotalCash_0=cTotalCash_0-cAmount;
										break;
                            
									case 1 : // USD
										cTotalCash_1=cTotalCash_1-cAmount;
										break;

									case 2 : // Euro
										cTotalCash_2=cTotalCash_2-cAmount;
										break;
								}
								break;

							case 2 : // Payment - Check
								cTotalCheck_0=cTotalCheck_0-cAmount;
								break;

							case 5 : // Payment - Voucher
								cTotalVoucher_0=cTotalVoucher_0-cAmount;
								break;
						}


						// Begin Deposit Line Details : cur, tendr , vlu
						xe3=xmlDoc.CreateElement("Details");
						xe2.AppendChild(xe3);
						xe1=xmlDoc.CreateElement("iTenderId");
						xe1t=xmlDoc.CreateTextNode(iTender.ToString());
						xe1.AppendChild(xe1t);
						xe3.AppendChild(xe1);
						xe1=xmlDoc.CreateElement("iCurrency");
						xe1t=xmlDoc.CreateTextNode(iCurrency.ToString());
						xe1.AppendChild(xe1t);
						xe3.AppendChild(xe1);
						xe1=xmlDoc.CreateElement("fcAmount");
						xe1t=xmlDoc.CreateTextNode(cAmount.ToString("N2"));
						xe1.AppendChild(xe1t);
						xe3.AppendChild(xe1);
						// End Deposit Line Details : cur, tendr , vlu

					}
					//  End All Deposit record of same Record 

					//Closure Row
					xe2=xmlDoc.CreateElement("Table");
					// After each deposit in the merge, a separate balance row follows showing what
					// is left.
					root.AppendChild(xe2);
					xe1=xmlDoc.CreateElement("iLineType");
					xe1t=xmlDoc.CreateTextNode("2");
					xe1.AppendChild(xe1t);
					xe2.AppendChild(xe1);

					xe1=xmlDoc.CreateElement("dtDate");
					// The balance row is dated with the current time, not the deposit's date.
					xe1t=xmlDoc.CreateTextNode(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString());
					xe1.AppendChild(xe1t);
					xe2.AppendChild(xe1);
					xe1=xmlDoc.CreateElement("iDepositId");
					xe1t=xmlDoc.CreateTextNode("0");
					xe1.AppendChild(xe1t);
					xe2.AppendChild(xe1);

					// Closure of Payment : Cash
					xe3=xmlDoc.CreateElement("CashStateNode");
					xe2.AppendChild(xe3);
					xe1=xmlDoc.CreateElement("iTenderId");
					xe1t=xmlDoc.CreateTextNode("1");
					xe1.AppendChild(xe1t);
					xe3.AppendChild(xe1);
					xe1=xmlDoc.CreateElement("iCurrency");
					xe1t=xmlDoc.CreateTextNode("0");
					xe1.AppendChild(xe1t);
					xe3.AppendChild(xe1);
					xe1=xmlDoc.CreateElement("fcAmount");
					xe1t=xmlDoc.CreateTextNode(cTotalCash_0.ToString("N2"));
					xe1.AppendChild(xe1t);
					xe3.AppendChild(xe1);

					if (cTotalCash_1 > Convert.ToDecimal(0.0))
					{
						xe3=xmlDoc.CreateElement("CashStateNode");
						xe2.AppendChild(xe3);
						xe1=xmlDoc.CreateElement("iTenderId");
						xe1t=xmlDoc.CreateTextNode("1");
						xe1.AppendChild(xe1t);
						xe3.AppendChild(xe1);
						xe1=xmlDoc.CreateElement("iCurrency");
						xe1t=xmlDoc.CreateTextNode("1");
						xe1.AppendChild(xe1t);
						xe3.AppendChild(xe1);
						xe1=xmlDoc.CreateElement("fcAmount");
						xe1t=xmlDoc.CreateTextNode(cTotalCash_1.ToString("N2"));
						xe1.AppendChild(xe1t);
						xe3.AppendChild(xe1);
					}

					if (cTotalCash_2 > Convert.ToDecimal(0.0))
					{
						xe3=xmlDoc.CreateElement("CashStateNode");
						xe2.AppendChild(xe3);
						xe1=xmlDoc.CreateElement("iTenderId");
						xe1t=xmlDoc.CreateTextNode("1");
						xe1.AppendChild(xe1t);
						xe3.AppendChild(xe1);
						xe1=xmlDoc.CreateElement("iCurrency");
						xe1t=xmlDoc.CreateTextNode("2");
						xe1.AppendChild(xe1t);
						xe3.AppendChild(xe1);
						xe1=xmlDoc.CreateElement("fcAmount");
						xe1t=xmlDoc.CreateTextNode(cTotalCash_2.ToString("N2"));
						xe1.AppendChild(xe1t);
						xe3.AppendChild(xe1);
					}

					// Closure of Payment : Check
					if (cTotalCheck_0 > Convert.ToDecimal(0.0))
					{
						xe3=xmlDoc.CreateElement("CashStateNode");
						xe2.AppendChild(xe3);
						xe1=xmlDoc.CreateElement("iTenderId");
						xe1t=xmlDoc.CreateTextNode("2");
						xe1.AppendChild(xe1t);
						xe3.AppendChild(xe1);
						xe1=xmlDoc.CreateElement("iCurrency");
						xe1t=xmlDoc.CreateTextNode("0");
						xe1.AppendChild(xe1t);
						xe3.AppendChild(xe1);
						xe1=xmlDoc.CreateElement("fcAmount");
						xe1t=xmlDoc.CreateTextNode(cTotalCheck_0.ToString("N2"));
						xe1.AppendChild(xe1t);
						xe3.AppendChild(xe1);
					}
					
					// Closure of Payment : Voucher
            if (cTotalVoucher_0 > Convert.ToDecimal(0.0))
            {
                xe3 = xmlDoc.CreateElement("CashStateNode");
                xe2.AppendChild(xe3);
                xe1 = xmlDoc.CreateElement("iTenderId");
                xe1t = xmlDoc.CreateTextNode("5");
                xe1.AppendChild(xe1t);
                xe3.AppendChild(xe1);
                xe1 = xmlDoc.CreateElement("iCurrency");
                xe1t = xmlDoc.CreateTextNode("0");
                xe1.AppendChild(xe1t);
                xe3.AppendChild(xe1);
                xe1 = xmlDoc.CreateElement("fcAmount");
                xe1t = xmlDoc.CreateTextNode(cTotalVoucher_0.ToString("N2"));
                xe1.AppendChild(xe1t);
                xe3.AppendChild(xe1);
            }

          // Only deposits handled in the merge loop get a separate balance row.
          iCounterDeposit++;
          }
			}
			// End - For Union between Lines of Daposit and Recipe


			if (dsDeposits.Tables[0].Rows.Count > 0 && iCounterDeposit < dsDeposits.Tables[0].Rows.Count)
			{
				// Deposits later than the last receipt are printed here with their lines and the
				// balances after them inside the same row, with no separate balance row.
				for ( ; iCounterDeposit < dsDeposits.Tables[0].Rows.Count ; iCounterDeposit++)
				{ 
					// Update or Calculation Deposit of minus payment
					drDeposits=dsDeposits.Tables[0].Rows[iCounterDeposit];

					xe2=xmlDoc.CreateElement("Table");
					root.AppendChild(xe2);
					xe1=xmlDoc.CreateElement("iLineType");
					xe1t=xmlDoc.CreateTextNode("1");
					xe1.AppendChild(xe1t);
					xe2.AppendChild(xe1);

					// begin copy records from Deposits to xmlDoc field by field
          dsx = dsDeposits;
          drx = drDeposits;
					for (int j=0 ; j<dsx.Tables[0].Columns.Count ; j++)
					{
						if (dsx.Tables[0].Columns[j].DataType.ToString().IndexOf("DateTime") > -1)
						{
							try
							{
								sData=Convert.ToDateTime(drx[j]).ToShortDateString() + " " + Convert.ToDateTime(drx[j]).ToShortTimeString();
							}
							catch
							{
								sData=dt.Now().ToShortDateString();
							}
						}
						else
							if (dsx.Tables[0].Columns[j].DataType.ToString().IndexOf("Decimal") > -1)
						{
							try
							{
								sData=Convert.ToDecimal(drx[j]).ToString("N2");
							}
							catch
							{
								sData=drx[j].ToString();
							}
							xe1=xmlDoc.CreateElement("f"+dsx.Tables[0].Columns[j].ColumnName);
							xe1t=xmlDoc.CreateTextNode(sData);
							xe1.AppendChild(xe1t);
							xe2.AppendChild(xe1);

							try
							{
								sData=Convert.ToDecimal(drx[j]).ToString();
							}
							catch
							{
								sData=drx[j].ToString();
							}
						}
						else
							if (dsx.Tables[0].Columns[j].ColumnName == "iDepositId")
						{
							try
							{
								sData=drx[j].ToString();
							}
							catch
							{
								sData="0";
							}
							if (sData == "")
							{
								sData="0";
							}
							xe1=xmlDoc.CreateElement(dsx.Tables[0].Columns[j].ColumnName);
							xe1t=xmlDoc.CreateTextNode(sData);
							xe1.AppendChild(xe1t);
							xe2.AppendChild(xe1);
						}
						else
						{
							sData=drx[j].ToString();
						}        
						xe1=xmlDoc.CreateElement(dsx.Tables[0].Columns[j].ColumnName);
						xe1t=xmlDoc.CreateTextNode(sData);
						xe1.AppendChild(xe1t);
						xe2.AppendChild(xe1);
					}
          // A DBNull iDepositId throws on this conversion with nothing to catch it.
          iDepositId=Convert.ToInt16(drDeposits["iDepositId"]);

          sSql=sPart[7];
          sSql=sSql.Replace("@iDepositId", iDepositId.ToString());
          dsx = _mdb.ds(sSql);

          for (int j=0 ; j<dsx.Tables[0].Rows.Count ; j++)
          {
            drx=dsx.Tables[0].Rows[j];
            iTender=Convert.ToInt16(drx["iTenderId"]);
            iCurrency=Convert.ToInt16(drx["iCurrency"]);
            cAmount=Convert.ToDecimal(drx["cAmount"]);

            switch (iTender)
            {
              case 1 : // Cash
                switch (iCurrency)
                {
                  case 0 : // NisSum
                    cTotalCash_0=cTotalCash_0-cAmount;
                    break;
                            
                  case 1 : // USD
                    cTotalCash_1=cTotalCash_1-cAmount;
                    break;

                  case 2 : // Euro
                    cTotalCash_2=cTotalCash_2-cAmount;
                    break;
                }
                break;

              case 2 : // Payment - Check
                cTotalCheck_0=cTotalCheck_0-cAmount;
                break;

              case 5 : // Payment - Voucher
                cTotalVoucher_0=cTotalVoucher_0-cAmount;
                break;
            }

            // Begin Deposit Line Details : cur, tendr , vlu
            xe3=xmlDoc.CreateElement("Details");
            xe2.AppendChild(xe3);
            xe1=xmlDoc.CreateElement("iTenderId");
            xe1t=xmlDoc.CreateTextNode(iTender.ToString());
            xe1.AppendChild(xe1t);
            xe3.AppendChild(xe1);
            xe1=xmlDoc.CreateElement("iCurrency");
            xe1t=xmlDoc.CreateTextNode(iCurrency.ToString());
            xe1.AppendChild(xe1t);
            xe3.AppendChild(xe1);
            xe1=xmlDoc.CreateElement("fcAmount");
            xe1t=xmlDoc.CreateTextNode(cAmount.ToString("N2"));
            xe1.AppendChild(xe1t);
            xe3.AppendChild(xe1);
            // End Deposit Line Details : cur, tendr , vlu
          }

					// End All Deposit record of same Record 
					//  end copy records from Deposits to xmlDoc field by field

					// Payment state after the deposit : Cash
					xe3=xmlDoc.CreateElement("CashStateNode");
					// The balances after the deposit follow the same rule: currency 0 cash always,
					// the others only when above 0.
					xe2.AppendChild(xe3);
					xe1=xmlDoc.CreateElement("iTenderId");
					xe1t=xmlDoc.CreateTextNode("1");
					xe1.AppendChild(xe1t);
					xe3.AppendChild(xe1);
					xe1=xmlDoc.CreateElement("iCurrency");
					xe1t=xmlDoc.CreateTextNode("0");
					xe1.AppendChild(xe1t);
					xe3.AppendChild(xe1);
					xe1=xmlDoc.CreateElement("fcAmount");
					xe1t=xmlDoc.CreateTextNode(cTotalCash_0.ToString("N2"));
					xe1.AppendChild(xe1t);
					xe3.AppendChild(xe1);

					if (cTotalCash_1 > Convert.ToDecimal(0.0))
					{
						xe3=xmlDoc.CreateElement("CashStateNode");
						xe2.AppendChild(xe3);
						xe1=xmlDoc.CreateElement("iTenderId");
						xe1t=xmlDoc.CreateTextNode("1");
						xe1.AppendChild(xe1t);
						xe3.AppendChild(xe1);
						xe1=xmlDoc.CreateElement("iCurrency");
						xe1t=xmlDoc.CreateTextNode("1");
						xe1.AppendChild(xe1t);
						xe3.AppendChild(xe1);
						xe1=xmlDoc.CreateElement("fcAmount");
						xe1t=xmlDoc.CreateTextNode(cTotalCash_1.ToString("N2"));
						xe1.AppendChild(xe1t);
						xe3.AppendChild(xe1);
					}

					if (cTotalCash_2 > Convert.ToDecimal(0.0))
					{
						xe3=xmlDoc.CreateElement("CashStateNode");
						xe2.AppendChild(xe3);
						xe1=xmlDoc.CreateElement("iTenderId");
						xe1t=xmlDoc.CreateTextNode("1");
						xe1.AppendChild(xe1t);
						xe3.AppendChild(xe1);
						xe1=xmlDoc.CreateElement("iCurrency");
						xe1t=xmlDoc.CreateTextNode("2");
						xe1.AppendChild(xe1t);
						xe3.AppendChild(xe1);
						xe1=xmlDoc.CreateElement("fcAmount");
						xe1t=xmlDoc.CreateTextNode(cTotalCash_2.ToString("N2"));
						xe1.AppendChild(xe1t);
						xe3.AppendChild(xe1);
					}

					// Payment state after the deposit : Check
					if (cTotalCheck_0 > Convert.ToDecimal(0.0))
					{
						xe3=xmlDoc.CreateElement("CashStateNode");
						xe2.AppendChild(xe3);
						xe1=xmlDoc.CreateElement("iTenderId");
						xe1t=xmlDoc.CreateTextNode("2");
						xe1.AppendChild(xe1t);
						xe3.AppendChild(xe1);
						xe1=xmlDoc.CreateElement("iCurrency");
						xe1t=xmlDoc.CreateTextNode("0");
						xe1.AppendChild(xe1t);
						xe3.AppendChild(xe1);
						xe1=xmlDoc.CreateElement("fcAmount");
						xe1t=xmlDoc.CreateTextNode(cTotalCheck_0.ToString("N2"));
						xe1.AppendChild(xe1t);
						xe3.AppendChild(xe1);
					}

					// Payment state after the deposit : Voucher
					if (cTotalVoucher_0 > Convert.ToDecimal(0.0))
					{
						xe3=xmlDoc.CreateElement("CashStateNode");
						xe2.AppendChild(xe3);
						xe1=xmlDoc.CreateElement("iTenderId");
						xe1t=xmlDoc.CreateTextNode("5");
						xe1.AppendChild(xe1t);
						xe3.AppendChild(xe1);
						xe1=xmlDoc.CreateElement("iCurrency");
						xe1t=xmlDoc.CreateTextNode("0");
						xe1.AppendChild(xe1t);
						xe3.AppendChild(xe1);
						xe1=xmlDoc.CreateElement("fcAmount");
						xe1t=xmlDoc.CreateTextNode(cTotalVoucher_0.ToString("N2"));
						xe1.AppendChild(xe1t);
						xe3.AppendChild(xe1);
					}
				}
			}

			// Deposit End Year
			xe2=xmlDoc.CreateElement("Table");
			root.AppendChild(xe2);
			xe1=xmlDoc.CreateElement("iLineType");
			xe1t=xmlDoc.CreateTextNode("3");
			xe1.AppendChild(xe1t);
			xe2.AppendChild(xe1);
			xe1=xmlDoc.CreateElement("dtDate");
			xe1t=xmlDoc.CreateTextNode(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString());
			xe1.AppendChild(xe1t);
			xe2.AppendChild(xe1);
			xe1=xmlDoc.CreateElement("iDepositId");
			xe1t=xmlDoc.CreateTextNode("0");
			xe1.AppendChild(xe1t);
			xe2.AppendChild(xe1);

			// Deposit End Year - Cash
			xe3=xmlDoc.CreateElement("CashStateNode");
			xe2.AppendChild(xe3);
			xe1=xmlDoc.CreateElement("iTenderId");
			xe1t=xmlDoc.CreateTextNode("1");
			xe1.AppendChild(xe1t);
			xe3.AppendChild(xe1);
			xe1=xmlDoc.CreateElement("iCurrency");
			xe1t=xmlDoc.CreateTextNode("0");
			xe1.AppendChild(xe1t);
			xe3.AppendChild(xe1);
			xe1=xmlDoc.CreateElement("fcAmount");
			xe1t=xmlDoc.CreateTextNode(cTotalCash_0.ToString("N2"));
			xe1.AppendChild(xe1t);
			xe3.AppendChild(xe1);

			if (cTotalCash_1 > Convert.ToDecimal(0.0))
			{
				xe3=xmlDoc.CreateElement("CashStateNode");
				xe2.AppendChild(xe3);
				xe1=xmlDoc.CreateElement("iTenderId");
				xe1t=xmlDoc.CreateTextNode("1");
				xe1.AppendChild(xe1t);
				xe3.AppendChild(xe1);
				xe1=xmlDoc.CreateElement("iCurrency");
				xe1t=xmlDoc.CreateTextNode("1");
				xe1.AppendChild(xe1t);
				xe3.AppendChild(xe1);
				xe1=xmlDoc.CreateElement("fcAmount");
				xe1t=xmlDoc.CreateTextNode(cTotalCash_1.ToString("N2"));
				xe1.AppendChild(xe1t);
				xe3.AppendChild(xe1);
			}

			if (cTotalCash_2 > Convert.ToDecimal(0.0))
			{
				xe3=xmlDoc.CreateElement("CashStateNode");
				xe2.AppendChild(xe3);
				xe1=xmlDoc.CreateElement("iTenderId");
				xe1t=xmlDoc.CreateTextNode("1");
				xe1.AppendChild(xe1t);
				xe3.AppendChild(xe1);
				xe1=xmlDoc.CreateElement("iCurrency");
				xe1t=xmlDoc.CreateTextNode("2");
				xe1.AppendChild(xe1t);
				xe3.AppendChild(xe1);
				xe1=xmlDoc.CreateElement("fcAmount");
				xe1t=xmlDoc.CreateTextNode(cTotalCash_2.ToString("N2"));
				xe1.AppendChild(xe1t);
				xe3.AppendChild(xe1);
			}

			// Deposit End Year - Check
			if (cTotalCheck_0 > Convert.ToDecimal(0.0))
			{
				xe3=xmlDoc.CreateElement("CashStateNode");
				xe2.AppendChild(xe3);
				xe1=xmlDoc.CreateElement("iTenderId");
				xe1t=xmlDoc.CreateTextNode("2");
				xe1.AppendChild(xe1t);
				xe3.AppendChild(xe1);
				xe1=xmlDoc.CreateElement("iCurrency");
				xe1t=xmlDoc.CreateTextNode("0");
				xe1.AppendChild(xe1t);
				xe3.AppendChild(xe1);
				xe1=xmlDoc.CreateElement("fcAmount");
				xe1t=xmlDoc.CreateTextNode(cTotalCheck_0.ToString("N2"));
				xe1.AppendChild(xe1t);
				xe3.AppendChild(xe1);
			}

			// Deposit End Year - Voucher
			if (cTotalVoucher_0 > Convert.ToDecimal(0.0))
			{
				xe3=xmlDoc.CreateElement("CashStateNode");
				xe2.AppendChild(xe3);
				xe1=xmlDoc.CreateElement("iTenderId");
				xe1t=xmlDoc.CreateTextNode("5");
				xe1.AppendChild(xe1t);
				xe3.AppendChild(xe1);
				xe1=xmlDoc.CreateElement("iCurrency");
				xe1t=xmlDoc.CreateTextNode("0");
				xe1.AppendChild(xe1t);
				xe3.AppendChild(xe1);
				xe1=xmlDoc.CreateElement("fcAmount");
				xe1t=xmlDoc.CreateTextNode(cTotalVoucher_0.ToString("N2"));
				xe1.AppendChild(xe1t);
				xe3.AppendChild(xe1);
			}

			// The declaration inserted earlier is not part of the root's OuterXml, so the returned
			// text starts at <NewDataSet>.
			return( xmlDoc.OuterXml );
		}
	}
}
