using UnityEngine;

/// <summary>
/// Sits on the lives panel and shoots a slime out of it when the player respawns.
/// </summary>
public class ShootSlime : MonoBehaviour
{
    [SerializeField] private GameObject respawnParticleSystemPrefab;

    public void SpawnRespawnParticleSystem(Vector3 position)
    {
        GameObject particles = Instantiate(respawnParticleSystemPrefab, position, Quaternion.identity);
        particles.GetComponent<ParticleSystem>().Play();
    }
}
