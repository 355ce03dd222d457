/*
 * Adds a commission, an order-line type, a tariff type and a card string to BCReservation.
 */
using EZCommon;
using EZBrain;

namespace EZResMgr
{
    public class CEditReservation : BCReservation
    {
        public decimal cCommission { get; set; }
        public eOrderLineType_t eLineType { get; set; }
        public eTariffType_t eTariffType { get; set; }
        public string sCCard { get; set; }
    }
}
