namespace EZBrain
{
    /// <summary>
    /// What changed on an order's documents when its paid marks are brought up to date.
    /// </summary>
    public enum eResPaidMark_WhatChanged_t
    {
        eUpd = 0,
        eResPaidMark_WhatChanged_t_New_Invoice = 1,
        eResPaidMark_WhatChanged_t_CloseOut = 2
    }
}
