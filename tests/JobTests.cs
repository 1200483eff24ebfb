/*
 * Plays the game end to end through the Play helpers. Each fact starts the game with Boot or a
 * single level with Level, drives it with Do commands (clicks, slider and toggle settings, swipes,
 * throws, waits) or direct Engine calls, then asserts on scene objects, the player, stored
 * progress and recorded side effects. Boot returns the folder its save lives in, and Boot(dir)
 * starts again from that save, so a test can quit or pause and then check what was kept.
 * Exact-content checks on AndroidJavaObject.vibrations and AnalyticsEvent.sent expect those
 * records to start empty after Boot or Level. Objects on a cell stand at its integer corner, so
 * Cell(2, 2) goes with world position (2, 2, 0), while taps aim at the cell's middle.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;
using static Play;

/// <summary>
/// One test a job of shared/DESIGN.md, each played through the example's scenes.
/// </summary>
public class JobTests
{
    static LevelUnlockState State(string level) => GM.playerData.GetLevelData(level).unlockState;
    /// <summary>
    /// Uses activeInHierarchy, so an object under an inactive parent counts as hidden; checks that
    /// only need the object's own flag, such as a panel just closed by a click, read activeSelf
    /// instead.
    /// </summary>
    static bool Active(string name) => Obj(name).activeInHierarchy;

    /// <summary>
    /// Listens for each given type and appends the type of every message as it arrives; the list
    /// comes back empty and fills while later commands run, so a test can compare the exact
    /// sequence afterwards.
    /// </summary>
    static List<MessageType> Record(params MessageType[] types)
    {
        List<MessageType> seen = new List<MessageType>();
        foreach (MessageType type in types)
            MessageHub.StartListening(type, m => seen.Add(m.type), true);
        return seen;
    }

    /// <summary>
    /// A touch down and up on a tile, with no frames run after it.
    /// </summary>
    static void TapNow(int x, int y)
    {
        // For the tile (5, 1) the touch lands where world point (5.5, 1.5), the cell's middle,
        // projects on screen.
        Vector3 screen = Camera.main.WorldToScreenPoint(new Vector3(x + 0.5f, y + 0.5f, 0));
        Input.SetTouches(new Touch { position = screen, phase = TouchPhase.Began });
        // One frame with the touch in Began and one in Ended makes a full tap; since no further
        // frame runs, Job08 can see the walk marker before the player moves.
        Engine.Frame();
        Input.SetTouches(new Touch { position = screen, phase = TouchPhase.Ended });
        Engine.Frame();
        // With no arguments no touch is left set, so later frames see no input from this tap.
        Input.SetTouches();
    }

    [Fact]
    public void Job01_StartLoadsFreshProgressAndShowsTheTitle()
    {
        Boot();
        Assert.Equal("Menu", Scene);
        Assert.Equal(MenuState.TitleScreen, Menu.state);
        Assert.True(Active("TitleScreen"));
        Assert.True(Active("SkipDemoPanel"));
        // Fresh progress opens only the first level of the Default branch.
        Assert.Equal(LevelUnlockState.Unlocked, State("0-01"));
        Assert.Equal(LevelUnlockState.Locked, State("0-02"));
        Assert.Equal(new[] { ProgressionBranch.Default }, GM.playerData.unlockedBranches);
        // Default's progression holds these three levels in this order, and the last one carries
        // branch ID 2.
        Assert.Equal(new[] { "0-01", "0-02", "0-15" }, GM.levelProgression[ProgressionBranch.Default].Select(l => l.name));
        Assert.Equal(2, GM.playerData.GetLevelData("0-15").progressionBranchID);
        Assert.False(GM.ui.gameObject.activeSelf);
        // Only non-null entries are counted, so empty slots in tutorialTriggers do not matter;
        // three must be set.
        Assert.Equal(3, Find<TutorialController>().tutorialTriggers.Count(t => t != null));
    }

    [Fact]
    public void Job02_ProgressIsSavedOnQuitAndPauseAndAnUnreadableSaveStartsFresh()
    {
        string dir = Boot();
        // Skipping and then quitting must write the save, since the next Boot from the same folder
        // finds 1-01 unlocked and last played.
        Do("click SkipYesButton", "quit");
        Boot(dir);
        Assert.Equal(LevelUnlockState.Unlocked, State("1-01"));
        Assert.Equal("1-01", GM.playerData.lastPlayedLevel);
        Assert.False(Active("SkipDemoPanel"));

        // This time the save is written by pausing instead of quitting, and the slider value 0.25
        // must come back unchanged.
        Do("click OptionsButton", "set SfxSlider 0.25", "pause");
        Boot(dir);
        Assert.Equal(0.25f, GM.playerData.sfxVolume);

        // A file that is not a save at all is ignored, leaving fresh progress with only Default
        // unlocked.
        File.WriteAllText(Path.Combine(dir, "blonksavegame.bin"), "not a save");
        Boot(dir);
        Assert.Equal(LevelUnlockState.Locked, State("1-01"));
        Assert.Equal(new[] { ProgressionBranch.Default }, GM.playerData.unlockedBranches);

        // A save garbled inside a string's length fails with a FormatException, not an IOException.
        File.WriteAllBytes(Path.Combine(dir, "blonksavegame.bin"), Enumerable.Repeat((byte)0xFF, 64).ToArray());
        Boot(dir);
        Assert.Equal(LevelUnlockState.Locked, State("1-01"));
        // Fresh progress also brings back the skip offer that the first skip had hidden.
        Assert.True(Active("SkipDemoPanel"));
    }

    [Fact]
    public void Job03_MenuScreensSwitchAndTheHelpCarouselWrapsBothWays()
    {
        Boot();
        Do("click SkipNoButton", "click OptionsButton");
        Assert.Equal(MenuState.OptionsScreen, Menu.state);
        Assert.True(Active("OptionsScreen"));
        Assert.False(Active("TitleScreen"));
        Do("click OptionsBackButton", "click CreditsButton");
        Assert.True(Active("CreditsScreen"));
        Do("click CreditsBackButton", "click LevelSelectButton");
        Assert.Equal(MenuState.LevelSelect, Menu.state);
        Assert.False(Active("TitleScreen"));
        Do("click MapBackButton", "click HelpButton");
        Assert.True(Active("HelpScreen"));

        // Going back from the first help image wraps to the third.
        Do("click HelpPreviousButton");
        Assert.True(Active("HelpImage3"));
        Assert.False(Active("HelpImage1"));
        // Next from the third image wraps to the first, and next again moves on to the second.
        Do("click HelpNextButton");
        Assert.True(Active("HelpImage1"));
        Do("click HelpNextButton");
        Assert.True(Active("HelpImage2"));
        Assert.False(Active("HelpImage1"));
    }

    [Fact]
    public void Job04_OptionsReachTheAudioSourcesAndAreStored()
    {
        string dir = Boot();
        Do("click SkipNoButton", "click OptionsButton", "set SfxSlider 0.5", "set MusicSlider 0.25",
            "set SensitivitySlider 0.5", "set WallSymbolsToggle false", "set VibrationToggle false", "set ZoomSlider 2");
        // The sliders reach the playing audio sources at once, without a restart.
        Assert.Equal(0.5f, GM.sfxSource.volume);
        Assert.Equal(0.25f, GM.musicSource.volume);
        // Logarithmic: halfway between 4 and 25 is their geometric mean.
        Assert.Equal(10f, GM.playerData.swipeSensitivity, 3);
        Assert.False(GM.playerData.labelWalls);
        // The toggle writes both the stored option and the static SwitchObject.SYMBOLS_ENABLED
        // flag.
        Assert.False(SwitchObject.SYMBOLS_ENABLED);
        Assert.False(GM.playerData.useVibration);
        // Vibration is held both in GM.playerData and in GM.ui, and both must turn off.
        Assert.False(GM.ui.useVibration);
        // A ZoomSlider value of 2 is stored as a zoomAmount of 3.
        Assert.Equal(3f, GM.playerData.zoomAmount);

        // The next start takes the wall symbols option from the saved progress.
        Do("quit");
        Boot(dir);
        Assert.False(SwitchObject.SYMBOLS_ENABLED);
    }

    [Fact]
    public void Job05_TheSkipOfferFinishesDefaultOrJustHides()
    {
        Boot();
        Do("click SkipYesButton");
        Assert.False(Active("SkipDemoPanel"));
        // Yes finishes all three Default levels, opens the first level of each of the four
        // numbered branches and leaves 5-10 locked; with Default that makes five unlocked
        // branches.
        Assert.All(new[] { "0-01", "0-02", "0-15" }, l => Assert.Equal(LevelUnlockState.Finished, State(l)));
        Assert.All(new[] { "1-01", "2-01", "3-01", "4-01" }, l => Assert.Equal(LevelUnlockState.Unlocked, State(l)));
        Assert.Equal(LevelUnlockState.Locked, State("5-10"));
        Assert.Equal("1-01", GM.playerData.lastPlayedLevel);
        Assert.Equal(5, GM.playerData.unlockedBranches.Count);

        // Boot without a folder starts over from fresh progress, so No is tried from the same
        // start.
        Boot();
        Do("click SkipNoButton");
        Assert.False(Active("SkipDemoPanel"));
        // No only hides the offer and records that it was answered; progress stays locked.
        Assert.True(GM.playerData.skipDemoPanelUsed);
        Assert.Equal(LevelUnlockState.Locked, State("0-02"));
        Assert.Equal("0-01", GM.playerData.lastPlayedLevel);
    }

    [Fact]
    public void Job06_TheLevelMapIsLaidOutClampsTheCameraDissolvesTheSlimeOnceAndLoadsLevels()
    {
        Boot();
        // A locked node does not load its level: the scene stays Menu and the node is drawn gray.
        Do("click SkipNoButton", "click LevelSelectButton", "click 0-02");
        Assert.Equal("Menu", Scene);
        Assert.Equal(Color.gray, Obj("0-02").GetComponent<SpriteRenderer>().color);

        Do("click MapBackButton");
        PlayToTheSplitLevel();
        Do("swipe right", "swipe right", "swipe right", "swipe right", "wait 2", "click NextLevelButton", "wait 1");
        // Back from the split level: the level map, the camera on the slime, which dissolves.
        Assert.Equal("Menu", Scene);
        Assert.Equal(MenuState.LevelSelect, Menu.state);
        GameObject slime = Obj("SlimeLow");
        // Only x and y are compared, since the camera keeps its own z.
        Assert.Equal((Vector2)slime.transform.position, (Vector2)Camera.main.transform.position);
        float threshold = slime.GetComponent<SpriteRenderer>().materials[0].GetFloat("_Threshold");
        // A threshold strictly inside 0 to 1 shows the dissolve is under way after one second,
        // neither unstarted nor finished.
        Assert.InRange(threshold, 0.01f, 0.99f);
        Assert.True(GM.playerData.levelBranchSplitAnimationPlayed);

        Assert.Equal(new Vector3(0, 0, 0), Obj("0-01").transform.position);
        Assert.Equal(new Vector3(5, 3, 0), Obj("0-02").transform.position);
        Assert.Equal(new Vector3(0, 6, 0), Obj("0-15").transform.position);
        Assert.Equal(Obj("Adapter1").transform.position + new Vector3(5, 0, 0), Obj("1-01").transform.position);
        Assert.True(Obj("0-15").GetComponent<LevelSelectNode>().starSprite.enabled);
        // Transform enumerates its children, so Cast<Transform>() lists only the direct children
        // of 0-02.
        Assert.Equal(2, Obj("0-02").transform.Cast<Transform>().Count(t => t.name.StartsWith("NodeConnector") || t.name.StartsWith("Pipe")));

        for (int i = 0; i < 8; i++)
            Do("swipe left");
        // However far the swipes go, the camera's x is held at 10.
        Assert.Equal(10f, Camera.main.transform.position.x);

        // Leaving a level through the pause menu returns to the map, where the slime that
        // dissolved once is no longer shown.
        Do("click 0-01", "wait 2", "click PauseButton", "click PauseMenuButton");
        Assert.Equal("Menu", Scene);
        Assert.False(Active("SlimeLow"));
        // Clicking an unlocked node, unlike the locked 0-02 earlier, loads that level's scene.
        Do("click 2-01");
        Assert.Equal("2-01", Scene);
    }

    [Fact]
    public void Job07_StartLoadsTheLastPlayedLevelAndTheFirstLevelPlaysTheIntro()
    {
        Boot();
        Do("click SkipNoButton");
        // Engine.Click and Engine.Run are used instead of Do so the checks fall 0.3 seconds in,
        // while the intro video still plays.
        Engine.Click(Obj("StartButton"));
        Engine.Run(0.3f);
        Assert.Equal("0-01", Scene);
        Assert.True(Find<VideoPlayer>().isPlaying);
        // During the intro the far clip plane is 1 and the UI is hidden; three seconds later the
        // plane is 1000 and the UI shows.
        Assert.Equal(1f, Camera.main.farClipPlane);
        Assert.False(GM.ui.gameObject.activeSelf);
        Engine.Run(3f);
        Assert.Equal(1000f, Camera.main.farClipPlane);
        Assert.True(GM.ui.gameObject.activeSelf);

        Boot();
        // After a skip, Start loads 1-01, the last played level, and no intro video is made.
        Do("click SkipYesButton", "click StartButton");
        Assert.Equal("1-01", Scene);
        Assert.Null(Find<VideoPlayer>());
    }

    [Fact]
    public void Job08_SwipesMoveOneTileWallsBumpAndATapWalksThePath()
    {
        Level("0-02");
        Do("swipe right");
        // One swipe moves one tile, from (1, 2) to (2, 2), and the transform ends on the same
        // integer point.
        Assert.Equal(Cell(2, 2), Player.playerPos);
        Assert.Equal(new Vector3(2, 2, 0), Player.transform.position);
        // Up from (2, 2) is a wall: the player stays and the bump records one vibration of 125.
        Do("swipe up");
        Assert.Equal(Cell(2, 2), Player.playerPos);
        Assert.Equal(new long[] { 125 }, AndroidJavaObject.vibrations);

        TapNow(5, 1);
        GameObject marker = Obj("WalkTarget(Clone)");
        Assert.True(marker.activeSelf);
        Assert.Equal(new Vector3(5, 1, 0), marker.transform.position);
        // Two seconds later the player stands on the tapped tile and the marker is hidden again.
        Engine.Run(2f);
        Assert.Equal(Cell(5, 1), Player.playerPos);
        Assert.False(marker.activeSelf);
    }

    [Fact]
    public void Job09_LavaCostsALifeLeavesABridgeAndOutOfLivesTheLevelResets()
    {
        Level("0-02");
        // Two swipes right from (1, 2) reach lava at (3, 2): a life is lost, a corpse stays there
        // and the player respawns at (1, 2).
        Do("swipe right", "swipe right");
        Assert.Equal(2, Player.lives);
        Assert.Equal(Cell(3, 2), Assert.Single(CorpseController.activeCorpses).tilePosition);
        Assert.Equal(Cell(1, 2), Player.playerPos);
        // The life bar sprite's name follows the lives left.
        Assert.Equal("Lifebar 2", Obj("Lifebar").GetComponent<Image>().sprite.name);
        // The bridge tutorial pauses the game while the player is dead; the respawned player waits.
        Do("swipe down");
        Assert.Equal(Cell(1, 2), Player.playerPos);

        // Once the tutorial is closed, three swipes right cross the corpse at (3, 2) to (4, 2),
        // and the crossed corpse is gone.
        Do("click BridgeTutorialContinue", "swipe right", "swipe right", "swipe right");
        Assert.Equal(Cell(4, 2), Player.playerPos);
        Assert.Empty(CorpseController.activeCorpses);

        List<MessageType> seen = Record(MessageType.LevelFailed, MessageType.UILevelResetComplete);
        // Each death leaves a bridge that is gone once crossed; the fourth death is one too many.
        Do("swipe left", "swipe right", "swipe right", "swipe right", "swipe left", "swipe right", "swipe right", "swipe right", "swipe left", "wait 1");
        // LevelFailed comes first and UILevelResetComplete after it, each once.
        Assert.Equal(new[] { MessageType.LevelFailed, MessageType.UILevelResetComplete }, seen);
        Assert.Equal(3, Player.lives);
        Assert.Equal(Cell(1, 2), Player.playerPos);
        Assert.Empty(CorpseController.activeCorpses);
        Assert.Equal(PlayerController.PlayerStates.Alive, Player.state);
    }

    [Fact]
    public void Job10_ThrowsLandStopAtWallsComeBackFromLavaAndDissolveUnderAClosingWall()
    {
        Level("0-02");
        SpawnPointController companion = GM.theSpawnPoint;
        Do("throw 2 -1");
        Assert.Equal(Cell(2, 1), companion.tilePosition);
        // Thrown again, it first returns to the player, then stops before the bottom wall.
        Do("throw 0 -3");
        Assert.Equal(Cell(1, 1), companion.tilePosition);
        // Onto lava it comes back to the player.
        Do("throw 2 0", "wait 2");
        Assert.Equal(Cell(1, 2), companion.tilePosition);
        Assert.Equal(SpawnPointState.Idle, companion.state);

        // The first swipe right opens the wall at (4, 1) so the throw can land there; stepping off
        // and back on closes it again over the companion.
        Level("0-15");
        companion = GM.theSpawnPoint;
        Do("swipe right", "throw 2 0");
        Assert.Equal(Cell(4, 1), companion.tilePosition);
        Do("swipe left", "swipe right");
        Assert.True(WallObject.IsWallAt(Cell(4, 1)));
        Assert.Equal(SpawnPointState.Dissolving, companion.state);
    }

    [Fact]
    public void Job11_SwitchesToggleTheirWallsUnlessBlockedAndTheCompanionHoldsItsSwitch()
    {
        Level("0-15");
        Assert.True(WallObject.IsWallAt(Cell(4, 1)));
        Assert.Equal("WallSymbol 0", Obj("Wall").GetComponent<SpriteRenderer>().sprite.name);
        // Stepping right onto the switch opens the wall at (4, 1).
        Do("swipe right");
        Assert.False(WallObject.IsWallAt(Cell(4, 1)));
        Do("swipe right", "swipe right");
        // Two steps later the switch is toggled directly, and the wall must stay open because its
        // cell is occupied.
        Find<SwitchObject>().Toggle();
        Assert.False(WallObject.IsWallAt(Cell(4, 1)));

        Level("4-01");
        // In 4-01 the companion thrown onto its switch keeps the wall at (5, 1) open; thrown one
        // tile on, it leaves the switch and the wall closes.
        Do("throw 2 0");
        Assert.False(WallObject.IsWallAt(Cell(5, 1)));
        Do("throw 1 0");
        Assert.True(WallObject.IsWallAt(Cell(5, 1)));
    }

    [Fact]
    public void Job12_PortalsTeleportThePlayerAndEnemiesAndPassTheCompanionThrough()
    {
        Level("3-01");
        // Thrown three tiles right, the companion passes through a portal and lands at (6, 2).
        Do("throw 3 0");
        Assert.Equal(Cell(6, 2), GM.theSpawnPoint.tilePosition);
        Do("swipe down");
        Assert.Equal(Cell(5, 2), Assert.Single(EnemyController.activeEnemies).currentTilePosition);
        // The player arrives at (5, 2) through a portal, and the transform is placed there as
        // well, not left at the entry.
        Do("swipe right", "swipe right", "swipe up");
        Assert.Equal(Cell(5, 2), Player.playerPos);
        Assert.Equal(new Vector3(5, 2, 0), Player.transform.position);
    }

    [Fact]
    public void Job13_EnemiesStepAfterEachMoveTurnAtWallsAndEatThePlayer()
    {
        Level("2-01");
        EnemyController enemy = Assert.Single(EnemyController.activeEnemies);
        List<Vector3> slide = new List<Vector3>();
        // Each LerpEnemyPosition message carries an EnemyAnimation whose target is recorded, so
        // the last slide target can be checked.
        MessageHub.StartListening(MessageType.LerpEnemyPosition, m => slide.Add(((EnemyAnimation)m.data).moveTargetPosition), true);
        Do("swipe right", "swipe right", "swipe down");
        Assert.Equal(Cell(5, 2), enemy.currentTilePosition);
        // The slide reaches the new tile before the move is reported complete.
        Assert.True(Vector3.Distance(new Vector3(5, 2, 0), slide.Last()) < 0.01f);
        List<MessageType> seen = Record(MessageType.LevelFailed);
        // The enemy turns at the wall and steps onto the player.
        Do("swipe right");
        Assert.Equal(new[] { MessageType.LevelFailed }, seen);
        Assert.Equal(Cell(1, 3), Player.playerPos);
        Assert.Equal(Cell(2, 2), enemy.currentTilePosition);
    }

    [Fact]
    public void Job14_TheGoalWinsOpensTheNextLevelAndAfterTheLastTheOutroPlays()
    {
        Boot();
        // Plays 0-01 from the Start button: waits out the intro, closes the move tutorial that the
        // first step opens and walks the rest of the way to the goal.
        Do("click SkipNoButton", "click StartButton", "wait 2", "swipe right", "click MoveTutorialContinue", "swipe right", "swipe right", "swipe right");
        Assert.Equal(LevelUnlockState.Finished, State("0-01"));
        Assert.Equal(LevelUnlockState.Unlocked, State("0-02"));
        Assert.Equal("0-02", GM.playerData.lastPlayedLevel);
        // Winning sends the "Level complete" analytics event at once; the win panel needs one more
        // second.
        Assert.Equal("Level complete", AnalyticsEvent.sent.Last().Key);
        Do("wait 1");
        Assert.True(Active("LevelWonPanel"));
        Assert.True(Obj("NextLevelButton").GetComponent<Button>().interactable);
        Assert.True(Vector2.Distance(new Vector2(5, 1), Camera.main.transform.position) < 0.2f);
        // Retry restarts 0-01 from (1, 1) and hides the win panel.
        Do("click RetryButton");
        Assert.False(Obj("LevelWonPanel").activeSelf);
        Assert.Equal(Cell(1, 1), Player.playerPos);
        // Liking the level sends a "0-01 evaluated" event with Liked before the next level, 0-02,
        // loads.
        Do("swipe right", "swipe right", "swipe right", "swipe right", "wait 1", "click LikeToggle", "click NextLevelButton");
        Assert.Equal("0-01 evaluated", AnalyticsEvent.sent.Last().Key);
        Assert.Equal("Liked", AnalyticsEvent.sent.Last().Value["evaluationResult"]);
        Assert.Equal("0-02", Scene);

        // The skip finishes three levels; the example's menu opens Final at five.
        Level("1-01");
        Do("swipe down", "swipe right", "swipe right", "swipe right", "swipe right", "swipe right", "swipe up", "wait 2");
        Assert.DoesNotContain(ProgressionBranch.Final, GM.playerData.unlockedBranches);
        // 4-01 (#S.b.BG#): the companion thrown onto switch b holds wall B open.
        Do("click WinMenuButton", "click LevelSelectButton", "click 4-01", "throw 2 0", "swipe right", "swipe right", "swipe right", "swipe right", "swipe right", "wait 2");
        Assert.Contains(ProgressionBranch.Final, GM.playerData.unlockedBranches);
        // The menu comes back on the level map, where Final's first level opens.
        Do("click WinMenuButton", "click 5-10", "swipe right", "swipe right", "swipe right", "swipe right", "swipe right", "wait 1", "click NextLevelButton");
        // After Final's level the outro video plays, and three seconds later the menu is back.
        Assert.Equal("Outro", Find<VideoPlayer>().clip.name);
        Do("wait 3");
        Assert.Equal("Menu", Scene);
    }

    [Fact]
    public void Job15_PauseHoldsInputAndResetPutsTheLevelBack()
    {
        Level("0-02");
        // The swipe down takes the player from (1, 2) to (1, 1) before the game is paused.
        Do("swipe down", "click PauseButton");
        Assert.True(Active("PauseMenu"));
        Assert.Equal(GameState.Paused, GM.gameState);
        // Swipes are ignored while paused.
        Do("swipe right");
        Assert.Equal(Cell(1, 1), Player.playerPos);
        Do("click PauseContinueButton", "swipe right");
        Assert.Equal(Cell(2, 1), Player.playerPos);

        Do("click PauseButton", "click PauseResetButton");
        // Reset from the pause menu puts the player back at (1, 2), alive.
        Assert.Equal(Cell(1, 2), Player.playerPos);
        Assert.Equal(PlayerController.PlayerStates.Alive, Player.state);

        // Two swipes right die in lava; RestartButton, used after the tutorial closes, restores
        // all 3 lives and clears the corpses.
        Do("swipe right", "swipe right", "click BridgeTutorialContinue", "click RestartButton");
        Assert.Equal(3, Player.lives);
        Assert.Empty(CorpseController.activeCorpses);
        Assert.Equal(Cell(1, 2), Player.playerPos);
    }

    [Fact]
    public void Job16_IdleTimeoutOpensTheStillTherePanel()
    {
        Level("0-02");
        // 32 seconds without input opens the panel and locks the player.
        Do("wait 32");
        Assert.True(Active("StillTherePanel"));
        Assert.Equal(PlayerController.PlayerStates.Locked, Player.state);
        Do("click StillThereContinueButton");
        Assert.False(Obj("StillTherePanel").activeSelf);
        Assert.Equal(PlayerController.PlayerStates.Alive, Player.state);
        // From 10 the countdown reaches 0 and goes back to the menu.
        Do("wait 32", "wait 11");
        Assert.Equal("Menu", Scene);
    }

    [Fact]
    public void Job17_TutorialsShowOnceAfterTheirPrerequisitesAndTheHintVanishes()
    {
        Boot();
        // The first step in 0-01 opens the move tutorial, pauses the game, points an arrow at the
        // goal and moves the camera near (5, 1).
        Do("click SkipNoButton", "click StartButton", "wait 1", "swipe right");
        Assert.True(Active("MoveTutorial"));
        Assert.Equal(GameState.Paused, GM.gameState);
        Assert.Equal(Obj("Goal").transform, Obj("HighlightArrow(Clone)").transform.parent);
        Assert.True(Vector2.Distance(new Vector2(5, 1), Camera.main.transform.position) < 0.2f);
        Do("click MoveTutorialContinue");
        Assert.False(Obj("MoveTutorial").activeSelf);
        Assert.Equal(PlayerController.PlayerStates.Alive, Player.state);
        // The tutorial shows only once, so a later step does not open it again.
        Do("swipe right");
        Assert.False(Obj("MoveTutorial").activeSelf);

        Level("0-02");
        // 0-02 starts with the throw hint showing, and any throw hides it.
        Assert.True(Active("ThrowHint"));
        // The throw tutorial needs the bridge tutorial first.
        Do("throw 2 -1");
        Assert.False(Obj("ThrowHint").activeSelf);
        Assert.False(Obj("ThrowTutorial").activeSelf);
    }

    [Fact]
    public void Job18_VibrationFollowsItsOptionAndSoundsAndAnalyticsAreRecorded()
    {
        Boot();
        // The vibration option is turned off before 4-01 is loaded from the map.
        Do("click SkipYesButton", "click OptionsButton", "set VibrationToggle false", "click OptionsBackButton", "click LevelSelectButton", "click 4-01");
        // A bump into a wall records no vibration while the option is off.
        Do("swipe up");
        Assert.Empty(AndroidJavaObject.vibrations);
        Do("throw 2 0", "swipe right", "swipe right", "swipe right", "swipe right", "swipe right");
        // Single requires exactly one "Level complete" event in this run, carrying level_name
        // 4-01.
        KeyValuePair<string, Dictionary<string, object>> complete = AnalyticsEvent.sent.Single(e => e.Key == "Level complete");
        Assert.Equal("4-01", complete.Value["level_name"]);
        Do("wait 1");
        // WinFanfare has played within the second after the win.
        Assert.Equal("WinFanfare", GM.sfxSource.lastPlayedClip.name);

        Level("0-02");
        Do("swipe up");
        // After Level the option is on again, so the same bump records one vibration.
        Assert.Equal(new long[] { 125 }, AndroidJavaObject.vibrations);
        Do("throw 2 -1");
        // A landing companion plays SlimeLand.
        Assert.Equal("SlimeLand", GM.sfxSource.lastPlayedClip.name);
    }
}
