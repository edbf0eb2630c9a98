/*
 * Keeps a list of spawned instances for each prefab name; prefabs are registered by name from the
 * inspector array in Awake. GetObject reuses the first inactive instance of that name, or
 * instantiates and records a new one, then activates it. Release only deactivates, and that
 * inactive state is what marks an instance as free for reuse. Nothing here destroys instances or
 * removes them from the lists, so each list only grows.
 */
using System.Collections.Generic;
using UnityEngine;
using Alpha;

public partial class ObjectPoolManager : Singleton<ObjectPoolManager>
{
    [SerializeField]
    private GameObject[] objects;
    private Dictionary<string, GameObject> dicObjects = new Dictionary<string, GameObject>();
    private Dictionary<string, List<GameObject>> pool = new Dictionary<string, List<GameObject>>();

    public Transform myTransform
    {
        get;
        private set;
    }
    
    private void Awake()
    {
        myTransform = this.transform;
        for (int a = 0; a < objects.Length; a++)
        {
            // Dictionary.Add throws on a repeated key, so every prefab in the array needs a
            // distinct name.
            dicObjects.Add(objects[a].name, objects[a]);
        }
    }

    GameObject NewObject(string name)
    {
        if (!dicObjects.ContainsKey(name))
        {
            Debug.LogError("No has item : " + name);
            return null;
        }

        GameObject obj = Instantiate(dicObjects[name]) as GameObject;

        if(pool.ContainsKey(name))
        {
            pool[name].Add(obj);
        }
        else
        {
            pool.Add(name, new List<GameObject>() { obj });
        }
        return obj;
    }

    public GameObject GetObject(string name)
    {
        GameObject obj = null;
        if(pool.ContainsKey(name))
        {
            for(int a = 0; a < pool[name].Count; a++)
            {
                // activeSelf ignores parent state, so an instance counts as free only when it has
                // itself been deactivated.
                if(!pool[name][a].activeSelf)
                {
                    obj = pool[name][a];
                    break;
                }
            }
        }
        if(obj == null)
        {
            obj = NewObject(name);
        }

        obj.SetActive(true);

        return obj;
    }

    public T GetObject<T>(string name) where T : class
    {
        GameObject obj = GetObject(name);
        
        T result = obj.GetComponent<T>();
        if (result == null)
        {
            Debug.LogError(name + " Component is NULL!");
            return default(T);
        }

        return result;
    }

    public void Release(GameObject gameObject)
    {
        gameObject.SetActive(false);
    }
}
