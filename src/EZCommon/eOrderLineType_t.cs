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
        // The order's own lines: the receipt with details (frmInvoice.ddl_Change.cs) refills the order by it.
        eApp = 0
    }
}
