/*
 * Keeps one instance of a MonoBehaviour type T. Instance first looks for one in the scene and
 * otherwise creates a GameObject with T added; InstanceValidate checks the cache without creating
 * one.
 */
using UnityEngine;

namespace Alpha
{
	public class Singleton<T> : MonoBehaviour where T:MonoBehaviour
	{
		private static T instance = null;
		
		static public T Instance
		{
			get
			{
				if(instance == null)
				{
					instance = GameObject.FindObjectOfType<T>();
					if(instance == null)
					{
						string name = "[singleton]" + typeof(T).ToString();

						GameObject tempObj = new GameObject(name);

						instance = tempObj.AddComponent<T>();
					}
				}
				return instance;
			}
		}

        static public bool InstanceValidate { get { return instance != null; } }
	}
}
