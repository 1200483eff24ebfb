/*
 * Moves the throwable spawn point. It flies along a line of tiles, is redirected through portals,
 * is pulled back to the player, and dissolves when a wall rises or a corpse vanishes under it.
 * Shoot starts FlyToPosition, which waits for any running absorb, moves the sprite toward
 * currentTargetPosition, then snaps to the targeted tile. It either reports SpawnPointReachedTile
 * or calls Absorb on a wall, lava or target tile that has no corpse. A portal calls UpdateFlight
 * mid-flight to rewrite the target and the flight origin while that coroutine keeps running.
 * `state` governs the calls: UpdateFlight throws unless Flying, Absorb is ignored while Returning,
 * and DissolveRoutine acts only if the state is still Dissolving after its wait.
 */
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public enum SpawnPointState
{
    Idle,
    Flying,
    Picked,
    Dissolving,
    Returning,
    Dissolved,
}

/// <summary>
/// Payload of SpawnPointThrown: the tile held before the throw and the controller itself.
/// </summary>
public class SpawnPointThrowData
{
    public Vector3Int previousSpawnPointPosition;
    public SpawnPointController spawnPoint;

    public SpawnPointThrowData(Vector3Int prevPos, SpawnPointController spwn)
    {
        previousSpawnPointPosition = prevPos;
        spawnPoint = spwn;
    }
}

public class SpawnPointController : MonoBehaviour
{
    /// <summary>
    /// Seconds DissolveRoutine waits after the Vanish animation before it respawns or dissolves the
    /// spawn point.
    /// </summary>
    public float dissolveTime = 3f;
    /// <summary>
    /// Still read by AbsorbToPlayer as the fraction of the remaining distance covered each frame.
    /// </summary>
    [System.Obsolete]
    public float flyLerpT = .05f;

    /// <summary>
    /// Bounds for the flight speed clamp in FlyToPosition; each flight starts at the maximum.
    /// </summary>
    public const float maxFlySpeed = 9;
    public const float minFlySpeed = 3;

    /// <summary>
    /// World distance at which flying and absorbing stop moving and snap to the target.
    /// </summary>
    public float distToSnapToTile = .2f;

    public Vector3Int tilePosition;
    public SpawnPointState state;

    [SerializeField]
    AudioClip slimeLandAudio;
    [SerializeField]
    AudioClip slimeAbsorbAudio;
    [SerializeField]
    AudioClip slimeShootAudio;

    SpriteRenderer the_renderer;
    int defaultSortingOrder;
    Animator the_animator;

    public bool hasStartPos;
    /// <summary>
    /// Set only through SetOGPos and restored to tilePosition on a level reset.
    /// </summary>
    public Vector3Int startPos;

    Coroutine dissolveRoutine, absorbRoutine;

    /// <summary>
    /// Tile where the current flight ends. UpdateFlight replaces it when a portal redirects the
    /// flight.
    /// </summary>
    Vector3Int currentTargetedTilePosition;
    /// <summary>
    /// Tile the current flight started from; after a portal this is the exit tile. Portals compare
    /// it to their own tile to ignore outgoing flights.
    /// </summary>
    Vector3Int ogOfFlightPosition;
    bool waitForCorpseDissolve;
    Vector3 currentTargetPosition;
    Vector3 currentVelocity;

    /// <summary>
    /// Tiles the throw may still cover. UpdateFlight lowers it after a portal, and FlyToPosition
    /// compares it with the distance flown and divides the speed factor by it.
    /// </summary>
    int currMaxFlyDistance;

    /// <summary>
    /// Tile names the spawn point cannot stay on. TileIsValidTarget also rejects any name that
    /// starts with "Lava".
    /// </summary>
    List<string> nonTargetTileNames = new List<string> { "Wall", "Lava", "Target", "schwarze_wand_tile", "schwarze_wand_tile_mit_rand" };

    public void SetOGPos(Vector3Int pos)
    {
        hasStartPos = true;
        startPos = pos;
    }

