/*
 * Spawns a prefab at the cannon's position each time more than spawnInterval seconds have passed
 * since the last spawn, alternating between two prefabs.
 */
using UnityEngine;

namespace JalneNix.Entities
{
public class AmorphousPhiCannon : MonoBehaviour
{

    [SerializeField]
    private float spawnInterval = 5f;

    [SerializeField]
    private GameObject amorphousEpsilonPrefab;

    [SerializeField]
    private GameObject amorphousMuPrefab;

    private int spawnCount = 0;
    private float lastSpawnTime;

    void Start()
    {
        lastSpawnTime = Time.time;
    }

    void Update()
    {
        if(Time.time - lastSpawnTime > spawnInterval)
        {
            lastSpawnTime = Time.time;
            // Even counts, including the first spawn, give the Mu prefab with the cannon's
            // rotation; odd counts give Epsilon with no rotation.
            if(spawnCount % 2 == 0)
            {
                Instantiate(amorphousMuPrefab,transform.position,transform.rotation);
            }
            else
            {
                Instantiate(amorphousEpsilonPrefab, transform.position, Quaternion.identity);
            }
            spawnCount++;
        }
    }
}
}
