namespace DM2WebLib
{
    /// <summary>
    /// The kind of server CvNetworkClient connects to; it chooses the ping address.
    /// </summary>
    public enum NetworkClientType { None, Analytics, WebServer, CvContentPreview }

    /// <summary>
    /// How CvNetworkClient reaches a client: directly or through a firewall tunnel.
    /// </summary>
    public enum CvNetworkConnectionOption { Direct, Tunnel }

    public enum CALLMODE { WEBMODE, SERVICEMODE }

    /// <summary>
    /// How the content extractor service is called; each mode has its own address.
    /// </summary>
    public enum ExtractorServiceCallMode { Rest, RestDoAnalysis, RestGetAnalysisResult }

    /// <summary>
    /// Which edge operation monitor log path dmConf reads.
    /// </summary>
    public enum EOMLogPathType { Customized, IndexDirectory, LogFiles }
}