    public bool isNotDissolving() {
        return !(state == SpawnPointState.Dissolving);
    }

    public Vector3Int originOfFlightPosition { get => ogOfFlightPosition; }

    void Awake()
    {
        the_renderer = GetComponent<SpriteRenderer>();
        defaultSortingOrder = the_renderer.sortingOrder;
        the_animator = GetComponent<Animator>();

        // Derives the starting tile from the placed world position. The listeners registered below
        // are removed again in OnDestroy.
        tilePosition = GameManager.instance.tilemap.WorldToCell(transform.position);
        waitForCorpseDissolve = false;

        MessageHub.StartListening(MessageType.CorpseVanished, OnCorpseVanished);
        MessageHub.StartListening(MessageType.WallActivated, OnWallActivated);
        MessageHub.StartListening(MessageType.SpawnPointThrowCancelled, OnSpawnPointThrowCancelled);
        MessageHub.StartListening(MessageType.LevelReinitialized, OnLevelReinitialized);
        MessageHub.StartListening(MessageType.SpawnPointStartedInPlayerLocation, OnStartAtPlayerLocation);
        MessageHub.StartListening(MessageType.SpawnPointStartedInNonPlayerLocation, OnStartAtNonPlayerLocation);
        MessageHub.StartListening(MessageType.LevelBeingReset, OnLevelBeingReset);
    }

    void OnLevelBeingReset(Message obj)
    {
        // Stops any flight, absorb or dissolve. The sprite goes to the level's start point and the
        // tile goes to startPos.
        StopAllCoroutines();
        transform.position = GameManager.instance.tilemap.CellToWorld(GameManager.instance.startPoint.tilePosition);
        tilePosition = startPos;
    }

    void OnStartAtNonPlayerLocation(Message obj)
    {
        var p = (Vector3Int)obj.data;

        tilePosition = p;
        transform.position = GameManager.instance.tilemap.CellToWorld(p);
    }

    void OnStartAtPlayerLocation(Message obj)
    {
        tilePosition = (Vector3Int)obj.data;
        // Only the tile comes from the message; the sprite is put on the start point.
        transform.position = GameManager.instance.tilemap.CellToWorld(GameManager.instance.startPoint.tilePosition);
    }

    void OnLevelReinitialized(Message obj)
    {
        state = SpawnPointState.Idle;
        the_renderer.sortingOrder = defaultSortingOrder;
        the_animator.Play("Idle");
    }

    void OnSpawnPointThrowCancelled(Message obj)
    {
    }

    void OnWallActivated(Message obj)
    {
        var wallObj = (WallObject)obj.data;

        // A wall raised on the spawn point's tile dissolves it at that tile's world position.
        if (wallObj.tilemapPosition == tilePosition) {

            DissolveSpawnPoint(GameManager.instance.tilemap.CellToWorld(tilePosition));

        }
    }

    void OnCorpseVanished(Message obj)
    {
        var corpseTile = (Vector3Int)obj.data;

        if (corpseTile == tilePosition)
        {
            waitForCorpseDissolve = true;
            DissolveSpawnPoint(GameManager.instance.tilemap.CellToWorld(tilePosition));
        }
    }

    void OnDestroy()
    {
        StopAllCoroutines();

        try
        {
            MessageHub.StopListening(MessageType.CorpseVanished, OnCorpseVanished);
            MessageHub.StopListening(MessageType.WallActivated, OnWallActivated);
            MessageHub.StopListening(MessageType.SpawnPointThrowCancelled, OnSpawnPointThrowCancelled);
            MessageHub.StopListening(MessageType.LevelReinitialized, OnLevelReinitialized);
            MessageHub.StopListening(MessageType.SpawnPointStartedInPlayerLocation, OnStartAtPlayerLocation);
            MessageHub.StopListening(MessageType.SpawnPointStartedInNonPlayerLocation, OnStartAtNonPlayerLocation);
            MessageHub.StopListening(MessageType.LevelBeingReset, OnLevelBeingReset);
        }
        catch (MessagingException)
        {
            // yes, yes this can happen
        }
    }

