/*
 * A floor switch that lowers and raises its listed walls when the player or an enemy steps on its
 * tile, or the player respawns there. On PlayerObjectLoaded each switch takes the next number from
 * the static switchCount. That number picks the symbol sprites shared by its walls and its inner
 * sprite. Toggle changes nothing while an enemy or the player stands on one of its walls and plays
 * a block animation instead. Otherwise it flips `active`, lowers or raises every wall and pushes
 * SwitchToggled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SwitchObject : TileUpdater
{
    /// <summary>
    /// Counts switches as they load and gives each its switchID, which indexes the GameManager
    /// sprite arrays.
    /// </summary>
    public static int switchCount;
    /// <summary>
    /// When false, every wall gets the plain wallSprite and every switch gets inner sprite 0.
    /// </summary>
    public static bool SYMBOLS_ENABLED;

    [SerializeField]
    SpriteRenderer the_renderer;
    [SerializeField]
    Sprite switchActiveSprite;
    [SerializeField]
    Sprite switchNotActiveSprite;
    [SerializeField]
    SpriteRenderer innerSpriteRenderer;

    int switchID;

    /// <summary>
    /// Maps each listed wall to the sprite chosen for it in OnPlayerLoaded.
    /// </summary>
    Hashtable wallToSprite;

    [SerializeField]
    List<WallObject> wallsToDeactivate;

	protected bool active;

    /// <summary>
    /// Lets the first Toggle reapply the wall sprites; later toggles skip that step.
    /// </summary>
    bool hasToggled;


    void Awake()
    {
        active = false;
        MessageHub.StartListening(MessageType.PlayerObjectLoaded, OnPlayerLoaded);
        MessageHub.StartListening(MessageType.LevelBeingReset, OnLevelBeingReset);
        MessageHub.StartListening(MessageType.PlayerRespawned, OnPlayerRespawned);
    }

    protected virtual void OnPlayerRespawned(Message obj)
    {
        var plr = (PlayerController)obj.data;
        if (plr.playerPos == tilemapPosition)
            Toggle();
    }

    void OnLevelBeingReset(Message obj)
    {
        // Only the switch's own look is reset here; the walls restore themselves on the same
        // message.
        active = false;
        the_renderer.sprite = switchNotActiveSprite;
    }

    void OnPlayerLoaded(Message obj)
    {
        switchID = switchCount;
        hasToggled = false;
        switchCount++;

        wallToSprite = new Hashtable();

        // A wall whose tile is lava gets the lava variant of the symbol. A wall listed twice makes
        // Hashtable.Add throw.
        foreach (var wall in wallsToDeactivate)
        {
            var wallTile = GameManager.instance.tilemap.GetTile(wall.tilemapPosition);

            if (SYMBOLS_ENABLED)
            {
                if (GameManager.instance.IsTileLava(wallTile))
                wallToSprite.Add(wall, GameManager.instance.wallSpritesLava[switchID]);
                else
                    wallToSprite.Add(wall, GameManager.instance.wallSprites[switchID]);
            }
            else {
                wallToSprite.Add(wall, GameManager.instance.wallSprite);
            }
            
        }

        foreach (var wall in wallsToDeactivate)
        {
            wall.SetSprite((Sprite)wallToSprite[wall]);
        }

        if (SYMBOLS_ENABLED)
        {
            innerSpriteRenderer.sprite = GameManager.instance.innerSwitchSprites[switchID];
        }
        else
        {
            innerSpriteRenderer.sprite = GameManager.instance.innerSwitchSprites[0];
        }

        // The sprite arrays are indexed by switchID, and more than six switches is reported as an
        // error.
        if (switchCount > 6)
            Debug.LogError("Current code only supports up to 6 switches. Please contact 0100/0000000 for more switches.");
    }

    public void Toggle()
    {
        GameManager.instance.PlaySfx(GameManager.instance.buttondownSound);

        bool blocked = false;
        // Every enemy standing on any of the walls plays its block animation. The player check
        // below stops at the first wall the player stands on.
        foreach (var wall in wallsToDeactivate)
        {
            foreach (var enemy in EnemyController.activeEnemies)
            {
                if (enemy.currentTilePosition == wall.tilemapPosition) {
                    enemy.enemyAnimation.BlockWall(wall);
                    blocked = true;
                }
            }
        }

        foreach (var wall in wallsToDeactivate)
        {
            if (GameManager.instance.playerPosition == wall.tilemapPosition) {
                GameManager.instance.player.BlonkAnimation.BlockWall(wall);
                blocked = true;
                break;
            }
        }

        if (blocked)
        {
            return;
        }

        // Active means the walls are lowered. Raising them again goes through WallObject.Activate,
        // which pushes WallActivated so a spawn point on that tile dissolves.
        active = !active;

        if (active)
        {
            the_renderer.sprite = switchActiveSprite;
            foreach (WallObject wall in wallsToDeactivate)
            {
                if (!hasToggled)
                {
                    wall.SetSprite((Sprite)wallToSprite[wall]);
                }
                wall.Deactivate();
            }
        }
        else
        {
            the_renderer.sprite = switchNotActiveSprite;
            foreach (WallObject wall in wallsToDeactivate)
            {
                if (!hasToggled)
                {
                    wall.SetSprite((Sprite)wallToSprite[wall]);
                }
                wall.Activate();
            }
        }

        if (!hasToggled) {
            hasToggled = true;
        }

        MessageHub.PushQueue(new Message(MessageType.SwitchToggled, this));
    }

    protected override void OnPlayerMoved(Message msg)
    {
        PlayerMoveData pmd = (PlayerMoveData)msg.data;
        var player = pmd.player;

        // Only x and y are compared, so a different z still counts as the same tile.
        if ((tilemapPosition.x, tilemapPosition.y) == (player.playerPos.x, player.playerPos.y))
        {
            Toggle();
        }
    }

    protected override void OnEnemyMoved(Message msg)
    {
        EnemyController enemy = ((EnemyMoveData)msg.data).enemy;

        if ((tilemapPosition.x, tilemapPosition.y) == (enemy.currentTilePosition.x, enemy.currentTilePosition.y))
        {
            Toggle();
        }
    }
}
