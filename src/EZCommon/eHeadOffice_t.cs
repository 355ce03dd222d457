namespace EZCommon
{
    /// <summary>
    /// The kind of head office a business item is (Items.iHeadOfficeType; 0 none).
    /// </summary>
    public enum eHeadOffice_t
    {
        Portfolio = 1
    }
}
