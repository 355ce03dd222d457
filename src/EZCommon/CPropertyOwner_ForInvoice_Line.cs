/*
 * Holds one property owner's amount to invoice as settable properties: its order, item, room,
 * description, and reference type and ids.
 */
namespace EZCommon
{
    public class CPropertyOwner_ForInvoice_Line
    {
        public decimal cValue { get; set; }
        public eRefType_t eRefType { get; set; }
        public short iItemId { get; set; }
        public int iItemInternalKey { get; set; }
        public int iOrderId { get; set; }
        public int iRefId { get; set; }
        public int iRefId2 { get; set; }
        public short iRoomId { get; set; }
        public string sDesc { get; set; }
    }
}
