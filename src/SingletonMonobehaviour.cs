using UnityEngine;

namespace Falcon
{
    /// <summary>
    /// Base of a scene component that exists at most once. Instance finds the active one in the
    /// scene and keeps it until it is destroyed; it is null when there is none.
    /// </summary>
    public abstract class SingletonMonobehaviour<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T instance;

        /// <summary>
        /// The active instance, or null when the scene has none.
        /// </summary>
        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<T>();
                }
                return instance;
            }
        }
    }
}
