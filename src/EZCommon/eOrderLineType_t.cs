namespace EZCommon
{
    /// <summary>
    /// The kind of an order's lines.
    /// </summary>
    public enum eOrderLineType_t
    {
        MainLine = 0,
        Reservation = 1,
        Rooms = 2,
        eApp = 3
    }
}
