// Stand-in for the Unity engine: UnityWebRequestAsyncOperation, what a coroutine yields to wait for a request.
namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        // Frames here run faster than the clock, so an answer would land on whatever frame it
        // happened to reach. Instead a request waits a fixed quarter second of game time, then for its
        // answer: it shows as loading for that long and is always answered after it.
        private const float Latency = 0.25f;

        private readonly UnityWebRequest _request;
        private readonly float _sent;

        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            _request = request;
            _sent = Time.time;
        }

        // Asked on the main thread while not done.
        protected override bool Poll()
        {
            if (Time.time - _sent < Latency)
            {
                return false;
            }
            _request.WaitForAnswer();
            return true;
        }
    }
}
