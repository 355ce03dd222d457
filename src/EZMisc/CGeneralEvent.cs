using System;

namespace EZMisc
{
    /// <summary>
    /// Events the screens raise to the program that hosts them (e.g. "btShowDeposit" with the
    /// deposit id): the host subscribes to Raised.
    /// </summary>
    public class CGeneralEvent
    {
        public event Action<string, string> Raised;
        public event Action<bool, bool> Shown;

        public void RaiseEvent(bool bShow, bool bError)
        {
            if (Shown != null) Shown(bShow, bError);
        }

        public void RaiseEvent(string sEvent, string sParams)
        {
            if (Raised != null)
                Raised(sEvent, sParams);
        }
    }
}
