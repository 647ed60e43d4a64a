using UnityEngine;

namespace Pool
{
    /// <summary>
    /// A component whose instances come from an ObjectPool of its prefab and go back there
    /// instead of being destroyed.
    /// </summary>
    public class PooledObject : MonoBehaviour
    {
        public ObjectPool Pool { get; set; }

        // Set on the prefab only; the pool object belongs to the scene, so a new scene makes a new
        // pool.
        private ObjectPool poolForPrefab;

        public T GetPooledInstance<T>() where T : PooledObject
        {
            if (!poolForPrefab)
            {
                poolForPrefab = ObjectPool.CreatePool(this);
            }
            return (T) poolForPrefab.GetObject();
        }

        public void ReturnToPool()
        {
            if (Pool)
            {
                Pool.AddObject(this);
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }
}
