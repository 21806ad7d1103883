/*
 * Once at Start, instantiates each listed prefab as a child of this object, at the prefab's own
 * position and rotation.
 */
using UnityEngine;

public class ParticleSystemSpawner : MonoBehaviour
{
    public GameObject[] particleSystems;

    // Use this for initialization
    void Start()
    {
        for (int i = 0; i < particleSystems.Length; i++)
        {
            Instantiate(particleSystems[i], particleSystems[i].transform.position, particleSystems[i].transform.rotation, transform);
        }
    }
}
