/*
 * Keeps one loaded prefab per name from Resources under "space/" and clones it on request; the
 * pool survives scene loads. A name that cannot be loaded maps to an empty object tagged "Empty",
 * so callers get a clone either way.
 */
using System.Collections.Generic;
using UnityEngine;

public class ResourcePool : MonoBehaviour {
    public static ResourcePool instance = null;
    GameObject resources;
    Dictionary<string, GameObject> pool = new Dictionary<string, GameObject>();

	void Awake () {
        // The first instance becomes the shared one; later copies destroy their own object.
        if (instance == null)
            instance = this;
        else
            Destroy(gameObject);
        DontDestroyOnLoad(gameObject);
	}
	
	void Start () {
        resources = new GameObject("Resources");
        resources.SetActive(false);
	}

    public void Add(string resourceName) {
        if (!pool.ContainsKey(resourceName)) {
            var resource = Resources.Load("space/" + resourceName, typeof(GameObject));
            if (!resource) {
                // A failed load caches a placeholder tagged "Empty", so it is not retried and
                // Instantiate still returns an object; like the pool, it outlives scene loads.
                resource = new GameObject("_ResourceCantLoad");
                DontDestroyOnLoad(resource);
                ((GameObject)resource).tag = "Empty";
                Debug.LogWarning("Cannot load: " + resourceName);
            }

            pool.Add(resourceName, (GameObject)resource);
            return;
        }
    }

    public GameObject Instantiate(string resourceName, Transform parent) {
        if (pool.ContainsKey(resourceName)) {
            // This calls the UnityEngine.Object overload that takes a GameObject, not this string
            // method.
            return Instantiate(pool[resourceName], parent);
        }

        // Loads and caches the name on its first request.
        Add(resourceName);
        return Instantiate(pool[resourceName], parent);
    }
}
