using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Pools keyed by prefab name, filled from Resources. It tracks which pool each handed-out object
/// came from so Release can return it.
/// </summary>
public class ObjectPoolManager : Alpha.Singleton<ObjectPoolManager> 
{
	
	public const string CachePathResourcesRoot = "data/objects"; 
	
	Dictionary<string, ObjectPool> pools = new Dictionary<string, ObjectPool>();
	Dictionary<GameObject, ObjectPool> itemsInUse = new Dictionary<GameObject, ObjectPool>();

	public bool IsReady { get {return isReady; } }
	
	bool isReady;	

	/// <summary>
	/// Runs only once. Two prefabs with the same name under the path would throw on Add.
	/// </summary>
	public void Init()
	{
		if(isReady)
			return;
		
		GameObject[] gos = Resources.LoadAll<GameObject>(CachePathResourcesRoot);
		
		GameObject prefab;
		for(int i = 0 ; i < gos.Length ; ++i)
		{
			prefab = gos[i];
			pools.Add(prefab.name, new ObjectPool(prefab));
		}
		
		isReady = true;
	}
	
	/// <summary>
	/// Returns null for an unknown key. Dictionary.Add throws if the pool hands out an object that
	/// is still in use.
	/// </summary>
	public GameObject GetObject(string key)
	{
		ObjectPool pool;
		if(pools.TryGetValue(key, out pool))
		{
			GameObject g = pool.GetObject();
			itemsInUse.Add(g, pool);			
			return g;
		}
		
		return null;
	}

	/// <summary>
	/// Unlike GetObject(key), this activates the object. An unknown key throws here.
	/// </summary>
	public T GetObject<T>(string key)
	{
		GameObject gameObject = GetObject(key);
        gameObject.SetActive(true);
		return gameObject.GetComponent<T>();
	}


	/// <summary>
	/// Objects this manager didn't hand out, or null, are ignored.
	/// </summary>
	public void Release(GameObject g)
	{
        if (g != null)
        {
            if (itemsInUse.ContainsKey(g))
            {
                ObjectPool pool = itemsInUse[g];
                if (pool == null)
                {
                    Debug.Log(g.name);
                }
                pool.Release(g);
                itemsInUse.Remove(g);
            }
        }
    }

	public void ReleaseAll()
	{
		List<GameObject> keys = new List<GameObject>(itemsInUse.Keys);
		foreach(var key in keys)
		{
			itemsInUse[key].Release(key);
		}
		itemsInUse.Clear(); 
	}
}