    /// <summary>
    /// Called by a portal when the spawn point enters it. The throw allowance is shortened by the
    /// tiles already flown, and the flight is continued from the exit tile in the same direction.
    /// Example: with origin (0,0), an allowance of 5, input portal (2,0) and exit (10,3), distToHit
    /// = 2, remainingDist = 4 and the new allowance is 3. Tiles (10,3) to (13,3) are then tested,
    /// and the target becomes the last reachable one.
    /// </summary>
    public void UpdateFlight(Vector3Int inputPortalPosition, Vector3Int exitPortalPosition)
    {
        if (state != SpawnPointState.Flying)
            throw new System.Exception("Tried to update flight while spawn point is not flying. Not a valid action");

        // The direction is the sign of each component of the vector to the old target, so a
        // diagonal throw gives ±1 on both x and y. If the sprite already sits on the target, the
        // direction is zero and every step tests the exit tile.
        var tileDistanceToTraverse = GameManager.instance.tilemap.CellToWorld(currentTargetedTilePosition) - transform.position;
        var portalLandTileWorldPos = GameManager.instance.tilemap.CellToWorld(exitPortalPosition);
        var tileDiff = tileDistanceToTraverse.normalized;

        var tileSize = GameManager.instance.tilemap.cellSize;
        var tileDir = new Vector3(Mathf.Abs(tileDiff.x) > 0 ? Mathf.Sign(tileDiff.x) : 0, Mathf.Abs(tileDiff.y) > 0 ? Mathf.Sign(tileDiff.y) : 0, Mathf.Abs(tileDiff.z) > 0 ? Mathf.Sign(tileDiff.z) : 0);
        // One tile in the flight direction, scaled by the cell size.
        var tileStep = new Vector3(tileDir.x * tileSize.x, tileDir.y * tileSize.y, tileDir.z * tileSize.z);

        // Tiles flown so far, measured as the larger of the x and y differences, so a diagonal
        // step counts as one.
        var distToHit = Mathf.Max(Mathf.Abs(inputPortalPosition.x - ogOfFlightPosition.x), Mathf.Abs(inputPortalPosition.y - ogOfFlightPosition.y));


        var remainingDist = currMaxFlyDistance - distToHit + 1;

        currMaxFlyDistance = remainingDist - 1;

        var tilesToFly = 0;
        // Step 0 is the exit tile itself. If the exit tile is not walkable, the loop breaks with
        // tilesToFly still 0, and the flight ends on the exit tile.
        for (int i = 0; i < remainingDist; i++)
        {
            var explorationPos = portalLandTileWorldPos + tileStep * i;
            var tpos = GameManager.instance.tilemap.WorldToCell(explorationPos);
            var isDiagonal = false;

            if (Mathf.Abs(tileDir.x) + Mathf.Abs(tileDir.y) >= 2)
                isDiagonal = true;

            // diagonal
            bool xSideBlocked = false;
            bool ySideBlocked = false;
            // A diagonal step is also stopped when both orthogonal tiles behind it are blocked, so
            // the spawn point cannot squeeze between two corners.
            if (isDiagonal)
            {
                var tileXBehindCurrent = tpos - new Vector3Int((int)tileDir.x, 0, 0);
                var tileYBehindCurrent = tpos - new Vector3Int(0, (int)tileDir.y, 0);

                if (!GameManager.IsTileWalkable(tileXBehindCurrent))
                    xSideBlocked = true;

                if (!GameManager.IsTileWalkable(tileYBehindCurrent))
                    ySideBlocked = true;
            }

            if (!GameManager.IsTileWalkable(tpos) || (xSideBlocked && ySideBlocked))
                break;

            tilesToFly = i;
        }

        currentTargetPosition = portalLandTileWorldPos + tileStep * tilesToFly;
        currentTargetedTilePosition = GameManager.instance.tilemap.WorldToCell(currentTargetPosition);
        // The sprite jumps to the exit tile. FlyToPosition, still running, then flies from there
        // toward the new currentTargetPosition.
        transform.position = portalLandTileWorldPos;

        ogOfFlightPosition = exitPortalPosition;
    }

