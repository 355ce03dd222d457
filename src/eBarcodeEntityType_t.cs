namespace GarveZo
{
    /// <summary>
    /// Numbering starts at 1, so default(eBarcodeEntityType_t) is 0 and matches no member.
    /// </summary>
    public enum eBarcodeEntityType_t
    {
        Room = 1,
        Extra = 2,
        Coupon = 3,
        // A coupon line's reservation (room) is keyed as the room it paid for.
        Res = 1,
        ResRoom = 1
    }
}
