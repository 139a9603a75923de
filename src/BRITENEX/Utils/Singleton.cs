using UnityEngine;

namespace BRITENEX.Utils
{
    /// <summary>
    /// Base of the managers that live once in the program. Instance returns the live one, finding it
    /// in the scene or creating it on a new GameObject, so subclasses that hide Awake still work.
    /// </summary>
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T _instance;

        // Teardown code checks Instance against null, so none is made again while the app quits.
        private static int _quitFrame = -1;

        static Singleton()
        {
            Application.quitting += () => _quitFrame = Time.frameCount;
        }

        public static T Instance
        {
            get
            {
                if (_instance == null && Time.frameCount != _quitFrame)
                {
                    _instance = FindObjectOfType<T>();
                    if (_instance == null)
                    {
                        _instance = new GameObject(typeof(T).Name).AddComponent<T>();
                    }
                }

                return _instance;
            }
        }

        protected virtual void Awake()
        {
            if (_instance == null)
            {
                _instance = this as T;
            }
        }
    }
}
