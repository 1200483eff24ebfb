using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using UnityEngine.Video;
using static Build;

/// <summary>
/// The game's scenes and prefabs, built in code the way the Unity project holds them. Art, sounds
/// and videos are blank placeholders with names.
/// </summary>
static class Scenes
{
    public static readonly string[] Levels = { "0-01", "0-02", "0-15", "1-01", "2-01", "3-01", "4-01", "5-10" };
    static readonly ProgressionBranch[] Branches =
    {
        ProgressionBranch.Default, ProgressionBranch.Default, ProgressionBranch.Default, ProgressionBranch.DefaultHard,
        ProgressionBranch.Enemies, ProgressionBranch.Portals, ProgressionBranch.SpawnPointSwitch, ProgressionBranch.Final,
    };

    static Tile ground, wall, goalTile;
    static TileBase lava;
    static GameObject companionPrefab;

    public static void Register()
    {
        ground = Asset<Tile>("Ground");
        wall = Asset<Tile>("Wall");
        lava = Asset<Tile>("Lava");
        goalTile = Asset<Tile>("Target");
        companionPrefab = Engine.Prefab(() => Companion(null));

        SceneList sceneList = Asset<SceneList>("NOWRITE_curr_scenes_list");
        sceneList.sceneNames = Levels.ToList();
        sceneList.defaultUnlockedLevels = new List<string> { "0-01" };
        Engine.RegisterResource("NOWRITE_curr_scenes_list", sceneList);
        Engine.RegisterResource("UIPrefab", Engine.Prefab(UIPrefab));
        Engine.RegisterResource("CorpseObject", Engine.Prefab(Corpse));

        GameObject walkTarget = Engine.Prefab(() => { GameObject go = Obj("WalkTarget"); Renderer(go, "Marker"); return go; });
        GameObject dissolveParticles = Engine.Prefab(() => Particles("SpawnPointDissolve").gameObject);
        GameObject arrow = Engine.Prefab(() => { GameObject go = Obj("HighlightArrow"); Renderer(go, "Arrow"); return go; });
        GameObject rectArrow = Engine.Prefab(() => Image("RectHighlightArrow", null).gameObject);

        Engine.RegisterScene("Menu", () => Menu(walkTarget, dissolveParticles, arrow, rectArrow));
        foreach (string level in Levels)
        {
            Engine.RegisterScene(level, () => Level(level));
        }
    }

    static Sprite[] Sprites(string name, int count)
    {
        return Enumerable.Range(0, count).Select(i => Sprite(name + " " + i)).ToArray();
    }

