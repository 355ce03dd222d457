/*
 * Inserts a record that links an invoice key to a base invoice key for one item, either online
 * through a web service or offline through a local database object. The abstract base holds the
 * item id, both keys and an optional amount. Callers set the public fields first and then call
 * Insert. Each Insert creates a new EZResMgr invoice-join object for that call and returns its
 * boolean result.
 */
using GarveZo;

namespace GarveZo
{
  public abstract class BCInvJoinLine
  {
    protected short _iItemId;
    public int iBaseInvInternalKey = 0;
    public int iInvInternalKey = 0;
    public decimal cAmount = 0;

    public abstract bool Insert();
  }
  
   public class CInvJoinLine_OnLine : BCInvJoinLine
  {
     EZdb.CWebService _Service;
     public CInvJoinLine_OnLine(EZCommon.BCDBInterface a_Service, short a_iItemId)
     {
       // The cast needs the passed interface to really be an EZdb.CDBInterface; any other
       // BCDBInterface throws InvalidCastException here.
       _Service = ((EZdb.CDBInterface)a_Service).Service;
       _iItemId = a_iItemId;
     }

     public override bool Insert()
     {
       EZResMgr.CInvoiceJoin_OnLine InvoiceJoin_OnLine = new EZResMgr.CInvoiceJoin_OnLine(_Service, _iItemId);
       // An amount of exactly zero selects the overload with no amount; for example, cAmount 0
       // calls the three-argument InsLine and 12.5 calls the four-argument one.
       if (cAmount == 0)
        return InvoiceJoin_OnLine.InsLine(_iItemId, iBaseInvInternalKey, iInvInternalKey);
       else
        return InvoiceJoin_OnLine.InsLine(_iItemId, iBaseInvInternalKey, iInvInternalKey, cAmount);
     }
  }

   public class CInvJoinLine_OffLine : BCInvJoinLine
   {
     EZdb.CMdb _mdb;

     public CInvJoinLine_OffLine(EZCommon.BCDBInterface a_Mdb, short a_iItemId)
     {
       _mdb = a_Mdb.mdb;
       _iItemId = a_iItemId;
     }

     public override bool Insert()
     {
       EZResMgr.CInvoiceJoin_OffLine InvoiceJoin_OffLine = new EZResMgr.CInvoiceJoin_OffLine(_mdb, _iItemId);
       if (cAmount == 0)
         return InvoiceJoin_OffLine.InsLine(_iItemId, iBaseInvInternalKey, iInvInternalKey);
       else
         return InvoiceJoin_OffLine.InsLine(_iItemId, iBaseInvInternalKey, iInvInternalKey, cAmount);
     }
   }

  /// <summary>
  /// Adds no members, so it behaves exactly like EZBrain.Invoice.CPrevReciept.
  /// </summary>
  public class CPrevReciept : EZBrain.Invoice.CPrevReciept
  {
  }
}
