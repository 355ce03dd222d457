namespace EZCommon
{
    /// <summary>
    /// What a line refers to; the payment kinds share the tender ids (3 credit card, 10 coupons,
    /// 11 meal allowance: CData and CRptZ2 name tenders 10 and 11 so). The files come from several
    /// versions, so one kind stands under several names; names of the same kind share a value.
    /// </summary>
    public enum eRefType_t
    {
        Undefined = 0,
        eRefType_None = 0,
        Reservation = 1,
        Res = 1,
        reservation_line = 1,
        GeneralTransaction = 2,
        CreditCard = 3,
        Room = 4,
        ResRoom = 4,
        ReservationRoom = 4,
        Add = 5,
        ReservationExtra = 5,
        DayExtra = 6,
        MonthlyPayment = 7,
        reservation_monthly_payment = 7,
        ReservationTC = 8,
        GeneralTransaction2 = 9,
        Coupons = 10,
        MimushRes = 11,
        MimushResLink = 12,
        MimushAddLink = 13,
        FixCarRent = 14,
        FixSrvcRent = 15,
        PropertyExtraCharge = 16,
        PropertyExtraChargeByDate = 17,
        PropertyExtraChargeByLastDate = 18,
        PropertyExtraChargeByDays = 19,
        RecurringExtraCharge = 20,
        eRefType_FromPayment = 21,
        eRefType_ToPayment = 22,
        ResLineRoomFree999 = 999,
        ResLineFree9999 = 9999
    }
}
