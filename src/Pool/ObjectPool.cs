/*
 * Pools instances of one prefab for reuse. GetObject hands back the most recently returned
 * instance and reactivates it, or instantiates a new one under the pool and tells it its pool.
 * AddObject deactivates an object and stores it for reuse.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pool
{
    /// <summary>
    /// Keeps inactive instances of a single prefab for reuse. Create it through CreatePool so the
    /// prefab is set.
    /// </summary>
    public class ObjectPool : MonoBehaviour
    {
        PooledObject prefab;
        /// <summary>
        /// Used as a stack: items are taken from the end and appended to the end, so reuse is
        /// last-in first-out and no elements shift.
        /// </summary>
        readonly List<PooledObject> availableObjects = new List<PooledObject>();

        public static ObjectPool CreatePool(PooledObject prefab)
        {
            GameObject obj = new GameObject(prefab.name + " Pool");
            ObjectPool pool = obj.AddComponent<ObjectPool>();
            pool.prefab = prefab;
            return pool;
        }

        public PooledObject GetObject()
        {
            PooledObject instance;
            int lastAvailableIndex = availableObjects.Count - 1;
            if (lastAvailableIndex >= 0) 
            {
                instance = availableObjects[lastAvailableIndex];
                availableObjects.RemoveAt(lastAvailableIndex);
                instance.gameObject.SetActive(true);
            }
            else
            {
                // Runs only when the list is empty, and depends on the prefab that CreatePool set.
                instance = Instantiate(prefab);
                instance.transform.SetParent(transform, false);
                // Only fresh instances get Pool set here; reused instances keep the value from
                // when they were created.
                instance.Pool = this;
            }
            return instance;
        }
        
        public void AddObject(PooledObject obj)
        {
            obj.gameObject.SetActive(false);
            availableObjects.Add(obj);
        }
    }
}