    static void Menu(GameObject walkTarget, GameObject dissolveParticles, GameObject arrow, GameObject rectArrow)
    {
        // The GameManager is created first: it stands for the project's script execution order.
        GameObject managerObject = Obj("GameManager");
        GameManager manager = Add<GameManager>(managerObject);
        Add<TutorialController>(managerObject, ("highlightArrowPrefab", arrow), ("rectHighlightArrowPrefab", rectArrow));
        AudioSource sfx = Add<AudioSource>(Obj("SfxSource", managerObject));
        AudioSource music = Add<AudioSource>(Obj("MusicSource", managerObject));
        Set(manager, "intro", new VideoClip { name = "Intro", length = 3.0 });
        Set(manager, "outro", new VideoClip { name = "Outro", length = 3.0 });
        Set(manager, "timeoutTime", 30f);
        Set(manager, "walkSequenceTargetPrefab", walkTarget);
        Set(manager, "gitterSprite", Sprite("Gitter"));
        Set(manager, "wallSprite", Sprite("Wall"));
        Set(manager, "wallSprites", Sprites("WallSymbol", 6));
        Set(manager, "wallSpritesLava", Sprites("WallSymbolLava", 6));
        Set(manager, "innerSwitchSprites", Sprites("SwitchSymbol", 6));
        Set(manager, "innerSwitchSpritesLava", Sprites("SwitchSymbolLava", 6));
        Set(manager, "spawnPointObject", companionPrefab);
        Set(manager, "defaultTile", ground);
        Set(manager, "spawnPointDissovelPSPrefab", dissolveParticles);
        Set(manager, "floorTiles", new[] { Asset<Tile>("Floor 0"), Asset<Tile>("Floor 1") });
        Set(manager, "lavaTiles", new TileBase[] { Asset<Tile>("Lava 0"), Asset<Tile>("Lava 1") });
        Set(manager, "wallTile", wall);
        foreach (string clip in new[] { "moveSound", "throwSpawnPointSound", "spawnPointDissolveSound", "playerDeathSound", "buttondownSound", "gameOverSound", "sinkSound", "wallBumpSound", "winningLevelSound" })
        {
            Set(manager, clip, Clip(clip));
        }
        Set(manager, "sfxSource", sfx);
        Set(manager, "musicSource", music);
        // Low enough that the shipped levels open the Final branch.
        Set(manager, "numberOfLevelsForUnite", 5);

        GameObject cameraObject = Obj("Main Camera", null, 0, 0);
        cameraObject.tag = "MainCamera";
        Camera camera = Add<Camera>(cameraObject);
        camera.orthographic = true;

        // The level map: nodes in level order from left to right, as the scene holds them before
        // the controller lays them out.
        GameObject map = Obj("LevelSelect");
        GameObject connector = Engine.Prefab(() => { GameObject go = Obj("NodeConnector"); Add<LineRenderer>(go).positionCount = 3; return go; });
        GameObject pipe = Engine.Prefab(() => { GameObject go = Obj("Pipe"); Renderer(go, "Pipe"); return go; });
        Add<LevelSelectController>(map, ("worldCam", camera), ("nodeConnector", connector), ("pipe", pipe));
        for (int i = 0; i < Levels.Length; i++)
        {
            GameObject node = Obj(Levels[i], map, i, 0);
            Renderer(node, "Node");
            SpriteRenderer star = Renderer(Obj("Star", node), "Star");
            SpriteRenderer bg = Renderer(Obj("Bg", node), "NodeBg");
            Add<TextMeshPro>(Obj("Label", node));
            Add<LevelSelectNode>(node, ("progressionBranch", Branches[i]), ("levelName", Levels[i]), ("starSprite", star), ("bgSprite", bg));
        }
        Obj("PipeConnector", map);
        for (int i = 1; i <= 4; i++)
        {
            Obj("Adapter" + i, map, 5, 6 + 3 * i);
        }
        Obj("Adapter5", map, 0, 21);
        SlimeUnblocker low = Add<SlimeUnblocker>(Obj("SlimeLow", map, 5, 9), ("branchToUnlock", ProgressionBranch.Portals), ("camTransform", cameraObject.transform), ("dissolveSoundEffect", Clip("Dissolve")));
        Renderer(low.gameObject, "Slime");
        SlimeUnblocker high = Add<SlimeUnblocker>(Obj("SlimeHigh", map, 0, 21), ("branchToUnlock", ProgressionBranch.Final), ("camTransform", cameraObject.transform), ("dissolveSoundEffect", Clip("Dissolve")));
        Renderer(high.gameObject, "Slime");

        GameObject canvas = Panel("MenuCanvas", null).gameObject;
        Add<Canvas>(canvas);
        Menu menu = Add<Menu>(canvas);
        GameObject title = Panel("TitleScreen", canvas).gameObject;
        Button("StartButton", title, menu.StartGame);
        Button("LevelSelectButton", title, menu.ShowLevelSelect);
        Button("OptionsButton", title, menu.ShowOptionsScreen);
        Button("CreditsButton", title, menu.ShowCreditsScreen);
        Button("HelpButton", title, menu.ShowHelpScreen);
        Tmp("CollectStarsText", title, "Finish %s more levels to open the last branch.").gameObject.AddComponent<CollectStarsTextController>();
        Button("MapBackButton", canvas, menu.ShowTitleScreen);

        GameObject options = Panel("OptionsScreen", canvas).gameObject;
        Slider sfxSlider = Slider("SfxSlider", options, 0, 1);
        Slider musicSlider = Slider("MusicSlider", options, 0, 1);
        Slider sensSlider = Slider("SensitivitySlider", options, 0, 1);
        Slider zoomSlider = Slider("ZoomSlider", options, 0, 4);
        Toggle wallsToggle = Toggle("WallSymbolsToggle", options);
        Toggle vibrateToggle = Toggle("VibrationToggle", options);
        Button("OptionsBackButton", options, menu.ShowTitleScreen);

        GameObject credits = Panel("CreditsScreen", canvas).gameObject;
        Text("CreditsText", credits, "Made with slime.");
        Button("CreditsBackButton", credits, menu.ShowTitleScreen);

        GameObject help = Panel("HelpScreen", canvas).gameObject;
        HelpMenu helpMenu = Add<HelpMenu>(help);
        helpMenu.helpImages = new[] { Image("HelpImage1", help), Image("HelpImage2", help, false), Image("HelpImage3", help, false) };
        Button("HelpNextButton", help, helpMenu.ShowNextHelpImage);
        Button("HelpPreviousButton", help, helpMenu.ShowLastHelpImage);
        Button("HelpBackButton", help, menu.ShowTitleScreen);

        GameObject skip = Panel("SkipDemoPanel", canvas).gameObject;
        Text("SkipDemoText", skip, "Skip the first levels?");
        Button yes = Button("SkipYesButton", skip);
        Button no = Button("SkipNoButton", skip);
        TextMeshProUGUI version = Tmp("VersionText", canvas);

        Set(menu, "markWallsToggle", wallsToggle);
        Set(menu, "vibrateToggle", vibrateToggle);
        Set(menu, "levelSelectObject", map);
        Set(menu, "menuOverlay", title);
        Set(menu, "optionsOverlay", options);
        Set(menu, "creditsOverlay", credits);
        Set(menu, "helpOverlay", help);
        Set(menu, "sfxSlider", sfxSlider);
        Set(menu, "musicSlider", musicSlider);
        Set(menu, "sensSlider", sensSlider);
        Set(menu, "zoomSlider", zoomSlider);
        Set(menu, "camTransform", cameraObject.transform);
        Set(menu, "unblockSlimeLow", low);
        Set(menu, "unblockSlimeHigh", high);
        Set(menu, "skipDemoPanel", skip);
        Set(menu, "skipDemoYesButton", yes);
        Set(menu, "skipDemoNoButton", no);
        Set(menu, "versionText", version.gameObject);
    }

