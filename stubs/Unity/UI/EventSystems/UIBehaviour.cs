// Stand-in for the Unity engine: UIBehaviour, the base of the UI components.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        /// <summary>Whether the component is enabled on an active object.</summary>
        internal bool IsActive()
        {
            return this && enabled && gameObject.activeInHierarchy;
        }
    }
}
