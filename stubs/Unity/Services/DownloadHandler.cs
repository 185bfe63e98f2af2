// Stand-in for the Unity engine: DownloadHandler, the body a UnityWebRequest received.
namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        /// <summary>The response body as text ("" until the request is done, or when nothing came).</summary>
        public string text { get; internal set; } = "";
    }
}