    /// <summary>
    /// Does nothing while already Returning. Otherwise it starts the pull toward the player tile
    /// and records the current tile as origin and the player tile as target.
    /// </summary>
    public void Absorb(Vector3Int plrPos)
    {
        if (state == SpawnPointState.Returning) return;

        absorbRoutine = StartCoroutine(AbsorbToPlayer(GameManager.instance.tilemap.CellToWorld(plrPos), plrPos));
        ogOfFlightPosition = tilePosition;
        currentTargetedTilePosition = plrPos;
        state = SpawnPointState.Returning;
    }

    public void Shoot(Vector3Int position, Vector3Int ogPos, bool startAbsorbRoutine, int throwDist)
    {
        if (state == SpawnPointState.Dissolved || state == SpawnPointState.Dissolving)
            the_animator.Play("Idle");

        state = SpawnPointState.Flying;

        // When asked to, any running absorb is restarted toward ogPos. FlyToPosition then waits
        // for it to finish before flying. Absorb sets the state to Returning and overwrites the
        // flight fields, which the lines after it set again.
        if (startAbsorbRoutine)
        {
            if (absorbRoutine != null) StopCoroutine(absorbRoutine);
            Absorb(ogPos);
        }

        currMaxFlyDistance = throwDist;

        currentTargetedTilePosition = position;
        ogOfFlightPosition = ogPos;
        currentTargetPosition = GameManager.instance.tilemap.CellToWorld(currentTargetedTilePosition);

        StartCoroutine(FlyToPosition(GameManager.instance.tilemap.CellToWorld(ogOfFlightPosition)));
    }

    /// <summary>
    /// Each frame the sprite covers the flyLerpT fraction of the remaining distance until within
    /// distToSnapToTile. It then snaps, becomes Idle and pushes SpawnPointReturned, which portals
    /// and the spawn-point switch listen for.
    /// </summary>
    IEnumerator AbsorbToPlayer(Vector3 plrPos, Vector3Int tilePos)
    {
        GameManager.instance.PlaySfx(slimeAbsorbAudio);
        while (Vector3.Distance(transform.position, plrPos) > distToSnapToTile)
        {
            transform.position = Vector3.Lerp(transform.position, plrPos, flyLerpT);
            yield return null;
        }
        transform.position = plrPos;
        tilePosition = tilePos;
        absorbRoutine = null;
        state = SpawnPointState.Idle;
        MessageHub.PushQueue(new Message(MessageType.SpawnPointReturned, this));
    }

    /// <summary>
    /// Linear remap without clamping; for example, Remap(1.5, 3, 0, 0, 1) = (1.5 − 3) / (0 − 3) × 1
    /// = 0.5.
    /// </summary>
    float Remap(float value, float from1, float to1, float from2, float to2)
    {
        return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
    }

