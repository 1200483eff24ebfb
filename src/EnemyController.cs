/*
 * Moves enemies one tile per player move, walking in a straight line and reversing when blocked.
 * Every player move starts MoveRoutine on each enemy. CanMove commits the next cell to
 * currentTilePosition at once, and after a short pause the EnemyAnimation plays. Animation
 * messages reach all enemies and each acts only on its own animation: lerp messages move the
 * transform, and completion snaps it to the cell and broadcasts EnemyMoved for corpses. Once the
 * shared moving count reaches zero, one sound plays and AllEnemiesMoved is broadcast.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;

class EnemyMoveData
{
    public EnemyController enemy;
    public Vector3Int ogPos, targetPos;

    public EnemyMoveData(EnemyController _enemy, Vector3Int _og, Vector3Int _trg)
    {
        enemy = _enemy;
        ogPos = _og;
        targetPos = _trg;
    }
}

public class EnemyController : MonoBehaviour
{
    int _luid;

    /// <summary>
    /// Assigned by Init from the static counter, so after ResetLUID three Init calls give 0, 1 and
    /// 2.
    /// </summary>
    public int luid
    {
        get
        {
            return _luid;
        }
    }

    static int currentLUID = 0;

    public static void ResetLUID()
    {
        currentLUID = 0;
    }

    private const float timeToWaitBeforeMove = 0.3f;

    public Vector3Int startWalkDirection = new Vector3Int();
    private Vector3Int tilePositionBeforeMoving = new Vector3Int();

    public Vector3Int currentTilePosition = new Vector3Int();

    [SerializeField]
    AudioClip enemyMoveAudio;

    private Vector3Int startingPosition;

    public EnemyStates state;
    public static List<EnemyController> activeEnemies;
    /// <summary>
    /// This counter is shared by all enemies; it goes up once for each enemy that starts a move and
    /// down once for each finished move animation.
    /// </summary>
    static int numberOfEnemiesMoving = 0;
    /// <summary>
    /// Reads each enemy's state rather than the shared counter, and is false when the list is
    /// empty.
    /// </summary>
    public static bool AreEnemiesMoving
    {
        get
        {
            if (activeEnemies.Count == 0)
                return false;

            foreach (EnemyController enemy in activeEnemies)
            {
                if (enemy.state == EnemyStates.Moving)
                    return true;
            }
            return false;
        }
    }

    bool turnedAroundLastStep = false;

    private Vector3Int currentWalkDirection = Vector3Int.zero;

    public EnemyAnimation enemyAnimation
    {
        get;
        private set;
    }

    private void Awake()
    {
        // Each new enemy zeroes the shared counter, and activeEnemies must already exist because
        // it is added to without a null check.
        numberOfEnemiesMoving = 0;
        activeEnemies.Add(this);
        state = EnemyStates.Idle;
        enemyAnimation = GetComponentInChildren<EnemyAnimation>();
    }

    void OnDestroy()
    {
        activeEnemies.Remove(this);
    }

    public void Init()
    {
        _luid = currentLUID;
        currentLUID++;
    }

    // Use this for initialization
    void Start()
    {
        MessageHub.StartListening(MessageType.PlayerMoved, OnPlayerMoved);
        MessageHub.StartListening(MessageType.LevelBeingReset, OnLevelBeingReset);
        MessageHub.StartListening(MessageType.LerpEnemyPosition, OnLerpEnemyPosition);
        MessageHub.StartListening(MessageType.EnemyMoveAnimationComplete, OnEnemyMoveAnimationComplete);
        currentWalkDirection = startWalkDirection;
        // Converting to a cell and back snaps the enemy onto the cell's world position; that cell
        // is kept for level resets.
        currentTilePosition = GameManager.instance.tilemap.WorldToCell(gameObject.transform.position);
        gameObject.transform.position = GameManager.instance.tilemap.CellToWorld(currentTilePosition);
        startingPosition = currentTilePosition;
    }

    private void OnEnemyMoveAnimationComplete(Message obj)
    {
        EnemyAnimation anim = obj.data as EnemyAnimation;
        if (enemyAnimation.Equals(anim))
        {
            // The counter reaches zero only when the last moving enemy finishes: with two enemies
            // moving it goes 2 to 1, then 1 to 0, and only then are the sound and AllEnemiesMoved
            // sent.
            numberOfEnemiesMoving--;
            state = EnemyStates.Idle;
            gameObject.transform.position = GameManager.instance.tilemap.CellToWorld(currentTilePosition);
            GameManager.instance.messageHub.BroadcastImmediate(new Message(MessageType.EnemyMoved, new EnemyMoveData(this, tilePositionBeforeMoving, currentTilePosition)));
            if (numberOfEnemiesMoving == 0)
            {
                GameManager.instance.PlaySfx(enemyMoveAudio);
                GameManager.instance.messageHub.BroadcastImmediate(new Message(MessageType.AllEnemiesMoved, null));
            }
        }
    }

    private void OnLerpEnemyPosition(Message obj)
    {
        EnemyAnimation anim = obj.data as EnemyAnimation;
        if (enemyAnimation.Equals(anim))
        {
            gameObject.transform.position = enemyAnimation.moveTargetPosition;
        }
    }

    private void OnLevelBeingReset(Message obj)
    {
        // Restores direction, cell and position, but leaves state and the moving counter as they
        // are.
        currentWalkDirection = startWalkDirection;
        currentTilePosition = startingPosition;
        gameObject.transform.position = GameManager.instance.tilemap.CellToWorld(currentTilePosition);
    }

    private void OnPlayerMoved(Message msg)
    {
        StartCoroutine(MoveRoutine());
    }

    IEnumerator MoveRoutine()
    {
        // The counter and state change only when a move was found, so a stuck enemy never holds up
        // AllEnemiesMoved.
        if (CanMove())
        {
            numberOfEnemiesMoving++;
            state = EnemyStates.Moving;
            yield return new WaitForSeconds(timeToWaitBeforeMove);
            Vector2 dir = new Vector2(currentWalkDirection.x, currentWalkDirection.y);
            // The enemy has stepped onto the player's tile, so it plays the eating move instead of the
            // plain move.
            if (currentTilePosition == GameManager.instance.playerPosition)
            {
                MessageHub.PushQueue(new Message(MessageType.EnemyMovingAndEatingSquishy, null));
                enemyAnimation.ExecuteMoveAndEatSquishy(dir);
            }
            else
            {
                enemyAnimation.ExecuteMove(dir);
            }
        }
    }

    /// <summary>
    /// Changes the cell at once; the portal animation plays only if the cell actually differs.
    /// </summary>
    public void Teleport(Vector3Int newPos)
    {
        Vector3Int og = currentTilePosition;
        currentTilePosition = newPos;
        if (og != currentTilePosition)
        {
            Vector2 dir = new Vector2(currentWalkDirection.x, currentWalkDirection.y);
            enemyAnimation.ExecuteMoveIntoPortal(dir, og, currentTilePosition);
        }
    }

    List<string> blockingTiles = new List<string>()
    {
        "Lava",
        "Wall",
        "schwarze_wand_tile",
        "schwarze_wand_tile_mit_rand"
    };

    private bool nextTileNotWalkable(string nameToCheck)
    {
        if (blockingTiles.Contains(nameToCheck))
            return true;

        // Any tile name that begins with Lava blocks, not only the exact names in the list.
        if (nameToCheck.StartsWith("Lava"))
            return true;

        return false;
    }

    /// <summary>
    /// Tries the current direction and, if that is blocked, reverses and tries once more. For
    /// example, an enemy at (2,0) walking (1,0) with a wall at (3,0) turns to (-1,0) and moves to
    /// (1,0), with (2,0) kept as its start cell.
    /// </summary>
    private bool CanMove()
    {
        turnedAroundLastStep = false;
        TileBase tileWeWantToWalkOn = GameManager.instance.tilemap.GetTile(currentTilePosition + currentWalkDirection);
        bool canMove = true;

        var onCorpse = CorpseController.activeCorpses.FirstOrDefault(cc => cc.tilePosition == currentTilePosition + currentWalkDirection);

        // An empty cell or a wall object always blocks, while a blocking tile name blocks only
        // when no corpse lies on that cell.
        if (tileWeWantToWalkOn == null || (nextTileNotWalkable(tileWeWantToWalkOn.name) && onCorpse == null) || WallObject.IsWallAt(currentTilePosition + currentWalkDirection))
        {
            // The reversal is kept even if the second try also fails, so the next turn starts by
            // trying the opposite way.
            currentWalkDirection *= -1;
            turnedAroundLastStep = true;
            onCorpse = CorpseController.activeCorpses.FirstOrDefault(cc => cc.tilePosition == currentTilePosition + currentWalkDirection);
            tileWeWantToWalkOn = GameManager.instance.tilemap.GetTile(currentTilePosition + currentWalkDirection);
            if (tileWeWantToWalkOn == null || (nextTileNotWalkable(tileWeWantToWalkOn.name) && onCorpse == null) || WallObject.IsWallAt(currentTilePosition + currentWalkDirection))
            {
                canMove = false;
            }
        }
        Vector3Int _currentTilePositionBeforeMove = currentTilePosition;

        if (canMove)
        {
            currentTilePosition = currentTilePosition + currentWalkDirection;
            tilePositionBeforeMoving = _currentTilePositionBeforeMove;
            return true;
        }
        else
        {
            return false;
        }
    }
}