    /// <summary>
    /// The in-game UI that the first GameManager instantiates and keeps.
    /// </summary>
    static GameObject UIPrefab()
    {
        GameObject root = Panel("UIPrefab", null).gameObject;
        Canvas canvas = Add<Canvas>(root);
        canvas.worldCamera = Add<Camera>(Obj("UICamera", root));
        UIController ui = Add<UIController>(root);
        Animator(root, null,
            ClipEnding("FadeToBlack", 0.5f, "CompleteFadeToBlack"),
            ClipEnding("FadeFromBlack", 0.5f, "CompleteLevelReset"),
            ClipEnding("FadeToPureBlack", 0.5f, "CompleteFadeToPureBlack"),
            ClipEnding("FadeFromPureBlack", 0.5f, "CompleteFadeFromPureBlack"));

        GameObject lives = Panel("LivesPanel", root).gameObject;
        GameObject slimeParticles = Engine.Prefab(() => Particles("RespawnSlime").gameObject);
        Add<ShootSlime>(lives, ("respawnParticleSystemPrefab", slimeParticles));
        Add<LivesPanelController>(lives,
            ("center", Panel("Center", lives)),
            ("singleLifeUIPrefab", Engine.Prefab(() => Image("SingleLife", null).gameObject)),
            ("lifebarImage", Image("Lifebar", lives)),
            ("livesSprites", Sprites("Lifebar", 6)),
            ("slimeSpawn", Panel("SlimeSpawn", lives)),
            ("sfxShootSlime", Clip("ShootSlime")));

        GameObject pause = Panel("PauseMenu", root).gameObject;
        PauseMenu pauseMenu = Add<PauseMenu>(pause);
        Button("PauseContinueButton", pause, pauseMenu.ContinueButtonClicked);
        Button("PauseMenuButton", pause, pauseMenu.MenuButtonClicked);
        Button("PauseResetButton", pause, pauseMenu.ResetButtonClicked);
        Button pauseButton = Button("PauseButton", root, pauseMenu.PauseButtonClicked);
        Button resetButton = Button("RestartButton", root);
        resetButton.onClick.AddListener(Add<RestartButton>(resetButton.gameObject).ResetButton);

        GameObject won = Panel("LevelWonPanel", root).gameObject;
        GameObject falldown = Panel("SquishyFalldown", won).gameObject;
        Animator falldownAnimator = Animator(falldown, "FallDown", ClipEnding("FallDown", 0.5f));
        falldownAnimator.enabled = false;
        GameObject star = Panel("Star", won).gameObject;
        Add<StarAnimationEventController>(star, ("starPS", Particles("StarParticles", star)));
        Animator(star, null, ClipEnding("Active", 0.3f, "PlayParticleSystem"));
        GameObject pipeSlide = Panel("PipeSlide", won).gameObject;
        Add<PipeSlideAnimationEventController>(pipeSlide, ("star", star));
        Animator(pipeSlide, "PipeSlide", ClipEnding("PipeSlide", 0.5f, "CollectStar", "ActivateNextLevelButton"));
        Add<LevelWonPanelController>(won,
            ("squishyFalldown", falldown),
            ("nextLevelButton", Button("NextLevelButton", won)),
            ("mainMenuButton", Button("WinMenuButton", won)),
            ("retryButton", Button("RetryButton", won)),
            ("likedToggle", Toggle("LikeToggle", won)),
            ("dislikedToggle", Toggle("DislikeToggle", won)),
            ("winningScreenFallDownAnimator", falldownAnimator),
            ("winFanfare", Clip("WinFanfare")));

        GameObject stillThere = Panel("StillTherePanel", root, false).gameObject;
        StillTherePanelController stillThereController = Add<StillTherePanelController>(stillThere, ("stillThereText", Text("StillThereText", stillThere)));
        Button("StillThereContinueButton", stillThere, stillThereController.ContinueButtonKlicked);
        Button("StillThereMenuButton", stillThere, stillThereController.MenuButtonKlicked);

        GameObject tutorialText = Panel("TutorialTextPanel", root).gameObject;
        TutorialTextPanelController textPanel = Add<TutorialTextPanelController>(tutorialText, ("textComp", Text("TutorialText", tutorialText)));

        TutorialTrigger move = Trigger("Move", new[] { MessageType.PlayerMoved }, "0-01", CameraFocusMode.Goal, HighlightTarget.Goal);
        TutorialTrigger bridge = Trigger("Bridge", new[] { MessageType.CorpseSpawned }, "0-02", CameraFocusMode.LastPlacedBridge, HighlightTarget.LastPlacedBridge);
        TutorialTrigger landed = Trigger("Throw", new[] { MessageType.SpawnPointReachedTile }, "0-02", CameraFocusMode.None, HighlightTarget.Spawnpoint, bridge);
        Popup("MoveTutorial", root, move, "Reach the goal.", textPanel);
        Popup("BridgeTutorial", root, bridge, "Your body stays as a bridge.", textPanel);
        Popup("ThrowTutorial", root, landed, "You come back where your companion lies.", textPanel);

        GameObject hint = Panel("ThrowHint", root).gameObject;
        Text("ThrowHintText", hint, "Drag from the slime to throw your companion.");
        Add<TutorialVanishController>(hint, ("level_to_show", "0-02"), ("hideMessage", MessageType.SpawnPointThrown), ("delay", 0.5f));

        Set(ui, "livesText", Text("LivesText", root));
        Set(ui, "levelText", Tmp("LevelText", root));
        Set(ui, "timeText", Text("TimeText", root));
        Set(ui, "levelWonPanel", won);
        Set(ui, "tutorialTextPanel", tutorialText);
        Set(ui, "loadingScreen", Add<LoadingScreenController>(Panel("LoadingScreen", root, false).gameObject));
        Set(ui, "pauseButton", pauseButton);
        Set(ui, "resetButton", resetButton);
        Set(ui, "btnClickSound", Clip("Click"));
        Set(ui, "timeOutPanel", stillThereController);
        Set(ui, "blackOverlay", Image("BlackOverlay", root));
        Set(ui, "pureBlackOverlay", Image("PureBlackOverlay", root, false));
        return root;
    }

