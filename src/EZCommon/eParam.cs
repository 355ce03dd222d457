namespace EZCommon
{
    /// <summary>
    /// Names of item parameters (Params.sName is the member's name).
    /// </summary>
    public enum eParam
    {
        iHPIndex,
        bRptZCoupons,
        bRptZMimush,
        sEZCredit_TermId,
        sEZCredit_TermPwd,
        iDefaultInPriceMeal_1,
        iDefaultInPriceMeal_2,
        iDefaultInPriceMeal_3,
        iDefaultInPriceMeal_3_Friday,
        cDefaultInPriceMealValue_1,
        cDefaultInPriceMealValue_2,
        cDefaultInPriceMealValue_3,
        cDefaultInPriceMealValue_3_Friday
    }
}
