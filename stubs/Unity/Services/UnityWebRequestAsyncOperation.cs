// Stand-in for the Unity engine: UnityWebRequestAsyncOperation, what a coroutine yields to wait for a request.
namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        private readonly UnityWebRequest _request;

        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            _request = request;
        }

        // Asked on the main thread while not done: done once the request's answer (or failure) is in.
        protected override bool Poll()
        {
            return _request.Finished;
        }
    }
}