    static TutorialTrigger Trigger(string name, MessageType[] messages, string scene, CameraFocusMode camera, HighlightTarget highlight, params TutorialTrigger[] prerequisites)
    {
        TutorialTrigger trigger = Asset<TutorialTrigger>(name);
        trigger.name = name;
        trigger.triggerMessages = messages;
        trigger.triggerScenes = new[] { scene };
        trigger.cameraFocus = camera;
        trigger.highlightTarget = highlight;
        trigger.prerequisites = prerequisites;
        return trigger;
    }

    static void Popup(string name, GameObject root, TutorialTrigger trigger, string text, TutorialTextPanelController textPanel)
    {
        GameObject popup = Panel(name, root).gameObject;
        Text(name + "Text", popup, text);
        Button(name + "Continue", popup, textPanel.ClickContinueButton);
        Add<TutorialPopupController>(popup, ("trigger", trigger));
    }

    static GameObject Corpse()
    {
        GameObject go = Obj("CorpseObject");
        Renderer(go, "Corpse");
        Animator(go, null, ClipEnding("CorpseDissolveAnimation", 0.5f, "SpawnPointDestroyAnimFinished"));
        Add<CorpseController>(go, ("bridgeDissolveSound", Clip("BridgeDissolve")));
        return go;
    }

