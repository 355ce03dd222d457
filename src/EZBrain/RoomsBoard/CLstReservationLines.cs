using System.Collections.Generic;

namespace EZBrain.RoomsBoard
{
    /// <summary>
    /// The reservation lines (Reservations.iLineId) a document is made for; empty means the whole order.
    /// </summary>
    public class CLstReservationLines
    {
        public List<int> lst { get; set; } = new List<int>();

        public int Count
        {
            get { return lst.Count; }
        }

        public bool IsInList(int iLineId)
        {
            return lst.Contains(iLineId);
        }
    }
}
