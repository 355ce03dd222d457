namespace EZMiscForms
{
    /// <summary>
    /// AllInvoices is 0, so BCXmlRptFactory.eRptHeader starts as AllInvoices.
    /// </summary>
    public enum eRptHeader_t
    {
        AllInvoices
    }
}
