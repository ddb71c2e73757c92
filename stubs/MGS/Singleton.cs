// Stand-in for the maker's framework: a scene singleton that finds or creates its one instance.
using UnityEngine;

namespace MGS
{
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T s_Instance;

        /// <summary>
        /// The live instance: the cached one, else one found in the scene, else a new GameObject
        /// named after T. A destroyed instance compares equal to null, so it is looked up again.
        /// </summary>
        public static T Instance
        {
            get
            {
                if(s_Instance == null)
                {
                    s_Instance = FindObjectOfType<T>();
                    if(s_Instance == null)
                        s_Instance = new GameObject(typeof(T).Name).AddComponent<T>();
                }
                return s_Instance;
            }
        }
    }
}
