/*
 * Links two portal tiles so that the player, enemies and the flying spawn point entering one come
 * out at the partner tile. Movement and spawn-point events arrive as MessageHub messages. Enemies
 * are moved at once. The player is only marked when its move targets this tile, and is moved once
 * its move animation reports that it has stopped. A `used` flag, set on both partners, keeps a
 * redirected flight or a landing from being sent back through the partner; it is cleared when the
 * spawn point lands or returns.
 */
using System.Collections.Generic;
using UnityEngine;

public class PortalController : TileUpdater
{
    /// <summary>
    /// Der Teleportpartner
    /// </summary>
    [SerializeField]
    PortalController targetPortal;

    /// <summary>
    /// Positionen aller Tiles, die ein Teleporter sind.
    /// </summary>
    public static List<Vector3Int> tilesWithPortals;

    /// <summary>
    /// marks the portal as used while the spawn point passes through it
    /// </summary>
    bool used;

    Transform outerCircle;
    Transform innerCircle;

    /// <summary>
    /// Set when the player's move targets this tile. The teleport waits until the move animation
    /// reports that it has stopped.
    /// </summary>
    bool tpPlayerNext;

    /// <summary>
    /// Luids of enemies a portal has moved, shared by all portals so the partner tile does not send
    /// them straight back. Every portal's Init replaces it with an empty list.
    /// </summary>
    static List<int> enemiesTeleported;

    [SerializeField] AudioClip tpSound;

    /// <summary>
    /// Degrees per second about z; the opposite signs turn the two circles in opposite directions.
    /// </summary>
    float outerCircleRotationSpeed = -65;
    float innerCircleRotationSpeed = 65;

    /// <summary>
    /// Holt die beiden rotierenden Kreise des Portals.
    /// </summary>
    void Awake()
    {
        outerCircle = transform.GetChild(0);
        innerCircle = transform.GetChild(1);
    }

    protected override void OnPlayerMoved(Message msg)
    {
        PlayerMoveData d = (PlayerMoveData)msg.data;

        if (d.targetPos == tilemapPosition)
        {
            tpPlayerNext = true;
        }
    }

    protected override void OnEnemyMoved(Message msg)
    {
        EnemyMoveData d = (EnemyMoveData)msg.data;

        // Without this check, an enemy arriving on the partner tile would be teleported back at
        // once.
        if (enemiesTeleported.Contains(d.enemy.luid)) return;

        if (d.enemy.currentTilePosition == tilemapPosition)
        {
            d.enemy.Teleport(targetPortal.tilemapPosition);
            enemiesTeleported.Add(d.enemy.luid);
        }
    }

    /// <summary>
    /// Handles the spawn point flying over this portal. The flight is ignored if the player stands
    /// here, if this portal is used, or if the collider is not the spawn point. It is also ignored
    /// if the flight started from this tile, so the exit portal does not catch the outgoing flight,
    /// or if the spawn point is not Flying.
    /// </summary>
    void OnTriggerEnter2D(Collider2D collision)
    {
        if (GameManager.instance.playerPosition == tilemapPosition)
        {
            return;
        }

        if (used) return;

        if (collision.gameObject.tag != "SpawnPoint")
            return;

        SpawnPointController s = collision.gameObject.GetComponent<SpawnPointController>();

        if (s.originOfFlightPosition == tilemapPosition)
        {
            return;
        }

        if (s.state != SpawnPointState.Flying)
        {
            return;
        }

        // Both partners are marked used before the flight is redirected, so the partner's own
        // trigger and landing handler leave it alone.
        targetPortal.Use();
        Use();

        GameManager.instance.theSpawnPoint.UpdateFlight(tilemapPosition, targetPortal.tilemapPosition);
    }

    public override void Init()
    {
        base.Init();

        MessageHub.StartListening(MessageType.SpawnPointReachedTile, OnSpawnPointReachedTile);
        MessageHub.StartListening(MessageType.SpawnPointReturned, OnSpawnPointReturned);
        MessageHub.StartListening(MessageType.PlayerMoveAnimationStateUpdated, OnPlayerMoveAnimationStateUpdated);

        used = false;
        tpPlayerNext = false;

        // tilesWithPortals is only appended to here, so it must be created before Init runs.
        tilesWithPortals.Add(tilemapPosition);

        enemiesTeleported = new List<int>();
    }

    /// <summary>
    /// Removing the luid lets that enemy use a portal again on a later move.
    /// </summary>
    protected override void OnEnemyTeleported(Message obj)
    {
        var emd = (EnemyMoveData)obj.data;

        if (enemiesTeleported.Contains(emd.enemy.luid))
            enemiesTeleported.Remove(emd.enemy.luid);
    }

    void OnPlayerMoveAnimationStateUpdated(Message obj)
    {
        bool playerMoving = (bool)obj.data;
        // Teleporting only when playerMoving is false lets the player visibly arrive on the portal
        // first.
        if (tpPlayerNext && !playerMoving)
        {
            GameManager.instance.PlaySfx(tpSound);
            GameObject.FindObjectOfType<PlayerController>().Teleport(targetPortal.tilemapPosition);
            tpPlayerNext = false;
        }
    }

    void OnSpawnPointReturned(Message obj)
    {
        used = false;
    }

    void OnSpawnPointReachedTile(Message obj)
    {
        var s = (SpawnPointController)obj.data;

        // Only an unused portal moves the landed companion, and it marks the partner so the
        // partner does not send it back; the flag is cleared either way, so the next landing is
        // handled again.
        if (s.tilePosition == tilemapPosition && !used)
        {
            s.tilePosition = targetPortal.tilemapPosition;
            s.transform.position = GameManager.instance.tilemap.CellToWorld(s.tilePosition);
            targetPortal.Use();
        }
        used = false;
    }


    /// <summary>
    /// Called by the partner portal as well, so it can mark this side used.
    /// </summary>
    void Use()
    {
        used = true;
    }

    void Update()
    {
        outerCircle.Rotate(0, 0, outerCircleRotationSpeed * Time.deltaTime);
        innerCircle.Rotate(0, 0, innerCircleRotationSpeed * Time.deltaTime);
    }
}
