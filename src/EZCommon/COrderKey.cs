namespace EZCommon
{
    /// <summary>
    /// An order of a business item: the key reports sum amounts under, equal by value.
    /// </summary>
    public class COrderKey
    {
        public short iItemId { get; set; }
        public int iOrderId { get; set; }

        public COrderKey()
        {
        }

        public COrderKey(short a_iItemId, int a_iOrderId)
        {
            iItemId = a_iItemId;
            iOrderId = a_iOrderId;
        }

        public override bool Equals(object obj)
        {
            COrderKey o = obj as COrderKey;
            return o != null && o.iItemId == iItemId && o.iOrderId == iOrderId;
        }

        public override int GetHashCode()
        {
            return iItemId * 397 ^ iOrderId;
        }
        public eOrderLineType_t eOrderLineType { get; set; }
    }
}