    IEnumerator FlyToPosition(Vector3 ogPos)
    {
        if (absorbRoutine != null)
            yield return absorbRoutine;

        // Sent before tilePosition changes, so the message carries the tile the spawn point is
        // leaving.
        MessageHub.PushQueue(new Message(MessageType.SpawnPointThrown, new SpawnPointThrowData(tilePosition, this)));
        the_renderer.sortingOrder = 99;

        float currFlySpeed = maxFlySpeed;
        state = SpawnPointState.Flying;
        // The animator is switched off so the scale set in the loop below is not overridden; it is
        // switched back on after landing.
        the_animator.enabled = false;

        GameManager.instance.PlaySfx(slimeShootAudio);

        while (Vector3.Distance(transform.position, currentTargetPosition) > distToSnapToTile)
        {
            var inverseDeltaTime = 1f / Time.deltaTime;
            transform.position += (currentTargetPosition - transform.position).normalized * currFlySpeed * Time.deltaTime;
            // The speed is multiplied by (1/deltaTime)² divided by the allowance and kept between
            // minFlySpeed and maxFlySpeed. At 60 frames per second with an allowance of 5, the
            // factor is 60 / 5 × 60 = 720, so the speed stays at maxFlySpeed.
            currFlySpeed = Mathf.Clamp(currFlySpeed * (inverseDeltaTime / currMaxFlyDistance * inverseDeltaTime), minFlySpeed, maxFlySpeed);

            // Scale grows from 0 at three units from the target to 1 on arrival; further than
            // three units away the value is negative.
            float t = Remap(Vector3.Distance(transform.position, currentTargetPosition), 3, 0, 0, 1);

            transform.localScale = new Vector3(t, t, 1);

            yield return null;
        }
        transform.localScale = Vector3.one;
        the_animator.enabled = true;
        the_renderer.sortingOrder = defaultSortingOrder;

        Vector3Int distFlown = currentTargetedTilePosition - ogOfFlightPosition;
        var tileDistanceFlown = Mathf.Max(Mathf.Abs(distFlown.x), Mathf.Abs(distFlown.y));

        // Covering fewer tiles than the allowance means the flight was cut short, which is
        // reported as hitting a wall.
        if (tileDistanceFlown < currMaxFlyDistance)
            MessageHub.PushQueue(new Message(MessageType.SpawnPointThrownAgainstWall, this));

        //snap transform
        tilePosition = currentTargetedTilePosition;
        var targetTile = GameManager.instance.tilemap.GetTile(tilePosition);
        transform.position = GameManager.instance.tilemap.CellToWorld(tilePosition);

        state = SpawnPointState.Idle;

        // A tile that is not a valid target is accepted only when an active corpse lies on it.
        // Otherwise the spawn point is pulled back to the player.
        if (!TileIsValidTarget(targetTile)
                && CorpseController.activeCorpses.FirstOrDefault(cc => cc.tilePosition == tilePosition) == null)
        {
            Absorb(GameManager.instance.playerPosition);
            MessageHub.PushQueue(new Message(MessageType.SpawnPointFellInLavaAndIsReturning, this));
        }
        else
        {
            GameManager.instance.PlaySfx(slimeLandAudio);
            MessageHub.PushQueue(new Message(MessageType.SpawnPointReachedTile, this));
        }
    }

    bool TileIsValidTarget(TileBase targetTile)
    {
        if (nonTargetTileNames.Contains(targetTile.name))
            return false;

        if (targetTile.name.StartsWith("Lava"))
            return false;

        return true;
    }

    public void DissolveSpawnPoint(Vector3 particlePos)
    {
        dissolveRoutine = StartCoroutine(DissolveRoutine(particlePos));
    }

    /// <summary>
    /// Plays Vanish, then waits dissolveTime. If another call changed the state during the wait,
    /// nothing is done. If the player is alive, the spawn point reappears on the player's tile as
    /// Idle; otherwise it becomes Dissolved.
    /// </summary>
    IEnumerator DissolveRoutine(Vector3 trg)
    {
        the_animator.Play("Vanish");
        state = SpawnPointState.Dissolving;

        yield return new WaitForSeconds(dissolveTime);

        if (GameManager.instance.player.state == PlayerController.PlayerStates.Alive && state == SpawnPointState.Dissolving)
        {
            // respawn
            tilePosition = GameManager.instance.playerPosition;
            transform.position = GameManager.instance.tilemap.CellToWorld(tilePosition);
            state = SpawnPointState.Idle;
            the_animator.Play("Idle");
        }
        else if (state == SpawnPointState.Dissolving)
        {
            state = SpawnPointState.Dissolved;
        }

        dissolveRoutine = null;
    }
}
