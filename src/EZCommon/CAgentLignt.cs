using System;

namespace EZCommon
{
    /// <summary>
    /// The agent stored for a business item (item parameters iAgentId, iAgentType, cAgentPercent,
    /// iAgentClientId; 0 when not set).
    /// </summary>
    public class CAgentLignt
    {
        public CAgentLignt(BCDBInterface a_DBInterface, short a_iItemId)
        {
            Func<string, decimal> param = sName =>
            {
                decimal c;
                decimal.TryParse(a_DBInterface.mdb.GetParam(a_iItemId, sName), out c);
                return c;
            };
            iAgentId = (int)param("iAgentId");
            eAgentType = (eAgentType_t)(int)param("iAgentType");
            cAgentPercent = param("cAgentPercent");
            iAgentClientId = (int)param("iAgentClientId");
        }
        public decimal cAgentPercent { get; set; }
        public eAgentType_t eAgentType { get; set; }
        public int iAgentClientId { get; set; }
        public int iAgentId { get; set; }
    }
}
