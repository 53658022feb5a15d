using System.Collections.Generic;
using UnityEngine;

namespace Pool
{
    /// <summary>
    /// A board object that is handed out from its prefab's pool and given back instead of being
    /// destroyed.
    /// </summary>
    public class PooledObject : MonoBehaviour
    {
        private Stack<PooledObject> pool;

        public T GetPooledInstance<T>() where T : PooledObject
        {
            if (pool == null)
            {
                pool = new Stack<PooledObject>();
            }

            PooledObject instance;
            if (pool.Count > 0)
            {
                instance = pool.Pop();
                instance.gameObject.SetActive(true);
            }
            else
            {
                instance = Instantiate(this);
                instance.pool = pool;
            }

            return (T) instance;
        }

        public void ReturnToPool()
        {
            gameObject.SetActive(false);
            pool.Push(this);
        }
    }
}
