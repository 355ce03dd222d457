namespace EZMiscForms
{
    /// <summary>
    /// The invoices report's settings (header kind, items, database) for frmSimpleHtml.
    /// </summary>
    public class CXmlRpt_Invoices : BCXmlRptFactory
    {
    }
}
