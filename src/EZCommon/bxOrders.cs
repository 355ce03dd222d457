/*
 * A property bag of order fields with no logic: a paid flag, start date, agent, client, a flag and
 * two status numbers.
 */
using System;

namespace EZCommon
{
    public class bxOrders
    {
        public bool bPaid { get; set; }
        public DateTime dtStart { get; set; }
        public int iAgentId { get; set; }
        public int iClientId { get; set; }
        public int iFlag { get; set; }
        public int iRoomStatus { get; set; }
        public int iStatus { get; set; }
    }
}
