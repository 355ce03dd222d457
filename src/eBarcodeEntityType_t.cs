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
        Res = 4,
        ResRoom = 5
    }
}
