/*
 * Drives the main menu screen. It switches between the title, level-select, options, credits and
 * help views, records the current one in the static state, and binds the option sliders and
 * toggles to saved player data. Awake subscribes to GameManager events that set two flags. When
 * the level nodes are placed, those flags decide whether the camera jumps to a slime blocker and
 * plays its dissolve, and player data records that it played. Start loads saved values into the
 * controls before attaching their listeners and offers a one-time panel that finishes the Default
 * branch and unlocks further branches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine;
using UnityEngine.UI;

public enum MenuState
{
    TitleScreen,
    LevelSelect,
    OptionsScreen,
    CreditsScreen,
    HelpScreen,
}


public class Menu : MonoBehaviour
{
    /// <summary>
    /// Static, so other code can read which screen is showing without a reference to this
    /// component.
    /// </summary>
    public static MenuState state;
    [SerializeField] Toggle markWallsToggle;
    [SerializeField] Toggle vibrateToggle;
    [SerializeField] GameObject levelSelectObject;
    [SerializeField] GameObject menuOverlay;
    [SerializeField] GameObject optionsOverlay;
    [SerializeField] GameObject creditsOverlay;
    [SerializeField] GameObject helpOverlay;
    [SerializeField] Slider sfxSlider;
    [SerializeField] Slider musicSlider;
    [SerializeField] Slider sensSlider;
    [SerializeField] Slider zoomSlider;
    [SerializeField] Transform camTransform;
    [SerializeField] SlimeUnblocker unblockSlimeLow;
    [SerializeField] SlimeUnblocker unblockSlimeHigh;

    [SerializeField] GameObject skipDemoPanel;
    [SerializeField] Button skipDemoYesButton;
    [SerializeField] Button skipDemoNoButton;


    /// <summary>
    /// Set by the unlocked-branches handler and read when level nodes are placed; Awake clears both
    /// for each new menu.
    /// </summary>
    bool focusLowerSlime = false;
    bool focusUpperSlime = false;

    [SerializeField] GameObject versionText;

    /// <summary>
    /// Raised after each volume slider change so that listeners can reapply volumes from player
    /// data.
    /// </summary>
    public static event Action AudioOptionsUpdated;

    void Awake()
    {
        focusLowerSlime = focusUpperSlime = false;

        // Start later replaces this with the saved labelWalls value.
        markWallsToggle.isOn = SwitchObject.SYMBOLS_ENABLED;

        // Subscribed in Awake so events raised while the scene loads are not missed; OnDestroy
        // removes these handlers and the listener below.
        GameManager.EnteredMainMenuWithUnlockedProgressionBranches += GameManager_EnteredMainMenuWithUnlockedProgressionBranches;
        GameManager.MainMenuLoaded += GameManager_MainMenuLoaded;

        //when the menu is made from a main menu on transition it must open the main menu
        ShowTitleScreen();

        MessageHub.StartListening(MessageType.MainMenuLevelNodesPlaced, OnLevelNodesPlaced);
    }

    private void GameManager_MainMenuLoaded(string lastLevelName)
    {
        if(lastLevelName == "0-15")
        {
            // Returning to the menu with the last level "0-15" opens level select directly instead
            // of the title screen.
            ShowLevelSelect();
        }
    }

    void OnLevelNodesPlaced(Message obj)
    {
        //Start any animations if needed
        if (focusLowerSlime)
        {
            // Moves the camera onto the blocker before it dissolves; if both flags are set, the
            // upper one runs second and the camera ends there.
            camTransform.position = unblockSlimeLow.transform.position;
            unblockSlimeLow.Dissolve();

            // Once recorded, the unlocked-branches handler no longer sets the lower flag on later
            // visits.
            GameManager.instance.playerData.levelBranchSplitAnimationPlayed = true;
        }

        if (focusUpperSlime)
        {
            camTransform.position = unblockSlimeHigh.transform.position;
            unblockSlimeHigh.Dissolve();

            GameManager.instance.playerData.levelBranchUniteAnimationPlayed = true;

            // Only the upper animation also switches from the title screen to level select.
            ShowLevelSelect();
        }
    }

    private void OnDestroy()
    {
        GameManager.EnteredMainMenuWithUnlockedProgressionBranches -= GameManager_EnteredMainMenuWithUnlockedProgressionBranches;
        GameManager.MainMenuLoaded -= GameManager_MainMenuLoaded;
        MessageHub.StopListening(MessageType.MainMenuLevelNodesPlaced, OnLevelNodesPlaced);
    }

    /// <summary>
    /// Only Portals and Final have a slime animation; other branches in the list are ignored, and
    /// so is Portals once its animation has played.
    /// </summary>
    private void GameManager_EnteredMainMenuWithUnlockedProgressionBranches(List<ProgressionBranch> unlockedBranches)
    {

        if (unlockedBranches.Contains(ProgressionBranch.Portals) && !GameManager.instance.playerData.levelBranchSplitAnimationPlayed)
        {
            focusLowerSlime = true;
        }

        // Not gated by levelBranchUniteAnimationPlayed, which OnLevelNodesPlaced sets but this
        // handler does not read.
        if (unlockedBranches.Contains(ProgressionBranch.Final))
        {
            focusUpperSlime = true;
        }
    }

    void Start()
    {
        //Initialization and linking of the sliders
        sfxSlider.value = GameManager.instance.playerData.sfxVolume;
        musicSlider.value = GameManager.instance.playerData.musicVolume;
        // The sensitivity slider is logarithmic: its value is the log, base max/min, of
        // sensitivity/min, so 0 is the minimum and 1 the maximum. E.g. min 0.5 and max 8 give base
        // 16, and a saved 2 gives log16(4) = 0.5.
        float sensBase = GameManager.instance.maxSensitivity / GameManager.instance.minSensitivity;
        sensSlider.value = Mathf.Log(GameManager.instance.playerData.swipeSensitivity / GameManager.instance.minSensitivity, sensBase);
        markWallsToggle.isOn = GameManager.instance.playerData.labelWalls;
        vibrateToggle.isOn = GameManager.instance.playerData.useVibration;

        // Zoom is stored inverted against 5: a zoomAmount of 3 shows as 2 on the slider, and
        // ZoomChanged applies the reverse.
        zoomSlider.value = 5.0f - GameManager.instance.playerData.zoomAmount;

        // Listeners are attached only after the controls hold their saved values, so the
        // assignments above do not write back into player data.
        sfxSlider.onValueChanged.AddListener(UpdateSFXVolume);
        musicSlider.onValueChanged.AddListener(UpdateMusicVolume);
        sensSlider.onValueChanged.AddListener(UpdateSensitivity);
        markWallsToggle.onValueChanged.AddListener(WallMarkSwitchChanged);
        vibrateToggle.onValueChanged.AddListener(VibrationChanged);
        zoomSlider.onValueChanged.AddListener(ZoomChanged);

        //window UI stuff
        versionText.GetComponent<TextMeshProUGUI>().text = "Vers. " + Application.version;


        //demoAccept panel does not need to show up again after answering it
        if (!GameManager.instance.playerData.skipDemoPanelUsed)
        {
            // Button handlers are attached only while the panel is still due, and both answers
            // mark it as used in player data.
            skipDemoPanel.SetActive(true);
            skipDemoYesButton.onClick.AddListener(ConfirmSkipDemo);
            skipDemoNoButton.onClick.AddListener(ConfirmNotSkipDemo);
        }
        else
        {
            skipDemoPanel.SetActive(false);
        }
    }

    void ConfirmNotSkipDemo()
    {
        GameManager.instance.playerData.skipDemoPanelUsed = true;

        HideDemoSkipPanel();
    }

    void ConfirmSkipDemo()
    {
        //complete all main sequence levels
        List<LevelData> defaultLevels = GameManager.instance.levelProgression[ProgressionBranch.Default];
        // Every level of the Default branch becomes Finished.
        defaultLevels.ForEach(l => { l.SetUnlockState(LevelUnlockState.Finished); });

        PlayerData pData = GameManager.instance.playerData;
        pData.lastPlayedLevel = "1-01";
        pData.skipDemoPanelUsed = true;

        // Each branch is added only if missing, so no branch appears twice in the list.
        if (!pData.unlockedBranches.Contains(ProgressionBranch.Enemies))
        {
            pData.unlockedBranches.Add(ProgressionBranch.Enemies);
        }

        if (!pData.unlockedBranches.Contains(ProgressionBranch.Portals))
        {
            pData.unlockedBranches.Add(ProgressionBranch.Portals);
        }

        if (!pData.unlockedBranches.Contains(ProgressionBranch.SpawnPointSwitch))
        {
            pData.unlockedBranches.Add(ProgressionBranch.SpawnPointSwitch);
        }

        if (!pData.unlockedBranches.Contains(ProgressionBranch.DefaultHard))
        {
            pData.unlockedBranches.Add(ProgressionBranch.DefaultHard);
        }

        // Opens the first level of each branch added above.
        GameManager.instance.levelProgression[ProgressionBranch.DefaultHard][0].SetUnlockState(LevelUnlockState.Unlocked);
        GameManager.instance.levelProgression[ProgressionBranch.Enemies][0].SetUnlockState(LevelUnlockState.Unlocked);
        GameManager.instance.levelProgression[ProgressionBranch.Portals][0].SetUnlockState(LevelUnlockState.Unlocked);
        GameManager.instance.levelProgression[ProgressionBranch.SpawnPointSwitch][0].SetUnlockState(LevelUnlockState.Unlocked);

        // Marks the split animation as seen, so the lower slime is not dissolved on a later menu
        // visit.
        pData.levelBranchSplitAnimationPlayed = true;

        // Refreshes the scene's blockers and level nodes so the new unlocks show without reloading
        // the menu.
        FindObjectsOfType<SlimeUnblocker>().ToList().ForEach(sb => { sb.HideIfUnlocked(); });
        FindObjectOfType<LevelSelectController>().UpdateNodes();

        HideDemoSkipPanel();
    }

    void HideDemoSkipPanel()

    {
        skipDemoPanel.gameObject.SetActive(false);
    }

    private void ZoomChanged(float value)
    {
        // Inverse of the mapping in Start: slider value 2 stores zoomAmount 3.
        GameManager.instance.playerData.zoomAmount = 5.0f - value;
    }

    private void VibrationChanged(bool isOn)
    {
        GameManager.instance.playerData.useVibration = isOn;
        // Also updates the UI controller's copy, which gates its vibrations at once.
        GameManager.instance.ui.useVibration = isOn;
    }

    void WallMarkSwitchChanged(bool isOn)
    {
        GameManager.instance.playerData.labelWalls = isOn;
        // Changes the static flag read by switches as well as the saved setting.
        SwitchObject.SYMBOLS_ENABLED = isOn;
    }

    public void ShowOptionsScreen()
    {
        Menu.state = MenuState.OptionsScreen;
        optionsOverlay.SetActive(true);
        menuOverlay.SetActive(false);
        creditsOverlay.SetActive(false);
        helpOverlay.SetActive(false);
    }

    public void ShowLevelSelect()
    {
        // Hides all four overlays without activating any; the level-select object is not toggled
        // here.
        Menu.state = MenuState.LevelSelect;
        menuOverlay.SetActive(false);
        optionsOverlay.SetActive(false);
        creditsOverlay.SetActive(false);
        helpOverlay.SetActive(false);
    }

    public void ShowTitleScreen()
    {
        state = MenuState.TitleScreen;
        menuOverlay.SetActive(true);
        optionsOverlay.SetActive(false);
        creditsOverlay.SetActive(false);
        helpOverlay.SetActive(false);
    }

    public void ShowCreditsScreen()
    {
        state = MenuState.CreditsScreen;
        menuOverlay.SetActive(false);
        optionsOverlay.SetActive(false);
        creditsOverlay.SetActive(true);
        helpOverlay.SetActive(false);
    }

    public void ShowHelpScreen()
    {
        state = MenuState.HelpScreen;
        menuOverlay.SetActive(false);
        optionsOverlay.SetActive(false);
        creditsOverlay.SetActive(false);
        helpOverlay.SetActive(true);
    }

    public void StartGame()
    {
        // Resumes at the saved last played level, which ConfirmSkipDemo sets to "1-01".
        GameManager.instance.LoadScene(GameManager.instance.playerData.lastPlayedLevel);
    }

    public void UpdateSensitivity(float val)
    {
        // Inverse of the logarithmic mapping in Start, min·(max/min)^val: with min 0.5 and max 8,
        // val 0.5 gives 0.5·16^0.5 = 2.
        float sensitivity = GameManager.instance.minSensitivity *
            Mathf.Pow(
                GameManager.instance.maxSensitivity / GameManager.instance.minSensitivity,
                val);
        GameManager.instance.playerData.swipeSensitivity = sensitivity;
    }

    public void UpdateSFXVolume(float val)
    {
        GameManager.instance.playerData.sfxVolume = val;
        // Listeners such as UIController then reapply both volumes from player data.
        AudioOptionsUpdated();
    }

    public void UpdateMusicVolume(float val)
    {
        GameManager.instance.playerData.musicVolume = val;
        AudioOptionsUpdated();
    }
}
