namespace EZCommon
{
    /// <summary>
    /// How the installation reaches its data. The files come from several versions, so one mode
    /// stands under several names; names of the same mode share a value.
    /// </summary>
    public enum AppMode
    {
        // A single installation that keeps its own database.
        Local = 0,
        Single = 0,
        WithDB = 0,
        // A client that writes through the central web service.
        WebApp = 1,
        WebService = 1,
        WEBSERVICE = 1,
        // Connected to the central server.
        OnLine = 2,
        Online = 2,
        ONLINE_t = 2,
        // Working off line, replicating later.
        OffLine = 3,
        eOffline = 3,
        // The central server itself.
        SERVER = 4,
        eServer = 4,
        // A local database replicated to the server.
        Repl = 5,
        // A client of a local server on the same network.
        Local_Client = 6,
        Lan = 7,
        // Documents produced in a batch, without a screen.
        Batch_Proccess = 8,
        // A client that replicates to the server.
        Client = 9,
        eAppMode_OnlineClient = 9,
        // A demonstration installation.
        Demo = 10,
        // The head office's manager.
        eAppMode_Manager = 11
    }
}