    static GameObject Companion(GameObject parent, float x = 0, float y = 0)
    {
        GameObject go = Obj("SpawnPoint", parent, x, y);
        go.tag = "SpawnPoint";
        Renderer(go, "Companion");
        Animator(go, "Idle", ClipEnding("Idle", 1f), ClipEnding("Vanish", 0.5f));
        BoxCollider2D collider = Add<BoxCollider2D>(go);
        collider.size = new Vector2(0.5f, 0.5f);
        Add<SpawnPointController>(go, ("slimeLandAudio", Clip("SlimeLand")), ("slimeAbsorbAudio", Clip("SlimeAbsorb")), ("slimeShootAudio", Clip("SlimeShoot")));
        return go;
    }

    /// <summary>
    /// A level from its text map: one character a cell, the first line at the top.
    /// </summary>
    static void Level(string name)
    {
        string[] rows = File.ReadAllLines(Path.Combine(System.AppContext.BaseDirectory, "levels", name + ".txt"));
        int height = rows.Length;
        int width = rows.Max(r => r.Length);

        GameObject managerObject = Obj("GameManager");
        GameManager manager = Add<GameManager>(managerObject);

        GameObject cameraObject = Obj("Main Camera", null, width / 2f, height / 2f);
        cameraObject.tag = "MainCamera";
        cameraObject.transform.position = new Vector3(width / 2f, height / 2f, -10);
        Camera camera = Add<Camera>(cameraObject);
        camera.orthographic = true;
        Animator(cameraObject, null, ClipEnding("CameraZoom", 0.5f, "ZoomAnimationFinished"), ClipEnding("CameraZoomReverse", 0.5f, "ReverseZoomAnimationFinished"));
        Add<CameraController>(cameraObject, ("maxZoom", 8f), ("zoomAmount", 0f));

        GameObject grid = Obj("Grid");
        GameObject tilemapObject = Obj("Tilemap", grid);
        Tilemap tilemap = Add<Tilemap>(tilemapObject);
        Add<TilemapRenderer>(tilemapObject);
        Set(manager, "tilemap", tilemap);
        Set(manager, "spawnPointObject", companionPrefab);
        Set(manager, "defaultTile", ground);

        var walls = new Dictionary<char, List<WallObject>> { ['a'] = new List<WallObject>(), ['b'] = new List<WallObject>() };
        var switches = new List<(char, SwitchObject)>();
        var portals = new List<PortalController>();
        for (int row = 0; row < height; row++)
        {
            for (int x = 0; x < rows[row].Length; x++)
            {
                char c = rows[row][x];
                int y = height - 1 - row;
                Vector3Int cell = new Vector3Int(x, y, 0);
                if (c == ' ')
                    continue;
                tilemap.SetTile(cell, c == '#' ? wall : c == '~' ? lava : (TileBase)ground);
                switch (c)
                {
                    case 'S':
                        Add<StartPointObject>(Obj("StartPoint", null, x, y), ("tilePosition", cell));
                        Player(x, y);
                        break;
                    case 'G':
                        GameObject goal = Obj("Goal", null, x, y);
                        Add<GoalObject>(goal, ("goalTile", goalTile), ("winningParticle", Particles("WinningParticles", goal)));
                        break;
                    case 'C':
                        Companion(null, x, y);
                        break;
                    case 'E':
                        Enemy(x, y);
                        break;
                    case 'A':
                    case 'B':
                        GameObject wallObject = Obj("Wall", null, x, y);
                        Renderer(wallObject, "WallSymbol");
                        walls[char.ToLower(c)].Add(Add<WallObject>(wallObject));
                        break;
                    case 'a':
                    case 'b':
                        GameObject switchObject = Obj(c == 'a' ? "Switch" : "CompanionSwitch", null, x, y);
                        SpriteRenderer inner = Renderer(Obj("Inner", switchObject), "SwitchSymbol");
                        SwitchObject s = c == 'a' ? Add<SwitchObject>(switchObject) : Add<SpawnPointInfluencableSwitch>(switchObject);
                        Set(s, "the_renderer", Renderer(switchObject, "SwitchOff"));
                        Set(s, "switchActiveSprite", Sprite("SwitchOn"));
                        Set(s, "switchNotActiveSprite", Sprite("SwitchOff"));
                        Set(s, "innerSpriteRenderer", inner);
                        switches.Add((c, s));
                        break;
                    case '1':
                    case '2':
                        GameObject portal = Obj("Portal" + c, null, x, y);
                        Obj("OuterCircle", portal);
                        Obj("InnerCircle", portal);
                        BoxCollider2D trigger = Add<BoxCollider2D>(portal);
                        trigger.isTrigger = true;
                        trigger.size = new Vector2(0.5f, 0.5f);
                        portals.Add(Add<PortalController>(portal, ("tpSound", Clip("Teleport"))));
                        break;
                }
            }
        }
        foreach (var (c, s) in switches)
        {
            Set(s, "wallsToDeactivate", walls[c]);
        }
        if (portals.Count == 2)
        {
            Set(portals[0], "targetPortal", portals[1]);
            Set(portals[1], "targetPortal", portals[0]);
        }
    }

