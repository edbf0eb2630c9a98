using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Instances of one prefab. A released instance is reused before a new one is made.
/// </summary>
public class ObjectPool
{
    private GameObject prefab;
    private Stack<GameObject> freeObjects = new Stack<GameObject>();

    public ObjectPool(GameObject prefab)
    {
        this.prefab = prefab;
    }

    public GameObject GetObject()
    {
        if (freeObjects.Count > 0)
        {
            return freeObjects.Pop();
        }
        return Object.Instantiate(prefab);
    }

    /// <summary>
    /// Deactivates the object and keeps it for the next GetObject.
    /// </summary>
    public void Release(GameObject g)
    {
        g.SetActive(false);
        freeObjects.Push(g);
    }
}
