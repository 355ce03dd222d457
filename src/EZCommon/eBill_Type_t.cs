namespace EZCommon
{
    public enum eBill_Type_t
    {
        BankInit,
        bill,
        ExtraByClient,
        ExtraOnly,
        FromAgentOrder,
        invoice,
        Other,
        receipt,
        RoomExtraInclude,
        RoomExtraSeparated
    }
}
