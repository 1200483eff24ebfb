/*
 * Persistent singleton that starts the game, owns the saved player data, loads scenes, sets up
 * each level and answers tile and path queries for other components. The first instance runs
 * FirstInit: it loads the save file, loads the "Menu" scene additively to read the level order,
 * subscribes to hub messages and then calls AlwaysInit. Each later scene brings its own
 * GameManager, which Awake destroys after it hands its scene references to the surviving instance
 * through InitAfterFirst, so AlwaysInit runs again for every level. Level wins update unlock
 * state, LoadNextLevel picks the next scene, and LoadRoutine shows the loading screen and, for two
 * named levels, the intro or outro video. Queued hub messages are drained once per frame in
 * LateUpdate.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using UnityEngine.Video;

public class GameManager : MonoBehaviour
{
    public static event System.Action<List<ProgressionBranch>> EnteredMainMenuWithUnlockedProgressionBranches;
    public static event System.Action<string> MainMenuLoaded;

    /// <summary>
    /// Full path of the binary save file, set in FirstInit and shared by SavePlayerData and
    /// LoadPlayerData.
    /// </summary>
    private static string datapath;
    /// <summary>
    /// Becomes true only after the Menu scene has loaded once and its level order has been read;
    /// until then, later GameManager copies skip InitAfterFirst and the menu events in
    /// SceneManager_activeSceneChanged stay silent.
    /// </summary>
    private static bool firstLoadExecuted = false;
    private static GameManager _instance;
    /// <summary>
    /// Only logs a warning when no instance exists and still returns null, so callers must cope
    /// with a null result.
    /// </summary>
    public static GameManager instance
    {
        get
        {
            if (_instance == null)
            {
                Debug.LogWarning("Game Manager is null, this should not be happenging");
            }
            return _instance;
        }
    }

    public bool tutorialsEnabled = false;
    public MessageHub messageHub;
    public UIController ui;
    public AnalyticsManager analytics;
    public StartPointObject startPoint;
    private Coroutine level_time_count_routine;
    private Coroutine timeout_routine;
    public VideoClip intro;
    public VideoClip outro;

    private CameraController _cameraController;
    private TutorialController tutorials;


    private PlayerData _playerData;

    public LayerMask mainCameraRenderMask;

    /// <summary>
    /// Seconds without touch or key input before the "still there" timeout panel opens; the
    /// float.MaxValue default means the timeout in practice never fires unless a value is set.
    /// </summary>
    public float timeoutTime = float.MaxValue;

    /// <summary>
    /// The first GameManager becomes the singleton; every later copy, which arrives with a newly
    /// loaded scene, passes its scene references on and is destroyed.
    /// </summary>
    private void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
            FirstInit();
        }
        else
        {
            if (firstLoadExecuted)
            {
                _instance.InitAfterFirst(this);
            }
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Whole seconds spent in the current level, counted by CountLevelTimeRoutine.
    /// </summary>
    private float currentLevelTime = 0;
    /// <summary>
    /// Seconds since the last input, raised by TimeoutRoutine and reset in Update.
    /// </summary>
    private float currentTimeoutTime = 0;
    private bool levelActive = false;
    private void Update()
    {
        // Any touch or key this frame counts as activity and restarts the idle count.
        if (Input.touches.Length > 0 || Input.anyKey)
        {
            currentTimeoutTime = 0;
        }

    }

    private void FirstInit()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // Stops touches from also raising mouse events, so touch input is only handled once.
        Input.simulateMouseWithTouches = false;
        messageHub = new MessageHub();

        GameObject uiPrefab = Resources.Load("UIPrefab") as GameObject;
        ui = GameObject.Instantiate(uiPrefab).GetComponent<UIController>();

        SceneManager.sceneLoaded += SceneManager_sceneLoaded;
        SceneManager.activeSceneChanged += SceneManager_activeSceneChanged;

        // The scene list supplies defaultUnlockedLevels to InitializeLevelStates.
        sceneList = Resources.Load<SceneList>("NOWRITE_curr_scenes_list");
        datapath = Application.persistentDataPath + "/blonksavegame.bin";
        firstLoadExecuted = false;
        LoadPlayerData();
        // Has to follow LoadPlayerData, because it reads the loaded labelWalls setting.
        SwitchObject.SYMBOLS_ENABLED = playerData.labelWalls;
        // Loads Menu additively; SceneManager_sceneLoaded then reads the level order from it and
        // unloads it again if another scene is active.
        LoadMainMenuAsync();
        FinishFirstInit();
    }

    

    public GameState gameState;

    public string lastLevelPlayed;

    private Coroutine spitRoutine;

    private void FinishFirstInit()
    {
        firstLoadExecuted = false;

        tutorials = GetComponent<TutorialController>();

        // Fresh static lists, so no corpse or enemy from an earlier run stays registered.
        CorpseController.activeCorpses = new List<CorpseController>();
        EnemyController.activeEnemies = new List<EnemyController>();

        CameraController.StaticInit();

        analytics = new AnalyticsManager();

        // Keeps this object alive across single-mode scene loads, so it survives while later
        // scenes bring their own copies.
        DontDestroyOnLoad(this);

        // The final true argument is passed to every registration here.
        MessageHub.StartListening(MessageType.LevelFailed, OnLevelFailed, MethodPriority.AfterUI, true);


        // The two LevelBeingReset handlers are registered at different priorities (Filter and
        // AfterUI), so the hub's priority order decides which one runs first.
        MessageHub.StartListening(MessageType.LevelBeingReset, OnLevelBeingReset_Early, MethodPriority.Filter, true);
        MessageHub.StartListening(MessageType.LevelBeingReset, OnLevelBeingReset_Late, MethodPriority.AfterUI, true);
        MessageHub.StartListening(MessageType.UILevelResetComplete, OnLevelResetComplete, true);


        MessageHub.StartListening(MessageType.LevelWon, OnLevelWon, true);


        MessageHub.StartListening(MessageType.GamePaused, OnGamePaused, true);
        MessageHub.StartListening(MessageType.GameUnpaused, OnGameUnpaused, true);

        // Needs both the loaded player data and sceneList, so it runs after LoadPlayerData and the
        // sceneList load in FirstInit.
        InitializeLevelStates();

        ui.FirstInit();
        tutorials.FirstInit();
        AlwaysInit();
        // Broadcast last, after the UI, tutorials and per-level setup have been initialised.
        messageHub.BroadcastImmediate(new Message(MessageType.GameInitialized, null));
    }

    private void OnGamePaused(Message obj)
    {
        gameState = GameState.Paused;
    }

    private void OnGameUnpaused(Message obj)
    {
        gameState = GameState.Running;
    }

    /// <summary>
    /// Saves both when the app is paused and when it resumes, because the flag is ignored.
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
        SavePlayerData();
    }

    private void OnApplicationQuit()
    {
        SavePlayerData();
    }

    Coroutine loadRoutine = null;
    private void LoadMainMenuAsync()
    {
        // When Menu is already the active scene, no extra additive copy is loaded.
        if (SceneManager.GetActiveScene().name == "Menu")
        {
            return;
        }
        loadRoutine = StartCoroutine(LoadRoutine(SceneManager.LoadSceneAsync("Menu", LoadSceneMode.Additive)));
    }

    private void SceneManager_activeSceneChanged(Scene current, Scene next)
    {
        // The menu events fire only on a return to Menu after the first menu load, not during
        // startup.
        if (next.name == "Menu" && firstLoadExecuted)
        {
            if (MainMenuLoaded != null)
            {
                MainMenuLoaded(lastLevelPlayed);
            }
            // The split and unite checks are separate, so the event can be raised twice in one
            // visit when both branches are unlocked and neither animation has played.
            if (!playerData.levelBranchSplitAnimationPlayed && playerData.unlockedBranches.Contains(ProgressionBranch.Portals))
            {
                if (EnteredMainMenuWithUnlockedProgressionBranches != null)
                {
                    EnteredMainMenuWithUnlockedProgressionBranches(playerData.unlockedBranches);
                }
            }
            if(!playerData.levelBranchUniteAnimationPlayed && playerData.unlockedBranches.Contains(ProgressionBranch.Final))
            {
                if (EnteredMainMenuWithUnlockedProgressionBranches != null)
                {
                    EnteredMainMenuWithUnlockedProgressionBranches(playerData.unlockedBranches);
                }
            }
        }
        // Updated after the events, so MainMenuLoaded receives the name of the scene that was
        // active before Menu.
        lastLevelPlayed = next.name;
    }

    private void SceneManager_sceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // The first Menu load is only used to read the level order and find the menu root object.
        if (scene.name == "Menu" && !firstLoadExecuted)
        {
            LoadLevelOrder(scene);
            firstLoadExecuted = true;
            menuRoot = FindObjectOfType<Menu>().gameObject;
            // When the game started in another scene, the additively loaded Menu is unloaded again
            // once its data has been read.
            if (SceneManager.GetActiveScene().name != "Menu")
            {
                SceneManager.UnloadSceneAsync("Menu");
            }
        }
        else if(scene.name != "Menu" || !firstLoadExecuted)
        {
            // Reached only for scenes other than Menu; non-level scenes in noLoadNames raise no
            // LevelInitialized.
            if (!noLoadNames.Contains(scene.name))
            {
                // The payload is the build index of the active scene, not of the scene that was
                // just loaded.
                messageHub.BroadcastImmediate(new Message(MessageType.LevelInitialized, SceneManager.GetActiveScene().buildIndex));
            }
            
        }

        
    }


    private void LoadLevelOrder(Scene scene)
    {
        GameObject[] rootGameObjects = scene.GetRootGameObjects();
        foreach(GameObject go in rootGameObjects)
        {
            // Each root object that has a LevelSelectController in its hierarchy loads its level
            // order.
            if(go.GetComponentInChildren<LevelSelectController>() != null)
            {
                go.GetComponentInChildren<LevelSelectController>().LoadLevelOrder();
            }
        }
        
    }

    private void SavePlayerData()
    {
        FileStream fileStream = null;
        try
        {
            // FileMode.Create overwrites any existing save. Only IOException is caught, so other
            // exceptions from Serialize pass to the caller.
            fileStream = new FileStream(datapath, FileMode.Create);
            BinaryWriter writer = new BinaryWriter(fileStream);
            _playerData.Serialize(writer);
        }
        catch (IOException e)
        {
            Debug.LogException(e);
        }
        finally
        {
            if(fileStream != null)
                fileStream.Close();
        }
        
    }

    private void LoadPlayerData()
    {
        if (File.Exists(datapath))
        {
            FileStream fileStream = null;
            try
            {
                // Any exception while reading, including a corrupt or old-format file, is caught
                // and replaced with fresh data holding only the Default branch; the next save then
                // overwrites the file.
                fileStream = new FileStream(datapath, FileMode.Open);
                BinaryReader reader = new BinaryReader(fileStream);
                _playerData = PlayerData.Deserialize(reader);
            }
            catch (System.Exception e)
            {
                _playerData = new PlayerData();
                _playerData.unlockedBranches.Add(ProgressionBranch.Default);
                Debug.LogException(e);
            }
            if(fileStream != null)
                fileStream.Close();
        }
        else
        {
            // A new game starts with only the Default branch unlocked.
            _playerData = new PlayerData();
            _playerData.unlockedBranches.Add(ProgressionBranch.Default);
        }
        
    }

    private void InitializeLevelStates()
    {
        foreach (LevelData levelData in playerData.levels.Values)
        {
            // Only levels still Undecided get a state from the default-unlocked list, so Locked,
            // Unlocked or Finished states from the save are kept.
            if (levelData.unlockState == LevelUnlockState.Undecided)
            {
                if (sceneList.defaultUnlockedLevels.Contains(levelData.name))
                {
                    levelData.unlockState = LevelUnlockState.Unlocked;
                }
                else
                {
                    levelData.unlockState = LevelUnlockState.Locked;
                }
            }
        }
    }

    
    

    private void OnLevelWon(Message obj)
    {
        // Ends CountLevelTimeRoutine's loop at its next one-second tick.
        levelActive = false;
        gameState = GameState.LevelTransition;
        LevelData currLevel = playerData.GetLevelData(SceneManager.GetActiveScene().name);
        currLevel.SetUnlockState(LevelUnlockState.Finished);

        // Unlocks the next level in the same branch. For example, with progressionBranchID 3 in a
        // branch of 10 levels, index 4 becomes Unlocked if it was Locked and becomes
        // lastPlayedLevel; the last level of a branch (ID 9) changes neither.
        if (currLevel.progressionBranchID + 1 < levelProgression[currLevel.progressionBranch].Count)
        {
            if (levelProgression[currLevel.progressionBranch][currLevel.progressionBranchID + 1].unlockState == LevelUnlockState.Locked)
            {
                levelProgression[currLevel.progressionBranch][currLevel.progressionBranchID + 1].SetUnlockState(LevelUnlockState.Unlocked);
            }
            // Stored here so LoadNextLevel can skip SaveLastPlayedLevel and keep this value.
            playerData.lastPlayedLevel = levelProgression[currLevel.progressionBranch][currLevel.progressionBranchID + 1].name;
        }
        // Finishing the level named by levelSplitName unlocks four branches; the Contains checks
        // keep the list free of duplicates.
        if (currLevel.name == levelSplitName)
        {
            if (!playerData.unlockedBranches.Contains(ProgressionBranch.Enemies))
                playerData.unlockedBranches.Add(ProgressionBranch.Enemies);
            if (!playerData.unlockedBranches.Contains(ProgressionBranch.Portals))
                playerData.unlockedBranches.Add(ProgressionBranch.Portals);
            if (!playerData.unlockedBranches.Contains(ProgressionBranch.SpawnPointSwitch))
                playerData.unlockedBranches.Add(ProgressionBranch.SpawnPointSwitch);
            if (!playerData.unlockedBranches.Contains(ProgressionBranch.DefaultHard))
                playerData.unlockedBranches.Add(ProgressionBranch.DefaultHard);
        }
        // Final unlocks once the finished-level count reaches numberOfLevelsForUnite (45 by
        // default) and stays unlocked after that.
        if (playerData.numberOfFinishedLevels >= numberOfLevelsForUnite)
        {
            if (!playerData.unlockedBranches.Contains(ProgressionBranch.Final))
                playerData.unlockedBranches.Add(ProgressionBranch.Final);

        }

        // Sends the whole-second level time from CountLevelTimeRoutine.
        analytics.AggregateLevelCompleteData("time_taken", currentLevelTime, true);
    }

    private IEnumerator TimeoutRoutine()
    {
        while (true)
        {
            
            // Counts one per second. With timeoutTime 60 and no input, the count exceeds 60 on the
            // 61st tick and the panel opens.
            currentTimeoutTime++;
            // The static timeoutTriggered flag keeps the panel from opening again until AlwaysInit
            // clears it.
            if (!StillTherePanelController.timeoutTriggered && currentTimeoutTime > timeoutTime)
            {
                // Non-level scenes and a player in the Locked state never time out.
                if (!noLoadNames.Contains(SceneManager.GetActiveScene().name) && FindObjectOfType<PlayerController>().state != PlayerController.PlayerStates.Locked)
                {
                    ui.timeOutPanel.TriggerTimeout();
                }
            }


            yield return new WaitForSeconds(1);
        }
    }

    private void OnLevelResetComplete(Message obj)
    {
        // Corpse ids start again from 0 after every reset.
        CorpseController.NextCorpseUID = 0;
        MessageHub.PushQueue(new Message(MessageType.LevelReinitialized, null));
        // Non-level scenes keep their current game state.
        if (!GameManager.instance.noLoadNames.Contains(SceneManager.GetActiveScene().name))
            GameManager.instance.gameState = GameState.Running;
    }

    private void OnLevelBeingReset_Early(Message obj)
    {
        WallObject.Init();
    }

    /// <summary>
    /// Puts the player back on the start tile in both tile and world coordinates, then restores the
    /// spawn point.
    /// </summary>
    private void OnLevelBeingReset_Late(Message obj)
    {
        PlayerController pc = FindObjectOfType<PlayerController>();
        pc.playerPos = startPoint.tilePosition;
        pc.transform.position = tilemap.CellToWorld(startPoint.tilePosition);
        SetStartingSpawnPointPosition();
    }

    /// <summary>
    /// Runs on the persistent instance with the copy from the new scene, which Awake destroys right
    /// after; it copies the scene-bound references before AlwaysInit uses them.
    /// </summary>
    private void InitAfterFirst(GameManager otherManager)
    {
        tilemap = otherManager.tilemap;
        nextLevelToLoad = otherManager.nextLevelToLoad;
        spawnPointObject = otherManager.spawnPointObject;
        defaultTile = otherManager.defaultTile;
        theSpawnPoint = otherManager.theSpawnPoint;
        AlwaysInit();
    }

    private void AlwaysInit()
    {
        // Stops the previous level's timers so they never run twice.
        if(level_time_count_routine != null)
        {
            StopCoroutine(level_time_count_routine);
        }
        if(timeout_routine != null)
        {
            StopCoroutine(timeout_routine);
        }


        ui.AlwaysInit(SceneManager.GetActiveScene().name);

        analytics.AlwaysInit();
        // Menus and credits only get UI and analytics setup; everything below needs a level scene.
        if (noLoadNames.Contains(SceneManager.GetActiveScene().name))
        {
            return;
        }
        startPoint = FindObjectOfType<StartPointObject>();
        
        PortalController.tilesWithPortals = new List<Vector3Int>();

        if (noLoadNames.Contains(SceneManager.GetActiveScene().name))
        {
            return;
        }

        // A new dissolve particle system is created for every level.
        spawnPointDissovelPS = GameObject.Instantiate(spawnPointDissovelPSPrefab).GetComponent<ParticleSystem>();

        foreach (TileUpdater tu in FindObjectsOfType<TileUpdater>())
        {
            tu.Init();
        }


        animatedLavaTiles = new List<TileAnimationData>();
        // Goes through every cell in the tilemap bounds; the upper limits are exclusive.
        for (int y = tilemap.cellBounds.yMin;
        y < tilemap.cellBounds.yMax; y++)
        {
            for (int x = tilemap.cellBounds.xMin; x < tilemap.cellBounds.xMax; x++)
            {
                Vector3Int t = new Vector3Int(x, y, 0);
                TileBase tb = tilemap.GetTile(t);
                if (tb == null)
                {
                    continue;
                }
                else if (tb.name == "Ground")
                {
                    // Placeholder tiles are swapped by name: Ground for a random floor tile, both
                    // lava names for a random lava tile, and Wall for wallTile.
                    tilemap.SetTile(t, floorTiles[Random.Range(0, floorTiles.Length)]);
                }
                else if (tb.name == "Lava 0" || tb.name == "Lava")
                {
                    tilemap.SetTile(t, lavaTiles[Random.Range(0,lavaTiles.Length)]);
                }
                else if (tb.name == "Wall")
                {
                    tilemap.SetTile(t, wallTile);
                }
            }
        }

        levelActive = true;
        currentTimeoutTime = 0f;
        StillTherePanelController.timeoutTriggered = false;
        // Both timers are started after the idle count and timeout flag are reset, so a new level
        // never starts in a timed-out state.
        level_time_count_routine = StartCoroutine(CountLevelTimeRoutine());
        timeout_routine = StartCoroutine(TimeoutRoutine());

        // Enemy ids are reset before each enemy's Init, so ids start over in every level.
        EnemyController.ResetLUID();
        EnemyController[] enemies = FindObjectsOfType<EnemyController>();
        foreach(EnemyController enemy in enemies)
        {
            enemy.Init();
        }
       
        CorpseController.NextCorpseUID = 0;
        CorpseController.activeCorpses = new List<CorpseController>();

        // Has to be set before SetStartingSpawnPointPosition, which reads playerPosition through
        // this field.
        player = FindObjectOfType<PlayerController>();

        SetStartingSpawnPointPosition();

        gameState = GameState.Running;

        WallObject.Init();

        SwitchObject.switchCount = 0;

        tilemap.gameObject.GetComponent<TilemapRenderer>().sortingLayerName = "background";
        // Forces a garbage collection once level setup is complete.
        System.GC.Collect();
    }
    /// <summary>
    /// Counts whole seconds while levelActive holds; the first increment comes one second in, so a
    /// win at 2.5 s records 2.
    /// </summary>
    IEnumerator CountLevelTimeRoutine()
    {
        currentLevelTime = 0;
        while (levelActive)
        {
            yield return new WaitForSeconds(1);
            currentLevelTime++;
        }
        // Cleared so AlwaysInit will not try to stop a routine that has already ended.
        level_time_count_routine = null;
    }


    private void SetStartingSpawnPointPosition()
    {
        // When the scene has no spawn point, one is created at the start tile and reported as
        // starting in the player's location.
        theSpawnPoint = FindObjectOfType<SpawnPointController>();
        if (theSpawnPoint == null)
        {
            theSpawnPoint = Instantiate(spawnPointObject, startPoint.tilePosition, Quaternion.identity).GetComponent<SpawnPointController>();


            MessageHub.PushQueue(new Message(MessageType.SpawnPointStartedInPlayerLocation, GameManager.instance.tilemap.WorldToCell(startPoint.transform.position)));
        }
        else
        {
            Vector3Int ogPos;
            // Uses the spawn point's stored start position when it has one; otherwise its current
            // world position is converted to a cell.
            if (!theSpawnPoint.hasStartPos)
            {
                ogPos = tilemap.WorldToCell(theSpawnPoint.transform.position);
            }
            else
            {
                ogPos = theSpawnPoint.startPos;
            }
            theSpawnPoint.SetOGPos(ogPos);
            // Compares startPos with the player's tile to choose which start message is queued.
            if (theSpawnPoint.startPos != playerPosition)
            {

                MessageHub.PushQueue(new Message(MessageType.SpawnPointStartedInNonPlayerLocation, ogPos));
            }
            else
            {
                MessageHub.PushQueue(new Message(MessageType.SpawnPointStartedInPlayerLocation, ogPos));
            }
        }
    }


    /// <summary>
    /// True for every tile whose name begins with "Lava", which covers "Lava", "Lava 0" and any
    /// other such variant.
    /// </summary>
    public bool IsTileLava(TileBase tile)
    {
        if (tile.name.StartsWith("Lava"))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// A cell is blocked when it is empty, has one of three blocking tile names, or holds a
    /// WallObject.
    /// </summary>
    public static bool IsTileWalkable(Vector3Int coords)
    {
        TileBase tb = GameManager.instance.tilemap.GetTile(coords);
        if (tb == null || tb.name == "Wall" || tb.name == "schwarze_wand_tile" || tb.name == "schwarze_wand_tile_mit_rand" || WallObject.IsWallAt(coords))
        {
            return false;
        }
        return true;
    }

    public static Vector3Int NOVEC = new Vector3Int(int.MinValue, int.MinValue, int.MinValue);

    /// <summary>
    /// A* search over tilemap cells with step cost 1 and straight-line distance as the heuristic.
    /// On success, path holds every cell from the first step through endPoint, without startPoint;
    /// if start equals end, it is found at once and path is empty.
    /// </summary>
    public bool FindPathByAStar(Vector3Int startPoint, Vector3Int endPoint, out List<Vector3Int> path)
    {
        path = new List<Vector3Int>();
        bool result = false;

        // open and closed lists
        List<AstarNode> open = new List<AstarNode>();
        List<AstarNode> closed = new List<AstarNode>();

        AstarNode currentNode = null;

        open.Add(new AstarNode(0, Vector3Int.Distance(startPoint, endPoint), startPoint));

        // loop throug the open list starting from the start position (while loop since we are changing the open list)
        while (open.Count > 0)
        {
            // open stays sorted by f_cost, so open[0] is always the cheapest node to expand.
            open[0].GetNeighbours(out Vector3Int[] neighbours);
            foreach (Vector3Int neighbour in neighbours)
            {
                // if neighbour is in closed list continue - already traversed
                if (closed.FirstOrDefault(n => n == neighbour) != null)
                    continue;

                TileBase currentNeighbourTile = tilemap.GetTile(neighbour);


                // don't bother with walls and portals - unwalkable tiles and lava count as obstacles unless a corpse lies on them
                if (currentNeighbourTile == null || WallObject.IsWallAt(neighbour) || ((!IsTileWalkable(neighbour) || IsTileLava(currentNeighbourTile)) && CorpseController.activeCorpses.FirstOrDefault(c => c.tilePosition == neighbour) == null) || PortalController.tilesWithPortals.Contains(neighbour))
                {
                    // Blocked cells go into closed with a cost of 5000, so the closed check skips
                    // them on later visits.
                    closed.Add(new AstarNode(5000, 5000, neighbour));    // add to closed
                    continue;
                }

                // check if the neighbour is already in the open list
                AstarNode existing = open.FirstOrDefault(n => n == neighbour);
                if (existing == null)
                {
                    // create a new Astar node
                    open.Add(new AstarNode(open[0].g_cost + 1, Vector3Int.Distance(neighbour, endPoint), neighbour, open[0]));
                }
                // already in open list - need to update
                else if (existing != null)
                {
                    float new_g = open[0].g_cost + 1;
                    // A cheaper route to a node already in open changes its parent and g cost.
                    if (new_g + existing.h_cost < existing.f_cost)
                    {
                        // update this node
                        existing.Update(open[0], new_g);
                    }
                }
            }
            // add the current central on to the closed list
            closed.Add(open[0]);
            currentNode = open[0];

            // remove the current node from the open list
            open.RemoveAt(0);

            // sort the open list ascending on the f-value
            open = open.OrderBy(val => val.f_cost).ToList();

            // check if we reached the goal
            if (currentNode == endPoint)
            {
                result = true;
                break;
            }
        }

        // reconstruct the path if we found anything
        if (!result)
            return result;

        AstarNode pathNode = currentNode;


        // The start node has no previous node, so it is left out of the path.
        while (pathNode.previous != null)
        {
            path.Add(pathNode.position);
            pathNode = pathNode.previous;
        }
        // the path is built from the goal back to the start, so reverse it
        path.Reverse();

        return result;
    }

    private void OnLevelFailed(Message obj)
    {
        gameState = GameState.LevelTransition;
    }
    
    [SerializeField] private GameObject walkSequenceTargetPrefab;
    private GameObject walkSequenceTarget;

    private float minTimeForLoadingScreenShow = 0.3f;

    public float minSensitivity = 4f;
    public float maxSensitivity = 25f;

    #region GRAPHICS
    public Sprite gitterSprite;
    public Sprite wallSprite;
    #endregion

    public Tilemap tilemap;

    public Sprite[] wallSprites;
    public Sprite[] innerSwitchSprites;
    public Sprite[] innerSwitchSpritesLava;
    public Sprite[] wallSpritesLava;


    public GameObject spawnPointObject;

    public SpawnPointController theSpawnPoint;

    public Tile defaultTile;

    public GameObject spawnPointDissovelPSPrefab;
    [HideInInspector] public ParticleSystem spawnPointDissovelPS;

    [SerializeField] private Tile[] floorTiles;
    [SerializeField] private TileBase[] lavaTiles;
    [SerializeField] private Tile wallTile;


    private List<TileAnimationData> animatedLavaTiles;

    #region AUDIO
    public AudioClip moveSound;
    public AudioClip throwSpawnPointSound;
    public AudioClip spawnPointDissolveSound;
    public AudioClip playerDeathSound;
    public AudioClip buttondownSound;
    public AudioClip gameOverSound;
    public AudioClip sinkSound;
    public AudioClip wallBumpSound;
    public AudioClip winningLevelSound;
    public AudioSource sfxSource;
    public AudioSource musicSource;
    #endregion

    #region PLAYER
    public PlayerController player;
    #endregion

    /// <summary>
    /// The ordered levels of each branch; a level's progressionBranchID is its index in this list.
    /// </summary>
    public Dictionary<ProgressionBranch, List<LevelData>> levelProgression;

    /// <summary>
    /// The value "default" means the next level follows levelProgression; any other value names a
    /// fixed scene for LoadNextLevel.
    /// </summary>
    [SerializeField] string nextLevelToLoad = "default";

    [SerializeField] string levelSplitName = "0-15";

    [SerializeField] public int numberOfLevelsForUnite = 45;

    public List<string> blockingTiles = new List<string> { "Wall", "schwarze_wand_tile", "schwarze_wand_tile_mit_rand"};
    /// <summary>
    /// Scenes that are not levels: they skip level setup, LevelInitialized, the timeout and the
    /// last-played save.
    /// </summary>
    public List<string> noLoadNames = new List<string> { "Menu", "Credits", "" };

    public SceneList sceneList;

    

    public Vector3Int playerPosition
    {
        get
        {
            return player.playerPos;
        }
    }


    public CameraController cameraController
    {
        get
        {
            return _cameraController;
        }
    }
    public void SetCamera(CameraController cam)
    {
        _cameraController = cam;
    }

    

    public PlayerData playerData
    {
        get
        {
            return _playerData;
        }
    }

    public float CurrentLevelTime
    {
        get
        {
            return currentLevelTime;
        }
    }

    private GameObject menuRoot;
    private GameObject uiParent;
    public void PlaySfx(AudioClip audioClip, float volume = 1f)
    {
        sfxSource.PlayOneShot(audioClip, volume);
    }

  
    public void SetWalkSequenceTarget(Vector3Int tilemapPosition)
    {   
        // The marker is created on first use under this object and reused after that.
        if(walkSequenceTarget == null)
        {
            walkSequenceTarget = GameObject.Instantiate(walkSequenceTargetPrefab, this.transform);
        }
        walkSequenceTarget.SetActive(true);
        walkSequenceTarget.transform.position = tilemap.CellToWorld(tilemapPosition);
    }

    public void DeactivateWalkSequenceTarget()
    {
        if(walkSequenceTarget == null)
        {
        }
        else
        {
            // Moves the marker back onto the manager before it is hidden.
            walkSequenceTarget.transform.position = this.transform.position;
            walkSequenceTarget.SetActive(false);
        }
    }

    private void LateUpdate()
    {
        // Messages queued while the queue is being drained are handled in the same frame, because
        // Count is checked again on each pass; the return queue is drained after the message queue
        // is empty.
        while(messageHub != null && messageHub.messageQueue.Count > 0)
        {
            messageHub._PopQueue();
        }
        while (messageHub != null && messageHub.messageReturnQueue.Count > 0)
        {
            messageHub._PopReturnQueue();
        }
    }

    public void LoadScene(string name, bool supressAnalytics = false, bool supressLastPlayedLevelSave = false)
    {
        if (!supressLastPlayedLevelSave)
        {
            SaveLastPlayedLevel();
        }

        // Stays Loading until LoadRoutine sets Running.
        gameState = GameState.Loading;

        if (supressAnalytics)
        {
            messageHub.BroadcastImmediate(new Message(MessageType.AnalyticsSupress, null));
        }


        // Sent immediately, while the old scene is still active, so listeners can still reach its
        // objects.
        messageHub.BroadcastImmediate(new Message(MessageType.LevelUnloaded, SceneManager.GetActiveScene().name));
        messageHub.Flush();


        // Only one load routine is kept; a newer load stops the coroutine that watches the older
        // one.
        if(loadRoutine != null)
        {
            StopCoroutine(loadRoutine);
        }

        // Single-mode loading replaces every open scene, including an additively loaded Menu.
        loadRoutine = StartCoroutine(LoadRoutine(SceneManager.LoadSceneAsync(name)));
    }

    private void SaveLastPlayedLevel()
    {
        string currLevelName = SceneManager.GetActiveScene().name;
        if (!noLoadNames.Contains(currLevelName))
        {
            playerData.lastPlayedLevel = currLevelName;
        }
    }

    public void LoadScene(int index, bool supressLastPlayedLevelSave = false)
    {
        if (!supressLastPlayedLevelSave)
        {
            SaveLastPlayedLevel();
        }
        gameState = GameState.Loading;
        messageHub.BroadcastImmediate(new Message(MessageType.LevelUnloaded, SceneManager.GetActiveScene().name));
        messageHub.Flush();

        if (loadRoutine != null)
        {
            StopCoroutine(loadRoutine);
        }

        loadRoutine = StartCoroutine(LoadRoutine(SceneManager.LoadSceneAsync(index)));
    }

    /// <summary>
    /// Keeps the loading screen up until the async load finishes, then plays the intro when the new
    /// active scene is "0-01".
    /// </summary>
    private IEnumerator LoadRoutine(AsyncOperation loadSceneOperation)
    {
        ui.gameObject.SetActive(true);
        ui.loadingScreen.gameObject.SetActive(true);
        while (!loadSceneOperation.isDone)
        {
            yield return null;
        }

        if (SceneManager.GetActiveScene().name == "0-01")
        {
            // A far clip plane of 1 leaves almost nothing of the scene visible behind the video
            // drawn on the camera's near plane.
            Camera.main.farClipPlane = 1;
            if (uiParent == null)
            {
                uiParent = GameObject.Find("UIPrefab(Clone)").gameObject;
            }
            Utility.AdjustAudioVolume(musicSource, 0f, 0.5f, this);
            VideoPlayer vp = CreateVideoPlayer(intro);

            vp.loopPointReached += OnIntroOver;
            // Waits for Prepare, started in CreateVideoPlayer, to finish before playing.
            do
            {
                yield return null;
            }
            while (!vp.isPrepared);
            vp.Play();
            uiParent.SetActive(false);
        }
        // Set as soon as the load (and any intro start) is done; the intro may still be playing.
        gameState = GameState.Running;
        ui.loadingScreen.gameObject.SetActive(false);
        loadRoutine = null;
    }

    /// <summary>
    /// Undoes the intro setup: hides the video, restores the saved music volume, shows the UI again
    /// and resets the far clip plane.
    /// </summary>
    private void OnIntroOver(VideoPlayer source)
    {
        source.enabled = false;
        Utility.AdjustAudioVolume(musicSource, GameManager.instance.playerData.musicVolume, 0.5f, this);
        uiParent.SetActive(true);
        Camera.main.farClipPlane = 1000;
    }

    /// <summary>
    /// After the outro, the settings are restored and the game returns to the menu.
    /// </summary>
    private void OnOutroOver(VideoPlayer source)
    {
        Utility.AdjustAudioVolume(musicSource, GameManager.instance.playerData.musicVolume, 0.5f, this);
        Camera.main.farClipPlane = 1000;
        LoadScene("Menu");
    }

    public void LoadNextLevel()
    {
        // The scene named "5-10" plays the outro; every other level loads the next level in its
        // branch, or Menu after the last one. With progressionBranchID 9 in a branch of 10, 9 < 9
        // is false, so Menu loads.
        if (nextLevelToLoad == "default")
        {
            string currentLevelName = SceneManager.GetActiveScene().name;
            if(currentLevelName == "5-10")
            {
                StartCoroutine(PlayOutro());
            }
            else
            {
                LevelData currentLevelData = playerData.GetLevelData(currentLevelName);

                if (currentLevelData.progressionBranchID < levelProgression[currentLevelData.progressionBranch].Count - 1)
                {
                    // Skips SaveLastPlayedLevel so the next-level name stored by OnLevelWon is
                    // kept.
                    LoadScene(levelProgression[currentLevelData.progressionBranch][currentLevelData.progressionBranchID + 1].name, false, true);

                }
                else
                {
                    LoadScene("Menu");
                }
            }
        }
        else
        {
            LoadScene(nextLevelToLoad);
        }
    }

    /// <summary>
    /// Same video setup as the intro, but ends in OnOutroOver, which loads Menu.
    /// </summary>
    IEnumerator PlayOutro()
    {
        Camera.main.farClipPlane = 1;
        Utility.AdjustAudioVolume(musicSource, 0f, 0.5f, this);
        VideoPlayer vp = CreateVideoPlayer(outro);
        vp.loopPointReached += OnOutroOver;
        do
        {
            yield return null;
        }
        while (!vp.isPrepared);
        vp.Play();
        if (uiParent == null)
        {
            uiParent = GameObject.Find("UIPrefab(Clone)").gameObject;
        }
        uiParent.SetActive(false);
        yield return null;
    }

    private VideoPlayer CreateVideoPlayer(VideoClip clipToPlay)
    {
        GameObject go = new GameObject("Cutscene");
        // Briefly parenting to a Canvas at local zero puts the object at that canvas's origin;
        // unparenting keeps that world position.
        go.transform.parent = GameObject.FindObjectOfType<Canvas>().transform;
        go.transform.SetAsLastSibling();
        go.transform.localPosition = Vector3.zero;
        go.transform.parent = null;

        VideoPlayer vp = go.AddComponent<VideoPlayer>();
        vp.playOnAwake = false;
        vp.aspectRatio = VideoAspectRatio.Stretch;
        vp.targetCamera = Camera.main;
        // Drawn on the main camera's near plane and stretched to fill it. Prepare starts here, so
        // callers must wait for isPrepared before calling Play.
        vp.renderMode = VideoRenderMode.CameraNearPlane;
        vp.clip = clipToPlay;
        vp.waitForFirstFrame = false;
        vp.Prepare();
        return vp;
    }
}
