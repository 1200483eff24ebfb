/*
 * Base for grid objects that react to movement messages. Init records the object's tilemap cell
 * and subscribes four handlers, which are empty here and are overridden by subclasses.
 */
using UnityEngine;
using UnityEngine.Tilemaps;
public class TileUpdater : MonoBehaviour
{
    public Vector3Int tilemapPosition;
    public virtual void Init()
    {
        // The cell is computed once, from the object's position at the time Init runs.
        tilemapPosition = GameManager.instance.tilemap.WorldToCell(transform.position);
        MessageHub.StartListening(MessageType.PlayerMoved, OnPlayerMoved);
        MessageHub.StartListening(MessageType.EnemyMoved, OnEnemyMoved);
        MessageHub.StartListening(MessageType.SpawnPointFlyingOverTile, OnSpawnPointFlewOver);
        MessageHub.StartListening(MessageType.EnemyTeleported, OnEnemyTeleported);
    }

    protected virtual void OnEnemyTeleported(Message msg)
    {
    }

    protected virtual void OnPlayerMoved(Message msg)
    {
    }

    protected virtual void OnEnemyMoved(Message msg)
    {
    }

    protected virtual void OnSpawnPointFlewOver(Message msg)
    {

    }

}
