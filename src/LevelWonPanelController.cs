/*
 * Runs the level-won panel from MessageHub messages. On LevelWon a watcher coroutine lets a click
 * or tap cut the victory animation short; that, or PlayerVictoryAnimationFinished, shows the
 * panel. Its buttons retry through ResetLevel, load the menu, or play a fall-down animation and
 * then load the next level. LevelInitialized clears the feedback toggles and hides the panel, as
 * do ResetLevel and LevelFailed. FirstInit has to run once first: it subscribes, saves the
 * squishy's start position and deactivates the object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LevelWonPanelController : MonoBehaviour
{
    [SerializeField] private GameObject squishyFalldown;
    [SerializeField] private Button nextLevelButton;
    [SerializeField] private Button mainMenuButton;
    [SerializeField] private Button retryButton;
    [SerializeField] private Toggle likedToggle;
    [SerializeField] private Toggle dislikedToggle;
    [SerializeField] private Animator winningScreenFallDownAnimator;

    private enum PlayerFeedbackChoice
    {
        None,
        Liked,
        Disliked
    }

    /// <summary>
    /// Sent to analytics only when not None; OnLevelInitialized puts it back to None for each
    /// level.
    /// </summary>
    private PlayerFeedbackChoice feedbackChoice = PlayerFeedbackChoice.None;

    private string currentLevel;

    [SerializeField] AudioClip winFanfare;

    private Coroutine skipRoutine;

    private Vector3 squishyFalldownDefaultPos;

    public void FirstInit()
    {
        // bind to messages
        MessageHub.StartListening(MessageType.LevelWon, OnLevelWon);

        // bind to messages
        MessageHub.StartListening(MessageType.LevelInitialized, OnLevelInitialized);

        MessageHub.StartListening(MessageType.PlayerVictoryAnimationFinished, OnPlayerVictoryAnimationFinished);

        MessageHub.StartListening(MessageType.ResetLevel, OnLevelReset);
        MessageHub.StartListening(MessageType.LevelFailed, OnLevelReset);

        // First Init UI
        this.mainMenuButton.onClick.AddListener(LoadMainMenu);
        this.nextLevelButton.onClick.AddListener(LoadNextLevel);
        this.retryButton.onClick.AddListener(RetryLevel);
        likedToggle.onValueChanged.AddListener(OnLikedToggleTriggered);
        dislikedToggle.onValueChanged.AddListener(OnDislikedToggleTriggered);

        squishyFalldownDefaultPos = squishyFalldown.GetComponent<RectTransform>().localPosition;

        this.gameObject.SetActive(false);
    }

    private void OnLevelReset(Message obj)
    {
        //es wird nur die winPanelGui zurückgesetzt, aber nicht LevelInitialized aufgerufen, da sonst viele Sachen doppelt ausgewertet werden
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// Turning a toggle off never reverts the choice, so the last toggle switched on wins even if
    /// it was switched off again.
    /// </summary>
    private void OnDislikedToggleTriggered(bool isOn)
    {
        if (isOn)
        {
            feedbackChoice = PlayerFeedbackChoice.Disliked;
        }
    }

    private void OnLikedToggleTriggered(bool isOn)
    {
        if (isOn)
        {
            feedbackChoice = PlayerFeedbackChoice.Liked;
        }
    }

    public void AlwaysInit()
    {
    }

// RESET
    void RetryLevel()
    {
        MessageHub.PushQueue(new Message(MessageType.ResetLevel, null));
    }

    Coroutine goToNextLevelRoutine;

    /// <summary>
    /// Waits the length of animator layer 0's current state before loading the next level. Clearing
    /// goToNextLevelRoutine lets LoadNextLevel start it again on a later win.
    /// </summary>
    private IEnumerator LoadNextLevelRoutine()
    {
        //send analytics event
        if (feedbackChoice != PlayerFeedbackChoice.None)
        {
            GameManager.instance.analytics.CustomDispatch(
                SceneManager.GetActiveScene().name + " evaluated",
                new Dictionary<string, object>
                {
                    {"evaluationResult", feedbackChoice.ToString()}
                }
            );
        }

        //animate and wait for it to finish
        winningScreenFallDownAnimator.enabled = true;
        yield return new WaitForSeconds(winningScreenFallDownAnimator.GetCurrentAnimatorStateInfo(0).length);
        winningScreenFallDownAnimator.enabled = false;
        GameManager.instance.LoadNextLevel();
        goToNextLevelRoutine = null;
        gameObject.SetActive(false);
    }


    void LoadNextLevel()
    {
        // Ignores repeated clicks while the fall-down routine is running.
        if (goToNextLevelRoutine == null)
        {
            goToNextLevelRoutine = StartCoroutine(LoadNextLevelRoutine());
        }
    }

    private void OnLevelInitialized(Message obj)
    {
        likedToggle.isOn = false;
        dislikedToggle.isOn = false;
        feedbackChoice = PlayerFeedbackChoice.None;
        this.gameObject.SetActive(false);
        squishyFalldown.GetComponent<RectTransform>().localPosition = squishyFalldownDefaultPos;
        // Stays disabled until something calls ActivateNextLevelButton.
        nextLevelButton.interactable = false;
    }

    void LoadMainMenu()
    {
        // reset fallDown
        if (goToNextLevelRoutine != null)
        {
            // Stopped so the pending routine cannot load the next level after the menu has been
            // requested.
            StopCoroutine(goToNextLevelRoutine);
            winningScreenFallDownAnimator.enabled = false;
            goToNextLevelRoutine = null;
        }

        this.gameObject.SetActive(false);
        GameManager.instance.LoadScene("Menu", false, true);
    }

    /// <summary>
    /// Started on GameManager because this panel is inactive while the animation plays, and an
    /// inactive object cannot run coroutines. Both input paths call
    /// OnPlayerVictoryAnimationFinished, which stops this routine through skipRoutine; the touch
    /// path also breaks out.
    /// </summary>
    private IEnumerator SkipVictoryAnimationRoutine()
    {
        while (true)
        {
            if (Input.GetMouseButtonDown(0))
            {
                OnPlayerVictoryAnimationFinished(null);
            }

            if (Input.touchCount > 0 && Input.touches[0].phase == TouchPhase.Began)
            {
                OnPlayerVictoryAnimationFinished(null);
                break;
            }

            yield return null;
        }

        skipRoutine = null;
    }

    private void OnLevelWon(Message obj)
    {
        if (skipRoutine != null)
        {
            GameManager.instance.StopCoroutine(skipRoutine);
            skipRoutine = null;
        }

        // Replaces any watcher left from an earlier win.
        skipRoutine = GameManager.instance.StartCoroutine(SkipVictoryAnimationRoutine());
    }

    private void OnPlayerVictoryAnimationFinished(Message obj)
    {
        if (skipRoutine != null)
        {
            GameManager.instance.StopCoroutine(skipRoutine);
            skipRoutine = null;
        }

        // Plays the fanfare only when the panel was hidden, so a skip followed by the real finish
        // message plays it once.
        if (!gameObject.activeInHierarchy)
        {
            GameManager.instance.PlaySfx(winFanfare, 0.5f);
        }

        this.gameObject.SetActive(true);
    }

    public void ActivateNextLevelButton()
    {
        nextLevelButton.interactable = true;
    }
}
