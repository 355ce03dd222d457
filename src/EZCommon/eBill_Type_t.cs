namespace EZCommon
{
    /// <summary>
    /// What an order's bill covers. The default (0) is the whole order, rooms with their extras:
    /// invoice and RoomExtraInclude are that one bill's names from two versions, and Other its
    /// name on a bill over several orders of a client.
    /// </summary>
    public enum eBill_Type_t
    {
        RoomExtraInclude = 0,
        invoice = 0,
        Other = 0,
        BankInit = 1,
        bill,
        ExtraByClient,
        ExtraOnly,
        FromAgentOrder,
        receipt,
        RoomExtraSeparated
    }
}