    static Transform Bone(string name, Transform parent, float x = 0, float y = 0)
    {
        return Obj(name, parent.gameObject, x, y).transform;
    }

    /// <summary>
    /// The player with its bone rig, the aim line and the rig's keyframes.
    /// </summary>
    static void Player(int x, int y)
    {
        GameObject player = Obj("Player", null, x, y);
        Add<PlayerController>(player, ("playerPos", new Vector3Int(x, y, 0)));

        GameObject rig = Obj("Rig", player);
        BlonkAnimation animation = Add<BlonkAnimation>(rig);
        Transform root = Bone("Root", rig.transform);
        Transform rootBones = Bone("RootBones", root);
        Transform up = Bone("Up", rootBones, 0, 0.3f);
        Transform down = Bone("Down", rootBones, 0, -0.3f);
        Transform left = Bone("Left", rootBones, -0.3f, 0);
        Transform right = Bone("Right", rootBones, 0.3f, 0);
        Transform eye = Bone("Eye", rootBones, 0, 0.1f);
        Transform eyeCenter = Bone("EyeCenter", eye);
        Transform eyelidUpper = Bone("Eyelid_Upper", eye, 0, 0.12f);
        Transform eyelidLower = Bone("Eyelid_Lower", eye, 0, -0.12f);
        Renderer(eyelidUpper.gameObject, "EyelidUpper");
        Renderer(eyelidLower.gameObject, "EyelidLower");
        Transform mouth = Bone("Mouth", rootBones, 0, -0.1f);
        Transform mouthTop = Bone("MouthTop", mouth, 0, 0.02f);
        Transform mouthBottom = Bone("MouthBottom", mouth, 0, -0.02f);
        Transform mouthLeft = Bone("MouthLeft", mouth, -0.05f, 0);
        Transform mouthRight = Bone("MouthRight", mouth, 0.05f, 0);
        Transform[] all = { root, rootBones, up, down, left, right, eye, eyeCenter, mouth, mouthTop, mouthBottom, mouthLeft, mouthRight };

        Set(animation, "spriteRenderer", Renderer(rig, "Slime"));
        Set(animation, "eyelidSpriteMask", Add<SpriteMask>(Obj("EyelidMask", eye.gameObject)));
        Set(animation, "root", root);
        Set(animation, "root_bones", rootBones);
        Set(animation, "eye", eye);
        Set(animation, "eyeCenter", eyeCenter);
        Set(animation, "mouth", mouth);
        Set(animation, "mouth_top", mouthTop);
        Set(animation, "mouth_bottom", mouthBottom);
        Set(animation, "mouth_left", mouthLeft);
        Set(animation, "mouth_right", mouthRight);
        Set(animation, "up", up);
        Set(animation, "down", down);
        Set(animation, "left", left);
        Set(animation, "right", right);
        Set(animation, "allTransforms", all);
        Set(animation, "eyelidUpper", eyelidUpper);
        Set(animation, "eyelidLower", eyelidLower);
        // One wall bump keyframe per move direction: up, down, left, right.
        Set(animation, "walkIntoWall_Keyframes", Enumerable.Range(0, 4).Select(i => Pose(all, 0.3f)).ToArray());
        FillAnimationData(animation, all, new[] { mouth, mouthTop, mouthBottom, mouthLeft, mouthRight });

        GameObject line = Obj("ThrowLine", player);
        Add<LineRenderer>(line);
        LineRenderer feedback = Add<LineRenderer>(Obj("ThrowFeedbackLine", line));
        feedback.positionCount = 2;
        Add<ThrowDistanceLineController>(line, ("feedback_renderer", feedback));
    }

