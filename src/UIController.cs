/*
 * Runs the persistent in-game UI. FirstInit keeps the object across scene loads, subscribes to
 * game messages and adds a click sound to buttons, while AlwaysInit shows or hides the UI for a
 * given scene name. Incoming messages trigger phone vibrations, change whether the pause and reset
 * buttons show, and start two fades: a failed level fades through black and a reset through pure
 * black. The middle step of each fade unfocuses the camera and pushes LevelBeingReset. The last
 * step pushes UILevelResetComplete, which shows the buttons again.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UIController : MonoBehaviour
{

    [SerializeField] Text livesText;
    [SerializeField] TextMeshProUGUI levelText;
    [SerializeField] Text timeText;

    [SerializeField] GameObject levelWonPanel;
    [SerializeField] public GameObject tutorialTextPanel;

    [SerializeField] public LoadingScreenController loadingScreen;

    [SerializeField] private Button pauseButton;
    [SerializeField] private Button resetButton;

    [SerializeField] private AudioClip btnClickSound;

    public StillTherePanelController timeOutPanel;

    Animator the_animator;

    /// <summary>
    /// Kept in step with player data by FirstInit and by the options menu's vibration toggle.
    /// </summary>
    public bool useVibration;
    VibrationController vibrator;

    //for animating the level wipe
    [SerializeField] Image blackOverlay;
    [SerializeField] Image pureBlackOverlay;

    public void FirstInit()
    {
        DontDestroyOnLoad(gameObject);
        the_animator = GetComponent<Animator>();
        // Keeps the audio sources in line with volume sliders changed in the menu.
        Menu.AudioOptionsUpdated += UpdateAudioVolumes;
        // Buttons in scenes loaded later get the click sound through this handler.
        SceneManager.sceneLoaded += SceneManager_sceneLoaded;
        vibrator = new VibrationController();
        useVibration = GameManager.instance.playerData.useVibration;
        blackOverlay.gameObject.SetActive(false);

        foreach (TutorialVanishController tvc in FindObjectsOfType<TutorialVanishController>())
        {
            tvc.FirstInit();
        }

        // Needs a LivesPanelController in the loaded objects at this point.
        FindObjectOfType<LivesPanelController>().FirstInit();
        MessageHub.StartListening(MessageType.LevelWon, OnLevelWon, true);
        MessageHub.StartListening(MessageType.PlayerObjectLoaded, OnLevelStarted, true);
        MessageHub.StartListening(MessageType.LevelFailed, OnLevelFailed, true);
        MessageHub.StartListening(MessageType.PlayerWalkedAgainstWall, OnWalkedAgainstWall, true);
        MessageHub.StartListening(MessageType.CorpseVanished, OnCorpseVanished, true);
        MessageHub.StartListening(MessageType.PlayerLostAllLives, OnPlayerLostAllLives, true);
        MessageHub.StartListening(MessageType.SwitchToggled, OnSwitchToggled, true);
        MessageHub.StartListening(MessageType.SpawnPointThrownAgainstWall, OnSpawnPointThrownAgainstWall, true);
        MessageHub.StartListening(MessageType.PlayerTeleported, OnPlayerTeleported, true);
        MessageHub.StartListening(MessageType.ResetLevel, OnResetLevel, true);
        MessageHub.StartListening(MessageType.UILevelResetComplete, OnLevelResetComplete, true);

        // Applies the saved volumes once, before any slider change.
        UpdateAudioVolumes();
        levelWonPanel.GetComponent<LevelWonPanelController>().FirstInit();

        //do button sound
        foreach (Button button in gameObject.GetComponentsInChildren<Button>())
        {
            button.onClick.AddListener(PlayButtonClickSound);
        }
    }

    void PlayButtonClickSound()
    {
        GameManager.instance.PlaySfx(btnClickSound);
    }

    private void SceneManager_sceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Scans only the new scene's root objects, so the persistent UI's own buttons do not get a
        // second listener.
        foreach (GameObject go in scene.GetRootGameObjects())
        {
            foreach (Button button in go.GetComponentsInChildren<Button>())
            {
                button.onClick.AddListener(PlayButtonClickSound);
            }
        }
    }

    void OnLevelResetComplete(Message obj)
    {
        ToggleGlobalUIButtons(true);
    }

    void UpdateAudioVolumes()
    {
        GameManager.instance.musicSource.volume = GameManager.instance.playerData.musicVolume;
        GameManager.instance.sfxSource.volume = GameManager.instance.playerData.sfxVolume;
    }

    void OnResetLevel(Message obj)
    {
        // Opens the reset fade, which CompleteFadeToPureBlack and CompleteFadeFromPureBlack carry
        // on.
        pureBlackOverlay.gameObject.SetActive(true);
        the_animator.Play("FadeToPureBlack");
    }

    private void OnSpawnPointThrownAgainstWall(Message obj)
    {
        TriggerVibration(75);
    }
    private void OnPlayerTeleported(Message obj)
    {
        TriggerVibration(25);
    }

    private void OnSwitchToggled(Message obj)
    {
        TriggerVibration(25);
    }

    private void OnPlayerLostAllLives(Message obj)
    {
        TriggerVibration(250);
    }

    private void OnCorpseVanished(Message obj)
    {
        // No vibration while the player is Locked.
        if (GameManager.instance.player.state == PlayerController.PlayerStates.Locked)
        {
            return;
        }

        TriggerVibration(50);
    }

    private void OnWalkedAgainstWall(Message obj)
    {
        TriggerVibration(125);
    }

    /// <summary>
    /// force bypasses the player's setting. Durations go to Android's vibrate in milliseconds, so
    /// 250 vibrates for a quarter second.
    /// </summary>
    public void TriggerVibration(long duration, bool force = false)
    {
        if (!useVibration && !force)
        {
            return;
        }

        vibrator.TriggerVibration(duration);
    }

    public void AlwaysInit(string sceneName)
    {
        levelWonPanel.GetComponent<LevelWonPanelController>().AlwaysInit();

        // Scenes listed in noLoadNames hide the whole UI; other scenes show it with the pause and
        // reset buttons.
        if (GameManager.instance.noLoadNames.Contains(sceneName))
        {
            gameObject.SetActive(false);
        }
        else
        {
            gameObject.SetActive(true);
            pauseButton.gameObject.SetActive(true);
            resetButton.gameObject.SetActive(true);
        }
    }

    void ToggleGlobalUIButtons(bool active)
    {
        pauseButton.gameObject.SetActive(active);
        resetButton.gameObject.SetActive(active);
    }

    private void OnLevelWon(Message obj)
    {
        // Hides pause and reset after a win; a later PlayerObjectLoaded or UILevelResetComplete
        // shows them again.
        ToggleGlobalUIButtons(false);
        TriggerVibration(250);
    }

    private void OnLevelStarted(Message obj)
    {
        // The level label shows the active scene's name.
        levelText.text = SceneManager.GetActiveScene().name;
        ToggleGlobalUIButtons(true);
    }

    public void CompleteFadeToBlack()
    {
        // Middle step of the failure fade that OnLevelFailed starts.
        the_animator.Play("FadeFromBlack");
        PushResetUIMessage();
    }

    public void CompleteLevelReset()
    {
        // Ends the failure fade; UILevelResetComplete makes OnLevelResetComplete restore the
        // buttons.
        blackOverlay.gameObject.SetActive(false);
        MessageHub.PushQueue(new Message(MessageType.UILevelResetComplete));
    }

    public void CompleteFadeToPureBlack()
    {
        // Middle step of the reset fade that OnResetLevel starts.
        the_animator.Play("FadeFromPureBlack");
        PushResetUIMessage();
    }

    private static void PushResetUIMessage()
    {
        // Releases any camera focus before the level is reset.
        GameManager.instance.cameraController.Unfocus();
        MessageHub.PushQueue(new Message(MessageType.LevelBeingReset));
    }

    public void CompleteFadeFromPureBlack()
    {
        // Ends the reset fade, as CompleteLevelReset ends the failure fade.
        pureBlackOverlay.gameObject.SetActive(false);
        MessageHub.PushQueue(new Message(MessageType.UILevelResetComplete));
    }

    private void OnLevelFailed(Message obj)
    {
        // The overlay is shown before the fade plays, and CompleteLevelReset hides it again.
        blackOverlay.gameObject.SetActive(true);
        the_animator.Play("FadeToBlack");
    }


}
