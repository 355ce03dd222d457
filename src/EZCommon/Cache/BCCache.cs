/*
 * Groups three in-memory caches under BCCache, whose properties have no initial value and stay
 * null until a caller assigns them. COrdersCache answers a bxOrders for an item, order and line
 * id, and is marked with a start time. CResLinesCache is marked by the same three ids.
 * CAddsCache's MarkDirty_Orders takes those ids along with the order's start, status, client, paid
 * flag, room status, flag and agent.
 */
namespace EZCommon.Cache
{
    /// <summary>
    /// The business data the session keeps in memory, handed to the data classes with the
    /// database (CDBInterface).
    /// </summary>
    public class BCCache
    {
        public CAddsCache AddsMnged { get; set; }
        public COrdersCache Orders { get; set; }
        public CResLinesCache ResLines { get; set; }
    }

    public class COrdersCache
    {
        public bxOrders Get(int iItemId, int iOrderId, int iLineId)
        {
            throw new System.NotImplementedException();
        }

        public void MarkDirty(int iItemId, int iOrderId, int iLineId, System.DateTime dtStart)
        {
            throw new System.NotImplementedException();
        }
    }

    public class CResLinesCache
    {
        public void MarkDirty(int iItemId, int iOrderId, int iLineId)
        {
            throw new System.NotImplementedException();
        }
    }

    public class CAddsCache
    {
        public void MarkDirty_Orders(int iItemId, int iOrderId, int iLineId, System.DateTime dtStart, int iStatus, int iClientId, bool bPaid, int iRoomStatus, int iFlag, int iAgentId)
        {
            throw new System.NotImplementedException();
        }
    }
}