    /// <summary>
    /// An enemy walking right at first, with its bone rig on a child.
    /// </summary>
    static void Enemy(int x, int y)
    {
        GameObject enemy = Obj("Enemy", null, x, y);
        Add<EnemyController>(enemy, ("startWalkDirection", new Vector3Int(1, 0, 0)), ("enemyMoveAudio", Clip("EnemyMove")));
        GameObject body = Obj("Body", enemy);
        EnemyAnimation animation = Add<EnemyAnimation>(body);
        Transform rootBone = Bone("RootBone", body.transform);
        Transform up = Bone("Up", rootBone, 0, 0.3f);
        Transform down = Bone("Down", rootBone, 0, -0.3f);
        Transform left = Bone("Left", rootBone, -0.3f, 0);
        Transform right = Bone("Right", rootBone, 0.3f, 0);
        Transform eye = Bone("Eye", rootBone, 0, 0.1f);
        Transform eyeCenter = Bone("EyeCenter", eye);
        Transform mouth = Bone("Mouth", rootBone, 0, -0.1f);
        Transform mouthMiddle = Bone("MouthMiddle", mouth);
        Transform mouthLeft = Bone("MouthLeft", mouth, -0.05f, 0);
        Transform mouthRight = Bone("MouthRight", mouth, 0.05f, 0);
        Transform mouthOpen = Bone("MouthOpen", rootBone);
        Transform mouthOpenMask = Bone("MouthOpenMask", mouthOpen);
        Transform[] all = { rootBone, up, down, left, right, eye, eyeCenter, mouth, mouthMiddle, mouthLeft, mouthRight, mouthOpen, mouthOpenMask };

        Set(animation, "spriteRenderer", Renderer(body, "Enemy"));
        Set(animation, "mouthOpen_spriteRenderer", Renderer(mouthOpen.gameObject, "EnemyMouth"));
        Set(animation, "root", body.transform);
        Set(animation, "rootBone", rootBone);
        Set(animation, "upBone", up);
        Set(animation, "downBone", down);
        Set(animation, "leftBone", left);
        Set(animation, "rightBone", right);
        Set(animation, "eyeBone", eye);
        Set(animation, "eyeCenterBone", eyeCenter);
        Set(animation, "mouth", mouth);
        Set(animation, "mouth_middle", mouthMiddle);
        Set(animation, "mouth_left", mouthLeft);
        Set(animation, "mouth_right", mouthRight);
        Set(animation, "mouthOpenTransform", mouthOpen);
        Set(animation, "mouthOpenSpriteMaskTransform", mouthOpenMask);
        Set(animation, "allTransforms", all);
        FillAnimationData(animation, all, null);
    }
}
