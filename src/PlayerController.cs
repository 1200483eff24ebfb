/*
 * Turns touch and mouse input into tile moves for the player and reports each outcome as a queued
 * MessageHub message. Update lets input through only while the player is Alive, no move animation
 * runs, no enemy moves and the companion is neither flying nor returning. ReadPointer then reads a
 * press as an aim drag if it started on the player's tile, otherwise as a swipe or a tap, and
 * hands off to Throw, Move or WalkTo. Move tests the target for a wall, an enemy, lava, the goal
 * and a portal, in that order, and starts the matching animation. The handlers registered in Awake
 * take the animation and game messages back and set the position and state.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// One step of the player from ogPos to targetPos.
/// </summary>
public class PlayerMoveData
{
    public PlayerController player;
    /// <summary>
    /// ogPos is the tile before the step; on a wall message the player is still on it and targetPos
    /// is only the tile that was tried.
    /// </summary>
    public Vector3Int ogPos, targetPos;

    public PlayerMoveData(PlayerController _player, Vector3Int _og, Vector3Int _trg)
    {
        player = _player;
        ogPos = _og;
        targetPos = _trg;
    }
}

/// <summary>
/// The aim of a throw: dir is one of 8 directions, length whole tiles, actualDir the raw drag.
/// </summary>
public class PlayerTakeAimData
{
    public PlayerController player;
    /// <summary>
    /// Each component is -1, 0 or 1, and dir is zero when length is 0.
    /// </summary>
    public Vector3Int dir;
    public int length;
    public Vector2 actualDir;

    public PlayerTakeAimData(PlayerController _player, Vector3Int _dir, int _length, Vector2 _actualDir)
    {
        player = _player;
        dir = _dir;
        length = _length;
        actualDir = _actualDir;
    }
}

/// <summary>
/// Reads touches and the mouse and moves the player on the tilemap: a swipe moves one tile, a drag
/// from the player aims and throws the companion, a tap on another tile walks there.
/// </summary>
public class PlayerController : MonoBehaviour
{
    /// <summary>
    /// Alive takes input; Locked holds it while paused, after a win and during a reset; Suspended
    /// is out of play, dead or eaten, until a respawn or a reset.
    /// </summary>
    public enum PlayerStates { Alive, Locked, Suspended }

    public Vector3Int playerPos;
    public PlayerStates state;
    /// <summary>
    /// Move lowers this on lava, and a respawn needs lives &gt;= 0, so with 3 the player comes back
    /// at 2, 1 and 0, and the fourth lava death loses the level.
    /// </summary>
    [SerializeField] public int lives = 3;
    public float respawnTime = 1f;
    [SerializeField] int maxThrowDistance = 3;
    /// <summary>
    /// A swipe needs a drag of this many tiles divided by the swipe sensitivity.
    /// </summary>
    [SerializeField] float swipeDistance = 10f;

    public BlonkAnimation BlonkAnimation { get; private set; }

    /// <summary>
    /// Restored into lives on a level reset.
    /// </summary>
    int startLives;
    /// <summary>
    /// Set by PlayerMoveAnimationStateUpdated; while true, Update reads no input and takes no path
    /// step.
    /// </summary>
    bool moveAnimationRunning;
    /// <summary>
    /// World position of the tile the current move starts from; lerp offsets are added to it.
    /// </summary>
    Vector3 moveStartPosition;
    /// <summary>
    /// Remaining tiles of a tap walk, one taken per Update when no animation runs; null when not
    /// walking.
    /// </summary>
    List<Vector3Int> walkPath;

    /// <summary>
    /// dragging lasts from press to release; swiped makes sure one drag moves at most one tile.
    /// </summary>
    bool dragging, aiming, swiped;
    Vector3 dragStart, lastPointer;
    Vector3Int aimDir;
    int aimLength;

    void Awake()
    {
        BlonkAnimation = GetComponentInChildren<BlonkAnimation>();
        playerPos = GameManager.instance.tilemap.WorldToCell(transform.position);
        startLives = lives;

        MessageHub.StartListening(MessageType.PlayerMoveAnimationStateUpdated, OnMoveAnimationStateUpdated);
        MessageHub.StartListening(MessageType.LerpPlayerPosition, OnLerpPlayerPosition);
        MessageHub.StartListening(MessageType.PlayerDiedInLavaAnimationFinished, OnDiedInLavaAnimationFinished);
        MessageHub.StartListening(MessageType.SquishyMovingIntoEnemyFinish, OnEaten);
        MessageHub.StartListening(MessageType.EnemyMovingAndEatingSquishy, OnEaten);
        MessageHub.StartListening(MessageType.GamePaused, OnGamePaused);
        MessageHub.StartListening(MessageType.GameUnpaused, OnGameUnpaused);
        MessageHub.StartListening(MessageType.LevelWon, OnLevelWon);
        // Filter priority: the lives are back before the lives bar redraws.
        MessageHub.StartListening(MessageType.LevelBeingReset, OnLevelBeingReset, MethodPriority.Filter);
        MessageHub.StartListening(MessageType.LevelReinitialized, OnLevelReinitialized);
    }

    void Start()
    {
        MessageHub.PushQueue(new Message(MessageType.PlayerObjectLoaded, this));
    }

    void Update()
    {
        if (state != PlayerStates.Alive)
        {
            // Any walk in progress is dropped, and so is its target marker.
            StopWalking();
            return;
        }
        SpawnPointController companion = GameManager.instance.theSpawnPoint;
        if (moveAnimationRunning || EnemyController.AreEnemiesMoving
            || (companion != null && (companion.state == SpawnPointState.Flying || companion.state == SpawnPointState.Returning)))
        {
            return;
        }

        ReadPointer();

        // A new press in ReadPointer calls StopWalking first, so a press cancels a walk before it
        // takes another step.
        if (walkPath != null && !moveAnimationRunning)
        {
            StepAlongPath();
        }
    }

    void ReadPointer()
    {
        bool began = false;
        bool held = false;
        // Touch takes precedence; the mouse is read on its release frame too, so held turns false
        // there. With neither, began and held stay false, so an open drag ends at the last known
        // pointer.
        if (Input.touchCount > 0)
        {
            Touch touch = Input.GetTouch(0);
            began = touch.phase == TouchPhase.Began;
            held = touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled;
            lastPointer = Camera.main.ScreenToWorldPoint(touch.position);
        }
        else if (Input.GetMouseButton(0) || Input.GetMouseButtonUp(0))
        {
            began = Input.GetMouseButtonDown(0);
            held = Input.GetMouseButton(0);
            lastPointer = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        }
        // z is cleared so the drag is a flat 2D offset.
        lastPointer.z = 0;

        if (began)
        {
            StopWalking();
            dragging = true;
            dragStart = lastPointer;
            aiming = GameManager.instance.tilemap.WorldToCell(lastPointer) == playerPos;
            swiped = false;
            aimDir = Vector3Int.zero;
            aimLength = 0;
        }
        if (!dragging)
        {
            return;
        }

        Vector2 drag = lastPointer - dragStart;
        if (aiming)
        {
            UpdateAim(drag);
        }
        else if (!swiped && drag.magnitude > swipeDistance / GameManager.instance.playerData.swipeSensitivity)
        {
            swiped = true;
            // The larger axis wins and a tie goes vertical: a drag of (3, -4) steps (0, -1).
            Vector3Int step = Mathf.Abs(drag.x) > Mathf.Abs(drag.y) ? new Vector3Int((int)Mathf.Sign(drag.x), 0, 0) : new Vector3Int(0, (int)Mathf.Sign(drag.y), 0);
            Move(playerPos + step);
        }

        // A release throws if the aim has a length, cancels an aim of length 0, and otherwise
        // walks to the release tile, not the press tile, unless the drag already swiped.
        if (!held)
        {
            dragging = false;
            Vector3Int releasedOn = GameManager.instance.tilemap.WorldToCell(lastPointer);
            if (aiming && aimLength > 0)
            {
                Throw();
            }
            else if (aiming)
            {
                MessageHub.PushQueue(new Message(MessageType.SpawnPointThrowCancelled, this));
            }
            else if (!swiped && releasedOn != playerPos)
            {
                WalkTo(releasedOn);
            }
        }
    }

    /// <summary>
    /// Snaps the drag to one of 8 directions; the length is the drag in whole tiles.
    /// </summary>
    void UpdateAim(Vector2 drag)
    {
        // A drag of (2.6, 1.2) gives the larger axis 2.6, rounded to 3, and maxThrowDistance caps
        // it.
        int length = Mathf.Min(maxThrowDistance, Mathf.RoundToInt(Mathf.Max(Mathf.Abs(drag.x), Mathf.Abs(drag.y))));
        Vector3Int dir = Vector3Int.zero;
        if (length > 0)
        {
            // The angle is rounded to a multiple of 45 degrees: (2.6, 1.2) is about 25 degrees,
            // rounds to 45, and cos and sin round to dir (1, 1).
            float angle = Mathf.Round(Mathf.Atan2(drag.y, drag.x) / (Mathf.PI / 4)) * (Mathf.PI / 4);
            dir = new Vector3Int(Mathf.RoundToInt(Mathf.Cos(angle)), Mathf.RoundToInt(Mathf.Sin(angle)), 0);
        }
        // Sent only on a change, not every frame of the drag.
        if (dir != aimDir || length != aimLength)
        {
            aimDir = dir;
            aimLength = length;
            MessageHub.PushQueue(new Message(MessageType.SpawnPointThrowDirectionUpdated, new PlayerTakeAimData(this, dir, length, drag)));
        }
    }

    /// <summary>
    /// The companion lands on the farthest tile along the aim before the first tile it can't
    /// enter; a diagonal step is blocked when both side tiles are.
    /// </summary>
    void Throw()
    {
        Vector3Int landing = playerPos;
        // If the first tile is blocked the landing stays on the player's own tile.
        for (int i = 1; i <= aimLength; i++)
        {
            Vector3Int next = playerPos + aimDir * i;
            if (!GameManager.IsTileWalkable(next))
                break;
            if (aimDir.x != 0 && aimDir.y != 0
                && !GameManager.IsTileWalkable(next - new Vector3Int(aimDir.x, 0, 0))
                && !GameManager.IsTileWalkable(next - new Vector3Int(0, aimDir.y, 0)))
                break;
            landing = next;
        }
        SpawnPointController companion = GameManager.instance.theSpawnPoint;
        companion.Shoot(landing, playerPos, companion.tilePosition != playerPos, aimLength);
    }

    void WalkTo(Vector3Int target)
    {
        List<Vector3Int> path;
        // If A* finds no path the tap does nothing.
        if (GameManager.instance.FindPathByAStar(playerPos, target, out path))
        {
            walkPath = path;
            GameManager.instance.SetWalkSequenceTarget(target);
        }
    }

    void StepAlongPath()
    {
        Vector3Int next = walkPath[0];
        walkPath.RemoveAt(0);
        Vector3Int step = next - playerPos;
        // An entry that is not one orthogonal step from the current tile ends the walk instead of
        // jumping.
        if (Mathf.Abs(step.x) + Mathf.Abs(step.y) != 1)
        {
            StopWalking();
            return;
        }
        Move(next);
        // Move may already have set walkPath to null through StopWalking.
        if (walkPath != null && walkPath.Count == 0)
        {
            StopWalking();
        }
    }

    void StopWalking()
    {
        if (walkPath == null)
            return;
        walkPath = null;
        GameManager.instance.DeactivateWalkSequenceTarget();
    }

    void Move(Vector3Int target)
    {
        Vector3Int og = playerPos;
        Vector3Int step = target - og;
        // A horizontal part wins, and a zero step falls through to DOWN.
        Direction dir = step.x > 0 ? Direction.RIGHT : step.x < 0 ? Direction.LEFT : step.y > 0 ? Direction.UP : Direction.DOWN;
        Tilemap tilemap = GameManager.instance.tilemap;
        TileBase tile = tilemap.GetTile(target);

        if (tile == null || !GameManager.IsTileWalkable(target))
        {
            StopWalking();
            MessageHub.PushQueue(new Message(MessageType.PlayerWalkedAgainstWall, new PlayerMoveData(this, og, target)));
            return;
        }

        EnemyController enemy = EnemyController.activeEnemies.FirstOrDefault(e => e.currentTilePosition == target);
        moveStartPosition = tilemap.CellToWorld(og);
        if (enemy != null)
        {
            // Suspended at once; the enemy's finish message then reaches OnEaten.
            state = PlayerStates.Suspended;
            BlonkAnimation.ExecuteMoveIntoEnemy(dir);
            MessageHub.PushQueue(new Message(MessageType.SquishyMovingIntoEnemyStart, enemy.enemyAnimation));
            return;
        }

        // A corpse on the tile makes lava safe; the corpse spawned here covers this tile for later
        // steps.
        if (GameManager.instance.IsTileLava(tile) && CorpseController.activeCorpses.FirstOrDefault(c => c.tilePosition == target) == null)
        {
            // The player is put on the lava tile at once, without a move animation.
            lives--;
            playerPos = target;
            transform.position = tilemap.CellToWorld(target);
            CorpseController.Spawn(target);
            MessageHub.PushQueue(new Message(MessageType.PlayerDiedByWalkingIntoLava, new PlayerMoveData(this, og, target)));
            state = PlayerStates.Suspended;
            return;
        }

        // playerPos changes now; the transform follows LerpPlayerPosition messages and snaps to
        // the tile when the animation ends.
        playerPos = target;
        GoalObject goal = FindObjectOfType<GoalObject>();
        if (goal != null && goal.tilemapPosition == target)
        {
            BlonkAnimation.ExecuteMoveIntoTarget(dir);
        }
        else if (PortalController.tilesWithPortals.Contains(target))
        {
            BlonkAnimation.ExecuteMoveIntoTeleporter(dir);
        }
        else
        {
            BlonkAnimation.ExecuteMove(dir);
        }
        MessageHub.PushQueue(new Message(MessageType.PlayerMoved, new PlayerMoveData(this, og, target)));
    }

    public void Teleport(Vector3Int pos)
    {
        Vector3Int og = playerPos;
        playerPos = pos;
        transform.position = GameManager.instance.tilemap.CellToWorld(pos);
        MessageHub.PushQueue(new Message(MessageType.PlayerTeleported, new PlayerMoveData(this, og, pos)));
    }

    void OnMoveAnimationStateUpdated(Message msg)
    {
        // Snaps to the exact tile unless the player is Suspended, which keeps its animated
        // position.
        moveAnimationRunning = (bool)msg.data;
        if (!moveAnimationRunning && state != PlayerStates.Suspended)
        {
            transform.position = GameManager.instance.tilemap.CellToWorld(playerPos);
        }
    }

    /// <summary>
    /// The data is the offset from the move's start.
    /// </summary>
    void OnLerpPlayerPosition(Message msg)
    {
        // The payload is a boxed Vector2, unboxed before it widens to Vector3.
        transform.position = moveStartPosition + (Vector3)(Vector2)msg.data;
    }

    /// <summary>
    /// The player comes back on the companion while lives are left and the companion lies still on
    /// a tile, Locked if a pause came while it was dead; otherwise the level is lost.
    /// </summary>
    void OnDiedInLavaAnimationFinished(Message msg)
    {
        SpawnPointController companion = GameManager.instance.theSpawnPoint;
        if (lives >= 0 && companion.state == SpawnPointState.Idle && GameManager.instance.tilemap.GetTile(companion.tilePosition) != null)
        {
            playerPos = companion.tilePosition;
            transform.position = GameManager.instance.tilemap.CellToWorld(playerPos);
            state = GameManager.instance.gameState == GameState.Paused ? PlayerStates.Locked : PlayerStates.Alive;
            MessageHub.PushQueue(new Message(MessageType.PlayerRespawned, this));
        }
        else
        {
            // Both messages are pushed, lost lives first.
            MessageHub.PushQueue(new Message(MessageType.PlayerLostAllLives, this));
            MessageHub.PushQueue(new Message(MessageType.LevelFailed, this));
        }
    }

    void OnEaten(Message msg)
    {
        state = PlayerStates.Suspended;
        MessageHub.PushQueue(new Message(MessageType.LevelFailed, this));
    }

    void OnGamePaused(Message msg)
    {
        // Suspended is left as it is, so unpausing never revives a dead or eaten player.
        if (state != PlayerStates.Suspended)
            state = PlayerStates.Locked;
    }

    void OnGameUnpaused(Message msg)
    {
        if (state != PlayerStates.Suspended)
            state = PlayerStates.Alive;
    }

    void OnLevelWon(Message msg)
    {
        state = PlayerStates.Locked;
    }

    void OnLevelBeingReset(Message msg)
    {
        lives = startLives;
        // Locked until LevelReinitialized sets Alive.
        state = PlayerStates.Locked;
        StopWalking();
    }

    void OnLevelReinitialized(Message msg)
    {
        state = PlayerStates.Alive;
    }
}
