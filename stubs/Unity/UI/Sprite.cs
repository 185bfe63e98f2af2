// Stand-in for the Unity engine: Sprite, a named image asset that UI images show.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        /// <summary>Stand-in only: a sprite is known by its name, which is what the host prints.</summary>
        public Sprite(string name)
        {
            this.name = name;
        }
    }
}
