/*
 * Tracks corpses that sit on tilemap cells and dissolve once something walks off them. A corpse
 * joins the shared activeCorpses list and subscribes to move, teleport, lava-death and reset
 * messages. It does this through Spawn, or, if it was placed in the scene, on its first LateUpdate
 * using the cell under its position. When a player or enemy leaves its cell, RemoveCorpse drops it
 * from the list, announces CorpseVanished and starts the dissolve animation.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;

public class CorpseController : MonoBehaviour
{
    public Vector3Int tilePosition;
    /// <summary>
    /// Set by the first RemoveCorpse so later messages, such as a move and a teleport from the same
    /// cell, do not remove, announce or animate the corpse twice.
    /// </summary>
    bool destroyFlag = false;

    /// <summary>
    /// Sent to the material's _Threshold every LateUpdate after clamping, so 1.4 is sent as 1 and
    /// -0.2 as 0.
    /// </summary>
    public float dissolveAmount = 0f;

    public static List<CorpseController> activeCorpses;
    public static int NextCorpseUID = 0;
    public int uid;

    [SerializeField]
    AudioClip bridgeDissolveSound;
    
    SpriteRenderer the_renderer;
    Animator the_animator;

    bool initialized = false;

    private void LateUpdate()
    {
        // Spawn calls Init and sets initialized itself, so this branch runs only for corpses that
        // were not spawned.
        if (!initialized)
        {
            Init(GameManager.instance.tilemap.WorldToCell(transform.position));
            initialized = true;
        }
        the_renderer.materials[0].SetFloat("_Threshold", Mathf.Clamp(dissolveAmount, 0f, 1f));
    }

    void Init(Vector3Int _tilePosition)
    {
        MessageHub.StartListening(MessageType.PlayerMoved, OnPlayerMoved, MethodPriority.Filter);
        MessageHub.StartListening(MessageType.EnemyMoved, OnEnemyMoved, MethodPriority.Filter);
        MessageHub.StartListening(MessageType.LevelBeingReset, OnLevelBeingReset);
        MessageHub.StartListening(MessageType.PlayerDiedByWalkingIntoLava, OnPlayerDiedByWalkingIntoLava, MethodPriority.Filter);

        MessageHub.StartListening(MessageType.PlayerTeleported, OnPlayerTeleported, MethodPriority.Filter);

        tilePosition = _tilePosition;

        the_animator = GetComponent<Animator>();
        the_renderer = GetComponent<SpriteRenderer>();

        destroyFlag = false;
        // activeCorpses is created by the GameManager's first init, which runs in its Awake and so
        // before a scene-placed corpse's first LateUpdate, and again on each level load and in
        // Spawn.
        activeCorpses.Add(this);
        uid = NextCorpseUID;

        initialized = true;

        MessageHub.PushQueue(new Message(MessageType.CorpseSpawned, this));
    }

    private void OnPlayerTeleported(Message obj)
    {
        PlayerMoveData data = (PlayerMoveData)obj.data;
        // Only a departure counts: the mover must start on this cell and end elsewhere, so a
        // teleport back onto the same cell keeps the corpse.
        if (data.ogPos == tilePosition && data.targetPos != tilePosition)
        {
            RemoveCorpse();
        }
    }

    private void OnPlayerDiedByWalkingIntoLava(Message obj)
    {
        PlayerMoveData data = (PlayerMoveData)obj.data;
        if (data.ogPos == tilePosition && data.targetPos != tilePosition)
        {
            RemoveCorpse();
        }
    }

    

    private void OnLevelBeingReset(Message obj)
    {
        // A reset removes without a CorpseVanished message or sound, but the dissolve animation
        // still plays.
        RemoveCorpse(false);
    }

    private void OnEnemyMoved(Message obj)
    {
        EnemyMoveData data = (EnemyMoveData)obj.data;
        if (data.ogPos == tilePosition && data.targetPos != tilePosition)
        {
            RemoveCorpse();
        }
    }

    private void OnPlayerMoved(Message obj)
    {
        PlayerMoveData data = (PlayerMoveData)obj.data;
        if (data.ogPos == tilePosition && data.targetPos != tilePosition)
        {
            RemoveCorpse();
        }
    }

    /// <summary>
    /// RemoveCorpse only starts the dissolve animation, so the object remains until this destroys
    /// it.
    /// </summary>
    public void SpawnPointDestroyAnimFinished()
    {
        Destroy(gameObject);
    }

    void RemoveCorpse(bool pushMessage = true)
    {
        if (destroyFlag)
            return;

        destroyFlag = true;

        if (activeCorpses.Contains(this))
        {
            activeCorpses.Remove(this);
        }

        if (pushMessage)
        {
            MessageHub.PushQueue(new Message(MessageType.CorpseVanished, tilePosition));
        }

        // Only the move subscriptions are dropped, and a MessagingException is swallowed so the
        // animation below still starts.
        try
        {
            MessageHub.StopListening(MessageType.PlayerMoved, OnPlayerMoved);
            MessageHub.StopListening(MessageType.EnemyMoved, OnEnemyMoved);
        }
        catch (MessagingException)
        {
        }

        if (pushMessage)
            GameManager.instance.PlaySfx(bridgeDissolveSound);

        the_animator.Play("CorpseDissolveAnimation");
    }

    public static void Spawn(Vector3Int _tilePosition)
    {
        if (activeCorpses == null)
        {
            activeCorpses = new List<CorpseController>();
        }

        var prefab = Resources.Load("CorpseObject") as GameObject;
        GameObject obj = Instantiate(prefab);
        obj.transform.position = GameManager.instance.tilemap.CellToWorld(_tilePosition);
        var corpseController = obj.GetComponent<CorpseController>();
        corpseController.Init(_tilePosition);
        // The counter advances after Init, so this corpse's uid is the value before the increment.
        NextCorpseUID++;
    }
}
