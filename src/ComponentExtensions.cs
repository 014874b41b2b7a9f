using UnityEngine;

namespace LyricSpeaker
{
    public static class ComponentExtensions
    {
        /// <summary>
        /// The component of type T on the same game object, added if there is none.
        /// </summary>
        public static T GetOrAddComponent<T>(this Component component) where T : Component
        {
            var result = component.GetComponent<T>();
            return result != null ? result : component.gameObject.AddComponent<T>();
        }
    }
}
