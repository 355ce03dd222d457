namespace EZCommon
{
    /// <summary>
    /// The kind of an order line (Orders/Reservations.iLineType); 0 is a reservation.
    /// </summary>
    public enum eOrderLineType_t
    {
        Reservation = 0,
        MainLine = 0,
        Rooms = 1,
        eApp = 2
    }
}
