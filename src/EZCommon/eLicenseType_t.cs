namespace EZCommon
{
    /// <summary>
    /// The licence bits of an item (Items.iLicenseType), tested as masks; ResCalc is the 8 that
    /// SelectCreditCard tests as a number.
    /// </summary>
    public enum eLicenseType_t
    {
        eLicenseType_Deliveries = 1,
        Gold = 2,
        EzCredit = 4,
        eLicenseType_ResCalc = 8,
        eywHospitalityPlus_ChgId = 16,
        ResMgr = 32
    }
}
