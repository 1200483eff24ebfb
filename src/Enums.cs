/*
 * Enumerations shared across the game for camera focus, directions, enemy and game states,
 * highlight targets and level unlock state.
 */
using UnityEngine;

public enum CameraFocusMode {
    None,
    LastPlacedBridge,
    Player,
    Enemy,
    Goal,
    Spawnpoint
}

public enum Direction
{
    UP, DOWN, LEFT, RIGHT, UPLEFT, UPRIGHT, DOWNLEFT, DOWNRIGHT
}

public enum EnemyStates
{
    Idle,
    Moving
};

public enum GameState
{
    Running,
    Paused,
    LevelTransition,
    Loading
}

public enum HighlightTarget
{
    None,
    LastPlacedBridge,
    Player,
    Enemy,
    Goal,
    Spawnpoint,
    Switch,
    SPSwitch,
    Portal,
    TilePosition,
    Slimebar
}

public enum LevelUnlockState
{
    /// <summary>
    /// Values are explicit and none is 0, so a default value matches no named member.
    /// </summary>
    Undecided = -1,
    Locked = 1,
    Unlocked = 2,
    Finished = 3
}
