using EZdb;

namespace EZCommon
{
    /// <summary>
    /// A row joining an order (iLeftId) of a line kind (eJoinType) to one of its cards (iRightId,
    /// the card's place in the order's list, from 1; sText, the card's text): OrderCreditCards.
    /// </summary>
    public class CtblJoinLine
    {
        private CDBInterface _db;

        public CtblJoinLine(CDBInterface a_db)
        {
            _db = a_db;
        }

        public int eJoinType { get; set; }
        public int iItemId { get; set; }
        public int iLeftId { get; set; }
        public int iRightId { get; set; }
        public string sText { get; set; }

        /// <summary>
        /// Writes the row, replacing the card at that place.
        /// </summary>
        public void InsUpd()
        {
            _db.mdb.Execute("INSERT OR REPLACE INTO OrderCreditCards (iItemId, iOrderId, iLineType, iCardIndex, sCard, bActive) VALUES (@p0, @p1, @p2, @p3, @p4, 1)",
                iItemId, iLeftId, eJoinType, iRightId, sText);
        }

        /// <summary>
        /// The join type of an order's line kind: the kind itself.
        /// </summary>
        public static int LineToJoin(eOrderLineType_t eLineType)
        {
            return (int)eLineType;
        }
    }
}
