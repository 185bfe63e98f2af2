// Stand-in for the Unity engine: Animator (the last played state and the speed are kept; nothing animates).
namespace UnityEngine
{
    public sealed class Animator : Behaviour
    {
        public float speed = 1.0f;

        /// <summary>For the host: the state name last passed to Play, or null.</summary>
        public string playedState { get; private set; }

        public void Play(string stateName)
        {
            playedState = stateName;
        }
    }
}
