using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using UnityEngine.Video;

/// <summary>
/// Plays the Unity player's part: boots the first scene, runs frames and turns commands into
/// touches and clicks.
/// </summary>
public static class Host
{
    /// <summary>
    /// Seconds of frames run after each input, so its animations and messages play out.
    /// </summary>
    const float Settle = 1.5f;

    public static void Start(string dataDir)
    {
        Engine.Reset();
        // A fresh process starts without the last run's static event subscribers.
        foreach (Type type in typeof(GameManager).Assembly.GetTypes())
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (typeof(Delegate).IsAssignableFrom(field.FieldType))
                    field.SetValue(null, null);
            }
        }
        System.IO.Directory.CreateDirectory(dataDir);
        Application.persistentDataPath = dataDir;
        Scenes.Register();
        Engine.Boot();
        Engine.Frame();
    }

    /// <summary>
    /// Runs one command; returns what it prints.
    /// </summary>
    public static string Execute(string line)
    {
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith("//"))
            return "";
        string rest = line.Trim().Substring(words[0].Length).Trim();
        switch (words[0])
        {
            case "show":
                return Show();
            case "click":
                GameObject target = Find(rest);
                if (target == null)
                    return "no active object named " + rest + "\n";
                // A click is input too: the frame it lands in has a key or button down.
                Input.SetAnyKey(true);
                Engine.Click(target);
                Engine.Frame();
                Input.SetAnyKey(false);
                Engine.Run(Settle);
                return "";
            case "set":
                string name = rest.Substring(0, rest.LastIndexOf(' '));
                string value = words[words.Length - 1];
                GameObject control = Find(name);
                if (control == null)
                    return "no active object named " + name + "\n";
                if (control.GetComponent<Slider>() != null)
                    control.GetComponent<Slider>().value = float.Parse(value, CultureInfo.InvariantCulture);
                else
                    control.GetComponent<Toggle>().isOn = bool.Parse(value);
                Engine.Run(Settle);
                return "";
            case "swipe":
                Vector3 dir = words[1] == "up" ? new Vector3(0, 1, 0) : words[1] == "down" ? new Vector3(0, -1, 0) : words[1] == "left" ? new Vector3(-1, 0, 0) : new Vector3(1, 0, 0);
                // Starts off the player's tile, on the tile behind it, and drags three tiles.
                Vector3 start = PlayerCenter() - dir;
                Drag(start, start + dir * 3);
                return "";
            case "throw":
                Vector3 from = PlayerCenter();
                Drag(from, from + new Vector3(Num(words[1]), Num(words[2]), 0));
                return "";
            case "tap":
                Vector3 tile = new Vector3(Num(words[1]) + 0.5f, Num(words[2]) + 0.5f, 0);
                Drag(tile, tile);
                return "";
            case "wait":
                Engine.Run(Num(words[1]));
                return "";
            case "pause":
                Engine.Pause(true);
                Engine.Pause(false);
                return "";
            case "quit":
                Engine.Quit();
                return "";
            default:
                return "unknown command: " + words[0] + "\n";
        }
    }

    static float Num(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    static GameObject Find(string name)
    {
        return Engine.AllObjects().FirstOrDefault(go => go.name == name && go.activeInHierarchy);
    }

    static Vector3 PlayerCenter()
    {
        PlayerController player = UnityEngine.Object.FindObjectOfType<PlayerController>();
        Vector3 center = player != null ? (Vector3)player.playerPos : Camera.main.transform.position;
        return new Vector3(Mathf.Floor(center.x) + 0.5f, Mathf.Floor(center.y) + 0.5f, 0);
    }

    /// <summary>
    /// One finger from one world point to another: down, moved over a few frames, up.
    /// </summary>
    static void Drag(Vector3 from, Vector3 to)
    {
        const int steps = 5;
        for (int i = 0; i <= steps + 1; i++)
        {
            Vector3 world = Vector3.Lerp(from, to, Mathf.Min(i, steps) / (float)steps);
            Vector3 screen = Camera.main.WorldToScreenPoint(world);
            TouchPhase phase = i == 0 ? TouchPhase.Began : i <= steps ? TouchPhase.Moved : TouchPhase.Ended;
            Input.SetTouches(new Touch { fingerId = 0, position = screen, phase = phase });
            Engine.Frame();
        }
        Input.SetTouches();
        Engine.Run(Settle);
    }

    public static string Show()
    {
        StringBuilder sb = new StringBuilder();
        Scene scene = SceneManager.GetActiveScene();
        GameManager gm = GameManager.instance;
        sb.AppendLine("scene: " + scene.name + "   game state: " + gm.gameState);
        if (!gm.noLoadNames.Contains(scene.name))
        {
            ShowBoard(sb, gm);
        }
        else
        {
            PlayerData data = gm.playerData;
            sb.AppendLine("menu: " + Menu.state + "   camera: " + Camera.main.transform.position);
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "options: sfx {0} (source {1}), music {2} (source {3}), sensitivity {4:0.##}, wall symbols {5}, vibration {6}, zoom {7}",
                data.sfxVolume, gm.sfxSource.volume, data.musicVolume, gm.musicSource.volume, data.swipeSensitivity, data.labelWalls, data.useVibration, data.zoomAmount));
            sb.AppendLine("map: " + string.Join(", ", UnityEngine.Object.FindObjectsOfType<LevelSelectNode>().Select(n =>
                n.levelName + " " + (Vector2)n.transform.position + (n.starSprite.enabled ? " star" : ""))));
        }
        sb.AppendLine("visible: " + string.Join(", ", Engine.AllObjects().Where(go => go.activeInHierarchy && (IsPanel(go.name) || go.GetComponent<VideoPlayer>()?.isPlaying == true)).Select(go => go.GetComponent<VideoPlayer>() is VideoPlayer vp ? go.name + " (video " + vp.clip.name + ")" : go.name)));
        foreach (Text t in UnityEngine.Object.FindObjectsOfType<Text>().Where(t => !string.IsNullOrEmpty(t.text)))
            sb.AppendLine("text " + t.name + ": " + t.text.Replace("\n", " "));
        foreach (TMP_Text t in UnityEngine.Object.FindObjectsOfType<TMP_Text>().Where(t => !string.IsNullOrEmpty(t.text) && t.GetComponent<RectTransform>() != null))
            sb.AppendLine("text " + t.name + ": " + t.text);
        sb.AppendLine("device: last sound " + gm.sfxSource.lastPlayedClip?.name + ", vibrations " + string.Join(" ", AndroidJavaObject.vibrations) + " ms");
        sb.AppendLine("levels: " + string.Join(", ", Scenes.Levels.Select(l => l + " " + gm.playerData.GetLevelData(l).unlockState)));
        sb.AppendLine("branches: " + string.Join(", ", gm.playerData.unlockedBranches) + "   last played: " + gm.playerData.lastPlayedLevel);
        return sb.ToString();
    }

    static bool IsPanel(string name)
    {
        return name.EndsWith("Panel") || name.EndsWith("Screen") || name.EndsWith("Tutorial") || name.EndsWith("Hint")
            || name == "PauseMenu" || name.StartsWith("HelpImage") || name == "SlimeLow" || name == "SlimeHigh" || name == "WalkTarget(Clone)";
    }

    static void ShowBoard(StringBuilder sb, GameManager gm)
    {
        PlayerController player = gm.player;
        SpawnPointController companion = gm.theSpawnPoint;
        BoundsInt bounds = gm.tilemap.cellBounds;
        List<Vector3Int> switches = UnityEngine.Object.FindObjectsOfType<SwitchObject>().Select(s => s.tilemapPosition).ToList();
        for (int y = bounds.yMax - 1; y >= bounds.yMin; y--)
        {
            StringBuilder row = new StringBuilder();
            for (int x = bounds.xMin; x < bounds.xMax; x++)
            {
                Vector3Int cell = new Vector3Int(x, y, 0);
                row.Append(Cell(gm, cell, player, companion, switches));
            }
            sb.AppendLine(row.ToString());
        }
        sb.AppendLine("player: " + player.playerPos + " " + player.state + " lives " + player.lives
            + "   companion: " + (companion != null ? companion.tilePosition + " " + companion.state : "none"));
        sb.AppendLine("camera: " + Camera.main.transform.position);
        foreach (EnemyController enemy in EnemyController.activeEnemies)
            sb.AppendLine("enemy: " + enemy.currentTilePosition + " " + enemy.state);
    }

    static char Cell(GameManager gm, Vector3Int cell, PlayerController player, SpawnPointController companion, List<Vector3Int> switches)
    {
        if (player.playerPos == cell && player.state != PlayerController.PlayerStates.Suspended)
            return 'P';
        if (EnemyController.activeEnemies.Any(e => e.currentTilePosition == cell))
            return 'E';
        if (companion != null && companion.tilePosition == cell && companion.state != SpawnPointState.Dissolved)
            return 'C';
        if (CorpseController.activeCorpses.Any(c => c.tilePosition == cell))
            return '=';
        if (WallObject.IsWallAt(cell))
            return 'W';
        if (PortalController.tilesWithPortals.Contains(cell))
            return 'o';
        if (switches.Contains(cell))
            return 's';
        TileBase tile = gm.tilemap.GetTile(cell);
        if (tile == null)
            return ' ';
        if (tile.name == "Target")
            return 'G';
        if (gm.IsTileLava(tile))
            return '~';
        return GameManager.IsTileWalkable(cell) ? '.' : '#';
    }
}
