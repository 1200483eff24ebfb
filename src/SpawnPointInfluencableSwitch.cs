/*
 * A switch driven only by where the spawn point rests. On every landing or return it turns on if
 * the spawn point is on its tile and off otherwise. The player, enemy, fly-over and respawn
 * triggers of the base switch are overridden to do nothing.
 */
using UnityEngine;

public class SpawnPointInfluencableSwitch : SwitchObject
{
    bool hasBeenTriggered;

    public override void Init()
    {
        base.Init();
        MessageHub.StartListening(MessageType.SpawnPointReachedTile, OnSpawnPointReachedTile);
        MessageHub.StartListening(MessageType.SpawnPointReturned, OnSpawnPointReachedTile);
    }

    void ToggleOff()
    {
        if (active)
            Toggle();
    }

    void ToggleOn()
    {
        if (!active)
            Toggle();
    }

    /// <summary>
    /// ToggleOff and ToggleOn call Toggle only when the state changes, so a repeated landing on the
    /// same tile keeps the switch on.
    /// </summary>
    void OnSpawnPointReachedTile(Message obj)
    {

        var spawnPoint = (SpawnPointController)obj.data;

        if (spawnPoint.tilePosition != tilemapPosition)
            ToggleOff();

        if ((hasBeenTriggered == false) && (spawnPoint.tilePosition == tilemapPosition))
            ToggleOn();

        hasBeenTriggered = false;
    }

    protected override void OnPlayerMoved(Message msg) { }
    protected override void OnEnemyMoved(Message msg) { }
    protected override void OnSpawnPointFlewOver(Message msg) { }

    protected override void OnPlayerRespawned(Message obj)
    {
        // no effect
    }
}
