/*
 * Checks the game's rules through the test host. Each test first calls Boot, Level or FreshHub,
 * because game state is static. It then plays commands or calls game code directly, and asserts on
 * what that code computed. Path tests call FindPathByAStar on level 0-02. Save tests pass
 * PlayerData through an in-memory stream. Hub tests install a new MessageHub and let a frame drain
 * it. Unlock, enemy and throw tests play levels 0-15 and 2-01, sometimes after changing tiles in
 * place.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;
using Xunit;
using static Play;

// The rules the game's jobs rest on, each checked on what the game's own code computes.

public class PathRuleTests
{
    /// <summary>A found path: without the start, ending at the goal, in 4-neighbour steps.</summary>
    static List<Vector3Int> Walk(Vector3Int from, Vector3Int to)
    {
        Assert.True(GM.FindPathByAStar(from, to, out List<Vector3Int> path));
        Assert.DoesNotContain(from, path);
        Assert.Equal(to, path.Last());
        // Zip pairs each step with the one before it, and Prepend(from) pairs the first step with
        // the start. For a path [(2,2),(3,2)] from (1,2), both pairs are one cell apart; a
        // diagonal step would give 2 and fail.
        Assert.All(path.Zip(path.Prepend(from)), s => Assert.Equal(1, Mathf.Abs(s.First.x - s.Second.x) + Mathf.Abs(s.First.y - s.Second.y)));
        return path;
    }

    /// <summary>
    /// Returns the out path even though the search failed, so callers can check that it is left
    /// empty.
    /// </summary>
    static List<Vector3Int> NoPath(Vector3Int from, Vector3Int to)
    {
        Assert.False(GM.FindPathByAStar(from, to, out List<Vector3Int> path));
        return path;
    }

    [Fact]
    public void PathGoesAroundLavaButOverACorpse()
    {
        // 0-02: start (1,2), lava (3,2), goal (5,2); row 1 is open floor.
        Level("0-02");
        List<Vector3Int> around = Walk(Cell(1, 2), Cell(5, 2));
        Assert.DoesNotContain(Cell(3, 2), around);
        // The straight line would take 4 steps. Going down into row 1 and back up adds 2, so every
        // shortest detour has 6 cells.
        Assert.Equal(6, around.Count);

        // Walking into the lava leaves a corpse there; the player comes back on the companion.
        Do("swipe right", "swipe right", "wait 2");
        Assert.Contains(CorpseController.activeCorpses, c => c.tilePosition == Cell(3, 2));
        // With the corpse on (3,2), the path runs straight through it in 4 steps, so a corpse tile
        // counts as walkable while bare lava does not.
        Assert.Equal(new[] { Cell(2, 2), Cell(3, 2), Cell(4, 2), Cell(5, 2) }, Walk(Cell(1, 2), Cell(5, 2)));
    }

    [Fact]
    public void UnreachableGoalGivesFalseAndAnEmptyPath()
    {
        Level("0-02");
        // The goal itself is a wall, so the search fails even though it sits next to the start.
        Assert.Empty(NoPath(Cell(1, 2), Cell(0, 2)));   // a wall cell
        // Lava below the lava at (3,2) cuts the board in two.
        GM.tilemap.SetTile(Cell(3, 1), new Tile("Lava 0"));
        Assert.Empty(NoPath(Cell(1, 2), Cell(5, 2)));
        Assert.Empty(NoPath(Cell(1, 2), Cell(4, 1)));
    }
}

public class SaveRuleTests
{
    static PlayerData RoundTrip(PlayerData data)
    {
        MemoryStream stream = new MemoryStream();
        data.Serialize(new BinaryWriter(stream));
        // Rewinding to the start is needed. Without it, Deserialize would begin reading at the end
        // of what was just written.
        stream.Position = 0;
        return PlayerData.Deserialize(new BinaryReader(stream));
    }

    [Fact]
    public void RoundTripKeepsUnlockStatesBranchesAndOptions()
    {
        Boot();
        PlayerData data = new PlayerData();
        data.GetLevelData("0-01").SetUnlockState(LevelUnlockState.Finished);
        data.GetLevelData("0-02").SetUnlockState(LevelUnlockState.Unlocked);
        data.GetLevelData("2-01").SetUnlockState(LevelUnlockState.Locked);
        // Branches are added out of enum order, and the same order is expected back. The list's
        // order is therefore kept by the save.
        data.unlockedBranches.AddRange(new[] { ProgressionBranch.Portals, ProgressionBranch.Default, ProgressionBranch.Final });
        data.audioVolume = 0.3; data.sfxVolume = 0.25f; data.musicVolume = 0.75f; data.swipeSensitivity = 9.5f; data.zoomAmount = 1.5f;
        data.labelWalls = false; data.useVibration = false; data.skipDemoPanelUsed = true; data.levelBranchSplitAnimationPlayed = true;
        data.lastPlayedLevel = "3-01"; data.lastMainMenuCameraPos = new Vector3(1, 2, 3);
        PlayerData back = RoundTrip(data);
        // Unlock states are compared for every level in the scene list, including the ones the
        // test never set.
        foreach (string level in GM.sceneList.sceneNames)
            Assert.Equal(data.GetLevelData(level).unlockState, back.GetLevelData(level).unlockState);
        Assert.Equal(data.unlockedBranches, back.unlockedBranches);
        Assert.Equal((0.3, 0.25f, 0.75f, 9.5f, 1.5f), (back.audioVolume, back.sfxVolume, back.musicVolume, back.swipeSensitivity, back.zoomAmount));
        // levelBranchUniteAnimationPlayed is never set here, so it is expected to come back false.
        Assert.Equal((false, false, true, true, false), (back.labelWalls, back.useVibration, back.skipDemoPanelUsed, back.levelBranchSplitAnimationPlayed, back.levelBranchUniteAnimationPlayed));
        Assert.Equal("3-01", back.lastPlayedLevel);
        Assert.Equal(new Vector3(1, 2, 3), back.lastMainMenuCameraPos);
    }

    [Fact]
    public void ASaveListingARemovedLevelIsStillRead()
    {
        Boot();
        PlayerData data = new PlayerData();
        // "9-99" is not in the scene list. The reader must consume this whole record, or the
        // branch list written after it would be read from the wrong place.
        data.levels.Add("9-99", new LevelData("9-99", LevelUnlockState.Finished));
        data.GetLevelData("1-01").SetUnlockState(LevelUnlockState.Finished);
        data.unlockedBranches.AddRange(new[] { ProgressionBranch.Default, ProgressionBranch.Enemies });
        PlayerData back = RoundTrip(data);
        // The unknown record is skipped, and the branch list after the records is read right.
        Assert.False(back.levels.ContainsKey("9-99"));
        // After the unknown record is dropped, exactly one entry per listed scene is left.
        Assert.Equal(GM.sceneList.sceneNames.Count, back.levels.Count);
        Assert.Equal(LevelUnlockState.Finished, back.GetLevelData("1-01").unlockState);
        Assert.Equal(new[] { ProgressionBranch.Default, ProgressionBranch.Enemies }, back.unlockedBranches);
    }
}

/// <summary>A listener that lives on a scene object.</summary>
public class HubProbe : MonoBehaviour
{
    public List<string> log;
    /// <summary>
    /// Appends the probe's object name, so the shared log shows which probes were called.
    /// </summary>
    public void Handle(Message m) => log.Add(name);
}

public class MessageHubRuleTests
{
    static MessageHub FreshHub()
    {
        Boot();
        MessageHub hub = new MessageHub();
        GM.messageHub = hub;   // so GameManager.LateUpdate drains this hub's queues
        return hub;
    }

    [Fact]
    public void ListenersRunFromHighestPriorityEqualOnesInSubscriptionOrder()
    {
        MessageHub hub = FreshHub();
        List<string> log = new List<string>();
        // Subscribed in mixed order. The expected log runs PreFilter, Filter, Default, UpdateUI,
        // AfterUI, and keeps the two Default listeners in subscription order.
        var subscriptions = new[] { ("default1", MethodPriority.Default), ("afterUI", MethodPriority.AfterUI), ("filter", MethodPriority.Filter),
            ("updateUI", MethodPriority.UpdateUI), ("default2", MethodPriority.Default), ("preFilter", MethodPriority.PreFilter) };
        foreach (var (name, priority) in subscriptions)
            MessageHub.StartListening(MessageType.PlayerMoved, m => log.Add(name), priority);
        hub.BroadcastImmediate(new Message(MessageType.PlayerMoved));
        Assert.Equal(new[] { "preFilter", "filter", "default1", "default2", "updateUI", "afterUI" }, log);
    }

    [Fact]
    public void AListenerOnADestroyedObjectIsDroppedUnlessPersistent()
    {
        MessageHub hub = FreshHub();
        List<string> log = new List<string>();
        HubProbe Probe(string name, bool persistent)
        {
            HubProbe p = new GameObject(name).AddComponent<HubProbe>();
            p.log = log;
            // The third argument marks the listener as persistent.
            MessageHub.StartListening(MessageType.LevelWon, p.Handle, persistent);
            return p;
        }
        HubProbe plain = Probe("plain", false), kept = Probe("kept", true), alive = Probe("alive", false);
        Object.Destroy(plain.gameObject);
        Object.Destroy(kept.gameObject);
        // A frame runs before the broadcast because Destroy only takes effect at the end of a
        // frame.
        Engine.Frame();
        hub.BroadcastImmediate(new Message(MessageType.LevelWon));
        Assert.Equal(new[] { "kept", "alive" }, log);
        // The dropped listener is gone from the hub, the persistent one is still there.
        Assert.Throws<MessagingException>(() => MessageHub.StopListening(MessageType.LevelWon, plain.Handle));
        MessageHub.StopListening(MessageType.LevelWon, kept.Handle);
    }

    [Fact]
    public void AMessagePushedWhileAQueuedOneIsHandledRunsAfterTheMainQueue()
    {
        MessageHub hub = FreshHub();
        List<string> log = new List<string>();
        MessageHub.StartListening(MessageType.PlayerMoved, m =>
        {
            log.Add("moved");
            // The push happens while the main queue is being drained. The message lands in the
            // return queue, whose count of 1 is logged.
            MessageHub.PushQueue(new Message(MessageType.EnemyMoved));
            log.Add("return queue " + hub.messageReturnQueue.Count);
        });
        MessageHub.StartListening(MessageType.EnemyMoved, m => log.Add("enemy"));
        MessageHub.StartListening(MessageType.LevelWon, m => log.Add("won"));
        MessageHub.PushQueue(new Message(MessageType.PlayerMoved));
        MessageHub.PushQueue(new Message(MessageType.LevelWon));
        Assert.Empty(log);
        Engine.Frame();   // GameManager.LateUpdate drains the main queue, then the return queue
        // LevelWon was already queued, so it runs before the EnemyMoved pushed during handling.
        // The return queue is drained only after the main queue.
        Assert.Equal(new[] { "moved", "return queue 1", "won", "enemy" }, log);
        Assert.Empty(hub.messageQueue);
        Assert.Empty(hub.messageReturnQueue);
    }

    [Fact]
    public void StoppingAHandlerThatIsNotListeningThrows()
    {
        FreshHub();
        System.Action<Message> handler = m => { };
        Assert.Throws<MessagingException>(() => MessageHub.StopListening(MessageType.SwitchToggled, handler));
        MessageHub.StartListening(MessageType.SwitchToggled, handler);
        MessageHub.StopListening(MessageType.SwitchToggled, handler);
        // A start/stop pair leaves nothing registered, so a second stop throws just as a stop
        // before any start does.
        Assert.Throws<MessagingException>(() => MessageHub.StopListening(MessageType.SwitchToggled, handler));
    }
}

public class UnlockRuleTests
{
    /// <summary>
    /// Four right swipes win 0-15 from where the player starts. The wait lets the win settle.
    /// </summary>
    static readonly string[] WinSplit = { "swipe right", "swipe right", "swipe right", "swipe right", "wait 2" };

    [Fact]
    public void WinningTheSplitLevelAddsTheFourBranchesOnce()
    {
        Boot();
        // Declines the skip offer, which is the state PlayToTheSplitLevel starts from.
        Do("click SkipNoButton");
        PlayToTheSplitLevel();
        Do(WinSplit);
        ProgressionBranch[] expected = { ProgressionBranch.Default, ProgressionBranch.Enemies, ProgressionBranch.Portals, ProgressionBranch.SpawnPointSwitch, ProgressionBranch.DefaultHard };
        Assert.Equal(expected, GM.playerData.unlockedBranches);

        Do("click WinMenuButton", "click 0-15");
        Assert.Equal("0-15", Scene);
        Do(WinSplit);
        // Winning 0-15 a second time must leave the list unchanged, so no branch is added twice.
        Assert.Equal(expected, GM.playerData.unlockedBranches);
    }
}

public class EnemyRuleTests
{
    /// <summary>
    /// Makes one swipe at a time and records the enemy's tile after each one, giving one entry per
    /// swipe.
    /// </summary>
    static List<Vector3Int> StepsAfter(EnemyController enemy, params string[] swipes) =>
        swipes.Select(s => { Do("swipe " + s); return enemy.currentTilePosition; }).ToList();

    [Fact]
    public void AnEnemyTurnsAroundAtAWallAndKeepsTheNewDirection()
    {
        // 2-01: the enemy starts at (2,2) walking right; the wall is at (6,2).
        Level("2-01");
        EnemyController enemy = Assert.Single(EnemyController.activeEnemies);
        // The enemy walks right to (5,2). The next cell is the wall at (6,2), so it turns and
        // steps back to (4,2). It keeps going left on the following swipe too.
        Assert.Equal(new[] { Cell(3, 2), Cell(4, 2), Cell(5, 2), Cell(4, 2), Cell(3, 2) },
            StepsAfter(enemy, "right", "right", "right", "right", "left"));
    }

    [Fact]
    public void AnEnemyTurnsAroundAtLava()
    {
        Level("2-01");
        EnemyController enemy = Assert.Single(EnemyController.activeEnemies);
        // Lava is placed on (4,2), the enemy's next cell after (3,2). It turns there and walks
        // left to (2,2), then (1,2).
        GM.tilemap.SetTile(Cell(4, 2), new Tile("Lava 0"));
        Assert.Equal(new[] { Cell(3, 2), Cell(2, 2), Cell(1, 2) }, StepsAfter(enemy, "right", "right", "right"));
    }
}

public class ThrowRuleTests
{
    /// <summary>
    /// The aim line's blue for open tiles, with components 0, 170 and 212 out of 255.
    /// </summary>
    static readonly Color Blue = new Color(0, 170 / 255f, 212 / 255f, 1);

    static void Finger(Vector3 world, TouchPhase phase)
    {
        Input.SetTouches(new Touch { fingerId = 0, position = Camera.main.WorldToScreenPoint(world), phase = phase });
        // Runs one frame so the game reads the touch in that phase.
        Engine.Frame();
    }

    /// <summary>Drags from the player's tile by (dx, dy) and holds; reads the aim line's colour keys
    /// (B the line's blue, R a red); then lets go.</summary>
    static string AimAndThrow(float dx, float dy)
    {
        // The half-tile offset puts the finger on the centre of the player's tile.
        Vector3 from = (Vector3)Player.playerPos + new Vector3(0.5f, 0.5f, 0);
        Finger(from, TouchPhase.Began);
        Finger(from + new Vector3(dx, dy, 0), TouchPhase.Moved);
        // The line is read while the finger is still held, before the release ends the aim.
        LineRenderer line = Obj("ThrowLine").GetComponent<LineRenderer>();
        Assert.True(line.enabled);
        string colours = string.Concat(line.colorGradient.colorKeys.Select(k =>
            k.color == Blue ? 'B' : k.color.r > 0.8f && k.color.g < 0.2f && k.color.b < 0.2f ? 'R' : '?'));
        Finger(from + new Vector3(dx, dy, 0), TouchPhase.Ended);
        Input.SetTouches();
        // Clears the touch and runs 1.5 seconds so the throw can land before the spawn point is
        // read.
        Engine.Run(1.5f);
        return colours;
    }

    [Fact]
    public void AStraightThrowLandsBeforeTheFirstBlockedTileAndTheLineStaysRedPastIt()
    {
        // 2-01: the player at (1,3) throws right over (2,3), (3,3), (4,3); (3,3) is made a wall.
        Level("2-01");
        GM.tilemap.SetTile(Cell(3, 3), new Tile("Wall"));
        // The line's first two keys are blue and it turns red from the wall onward. The throw
        // lands on (2,3), the last open tile before the wall.
        Assert.Equal("BBRR", AimAndThrow(2.8f, 0.4f));
        Assert.Equal(Cell(2, 3), GM.theSpawnPoint.tilePosition);
    }

    [Fact]
    public void ADiagonalThrowStopsWhereBothSideCellsAreBlocked()
    {
        // 2-01: the player goes to (1,1) and throws up-right over (2,2), (3,3), (4,4).
        Level("2-01");
        Do("swipe down", "swipe down");
        Assert.Equal(Cell(1, 1), Player.playerPos);
        Tile wall = new Tile("Wall");
        GM.tilemap.SetTile(Cell(2, 3), wall);
        GM.tilemap.SetTile(Cell(3, 2), wall);
        // (3,3) is walkable itself, but the step to it squeezes between two walls.
        Assert.Equal("BBRR", AimAndThrow(2.9f, 3.1f));
        // The step to (3,3) needs to pass either (2,3) or (3,2). Both are walls, so the throw
        // stops one diagonal step short at (2,2).
        Assert.Equal(Cell(2, 2), GM.theSpawnPoint.tilePosition);
    }
}
