/*
 * Records the start point's tile from its world position on Awake.
 */
using UnityEngine;

public class StartPointObject : MonoBehaviour
{
    public Vector3Int tilePosition;

    void Awake()
    {
        tilePosition = GameManager.instance.tilemap.WorldToCell(transform.position);
    }
}
