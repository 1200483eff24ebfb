using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in and the game keep static state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives the game through the example's host, as a player would.
/// </summary>
static class Play
{
    public static string Boot(string dataDir = null)
    {
        dataDir ??= Path.Combine(Path.GetTempPath(), "slime-tests", Path.GetRandomFileName());
        Host.Start(dataDir);
        return dataDir;
    }

    public static string Do(params string[] commands)
    {
        return string.Concat(commands.Select(Host.Execute));
    }

    /// <summary>
    /// A fresh start that skips the first levels and opens a level from the map.
    /// </summary>
    public static void Level(string name)
    {
        Boot();
        Do("click SkipYesButton", "click LevelSelectButton", "click " + name);
        Assert.Equal(name, Scene);
    }

    /// <summary>
    /// From the title screen, the skip offer declined: wins 0-01 (after its move tutorial) and
    /// 0-02, and goes on to the split level 0-15.
    /// </summary>
    public static void PlayToTheSplitLevel()
    {
        Do("click StartButton", "wait 2", "swipe right", "click MoveTutorialContinue", "swipe right", "swipe right", "swipe right", "wait 2", "click NextLevelButton",
            "swipe down", "swipe right", "swipe right", "swipe right", "swipe right", "swipe up", "wait 2", "click NextLevelButton");
        Assert.Equal("0-15", Scene);
    }

    public static string Scene => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
    public static GameManager GM => GameManager.instance;
    public static PlayerController Player => GM.player;

    public static GameObject Obj(string name) => Engine.AllObjects().First(go => go.name == name);

    public static T Find<T>() where T : Object => Object.FindObjectOfType<T>();

    public static Vector3Int Cell(int x, int y) => new Vector3Int(x, y, 0);
}
