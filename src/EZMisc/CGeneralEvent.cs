namespace EZMisc
{
    /// <summary>
    /// Events a screen sends to the program that hosts it (show a report, print a document...).
    /// </summary>
    public class CGeneralEvent
    {
        public delegate void GeneralEventHandler(string sEvent, string sArgs);

        public event GeneralEventHandler OnGeneralEvent;

        public void RaiseEvent(string sEvent, string sArgs)
        {
            if (OnGeneralEvent != null)
                OnGeneralEvent(sEvent, sArgs);
        }
    }
}
