using CvDotNetCoreStub;

namespace DM2WebLib
{
    /// <summary>
    /// Holds constants related to registry
    /// </summary>
    public static class CVRegistryConstants
    {
        /// <summary>
        /// Section name passed where registry reads look up web search server settings.
        /// </summary>
        public static readonly string DM2WebSearchServerSection = "DM2WebSearchServer";
    }
}
