namespace EZCommon
{
    /// <summary>
    /// How the revenue report shows coupon and meal-allowance lines.
    /// </summary>
    public enum eIncludeCouponsAndMimushim_t
    {
        CouponsAndMimushimSeparately = 0
    }
}
