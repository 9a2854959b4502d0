namespace DM2WebLib
{
    public class Constants
    {
        // {0} host, {1} port of the content preview service.
        public const string CONTENT_PREVIEW_SERVICE_URL_BASE_FORMAT = "http://{0}:{1}/CvContentPreviewGenApp";
        // {2} the call mode's name.
        public const string CONTENT_PREVIEW_SERVICE_URL_FORMAT = CONTENT_PREVIEW_SERVICE_URL_BASE_FORMAT + "/{2}";
    }
}
