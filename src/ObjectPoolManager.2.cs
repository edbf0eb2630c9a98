using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Pools keyed by prefab name, filled from Resources by Init. ReleaseAll returns every object
/// tracked as in use to the pool it came from.
/// </summary>
public partial class ObjectPoolManager : Alpha.Singleton<ObjectPoolManager> 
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
