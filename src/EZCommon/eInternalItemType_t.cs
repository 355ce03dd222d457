namespace EZCommon
{
    /// <summary>
    /// The kind part of an item's key (item~kind~id), as the item list's barcodes number them.
    /// </summary>
    public enum eInternalItemType_t
    {
        Room = 1,
        Extra = 2,
        Coupon = 3
    }
}
