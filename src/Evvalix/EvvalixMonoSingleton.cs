/*
 * Base for MonoBehaviours that must exist only once. Instance returns the cached component,
 * otherwise finds one in the scene, and otherwise creates a new GameObject that carries it.
 */
namespace Evvalix
{
    using UnityEngine;

    /// <summary>
    /// Mono单例类，基类
    /// </summary>
    public class EvvalixMonoSingleton<T> : MonoBehaviour where T : Component
    {
        /// <summary>
        /// 是否为全局实例通过DontDestroyOnLoad，能够在不同场景中使用索引，true是
        /// </summary>
        public bool isGlobal = true;
        
        private static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType(typeof(T)) as T;

                    //未找到，则新建对象
                    if (instance == null)
                    {
                        //create new obj
                        GameObject obj = new GameObject();
                        instance = obj.AddComponent<T>();
                    }
                }

                return instance;
            }
        }

        protected virtual void Awake()
        {
            //是否为全局物体，跳场景不删除
            if (isGlobal)
            {
                DontDestroyOnLoad(this);
            }

            // Reading Instance here caches the first object found, so a later copy whose Awake
            // sees a different instance destroys its own GameObject.
            if (Instance != this)
            {
                //本类非第1个实例，删除
                Destroy(gameObject);
            }
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnDestroy()
        {
            // Clearing the cache makes the next Instance access search for the component, or
            // create it, again. A destroyed duplicate leaves the cached instance in place.
            if (instance == this)
            {
                instance = null;
            }
        }
    }
}
