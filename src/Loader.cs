/*
 * Spawns the ResourcePool and GameManager prefabs at scene start, but only when their static
 * instances do not exist yet.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Loader : MonoBehaviour
{
    public GameObject gameManager, resourcePool;


    private void Awake()
    {
        if (ResourcePool.instance == null)
        {
            GameObject.Instantiate(resourcePool);
        }
        if (GameManager.instance == null)
        {
            GameObject.Instantiate(gameManager);
        }
    }
}
