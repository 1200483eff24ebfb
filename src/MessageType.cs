/// <summary>
/// Lists message kinds with explicit numbers grouped by subject in blocks of a hundred. 0 to 3 are
/// game state, the 100s player, the 200s spawn point, the 300s level, the 400s UI, the 500s enemy
/// and the 700s corpse. Later blocks from 800 to 1400 cover walls, player animation, analytics,
/// switches, tutorial, camera and main menu, and the 600 block is unused. None is 0, so a
/// default-initialized value reads as None. Because every number is written out, reordering members
/// keeps their values unchanged.
/// </summary>
public enum MessageType
{
    None = 0,
    GameInitialized = 1,
    GamePaused = 2,
    GameUnpaused = 3,
    PlayerMoved = 100,
    PlayerRespawned = 101,
    PlayerObjectLoaded = 102,
    PlayerTeleported = 103,
    PlayerDiedByWalkingIntoLava = 104,
    PlayerWalkedAgainstWall = 105,
    PlayerLostAllLives = 106,
    SpawnPointThrown = 200,
    SpawnPointThrowDirectionUpdated = 201,
    SpawnPointReachedTile = 202,
    SpawnPointThrowCancelled = 203,
    SpawnPointFlyingOverTile = 204,
    SpawnPointThrowAboutToBeCancelled = 205,
    SpawnPointReturned = 206,
    SpawnPointFellInLavaAndIsReturning = 207,
    SpawnPointThrownAgainstWall = 208,
    SpawnPointStartedInNonPlayerLocation = 209,
    SpawnPointStartedInPlayerLocation = 210,
    LevelWon = 300,
    LevelFailed = 301,
    LevelReinitialized = 302,
    LevelInitialized = 303,
    LevelUnloaded = 304,
    ResetLevel = 305,
    LevelBeingReset = 306,
    UILevelTransitionComplete = 400,
    UILevelResetComplete = 401,
    EnemyMoved = 500,
    EnemyTeleported = 501,
    LerpEnemyPosition = 502,
    EnemyMoveAnimationComplete = 503,
    EnemyMovingAndEatingSquishy = 504,
    SquishyMovingIntoEnemyStart = 505,
    SquishyMovingIntoEnemyFinish = 506,
    AllEnemiesMoved = 507,
    CorpseVanished = 700,
    CorpseSpawned = 701,
    WallActivated = 800,
    LerpPlayerPosition = 900,
    PlayerMoveAnimationStateUpdated = 901,
    PlayerVictoryAnimationFinished = 902,
    PlayerDiedInLavaAnimationFinished = 903,
    AnalyticsSupress = 1000,
    SwitchToggled = 1100,
    CorpseVanishTutorialTriggered = 1200,
    CameraZoomInFinished = 1300,
    CameraZoomOutFinished = 1301,
    TutorialContinueButtonKlicked = 1302,
    MainMenuLevelNodesPlaced = 1400,
}
