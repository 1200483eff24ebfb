/*
 * Shows this object in one named scene after a delay, once the player is loaded or the game is
 * unpaused, then hides it for good when hideMessage arrives. A pause cancels a pending delay. An
 * unpause restarts it unless the object has already been shown or the player is suspended.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class TutorialVanishController : MonoBehaviour
{
    public string level_to_show = "Level3";
    public MessageType hideMessage;
    private bool hasBeenShown;
    private Coroutine initRoutine;
    [SerializeField]
    private float delay;

    private void Awake()
    {
        hasBeenShown = false;
        MessageHub.StartListening(MessageType.PlayerObjectLoaded, Init, true);
        MessageHub.StartListening(MessageType.GameUnpaused, OnGameUnpaused, MethodPriority.UpdateUI, true);
        MessageHub.StartListening(MessageType.GamePaused, OnGamePaused, true);
    }

    private void OnGamePaused(Message obj)
    {
        if(initRoutine != null)
        {
            // The coroutine runs on GameManager because this object stays inactive until it is
            // shown, and a coroutine cannot run on an inactive object. It therefore has to be
            // stopped through GameManager too.
            GameManager.instance.StopCoroutine(initRoutine);
            initRoutine = null;
        }
    }

    private void OnGameUnpaused(Message obj)
    {
        if (GameManager.instance.player.state == PlayerController.PlayerStates.Suspended) return;
        if (!hasBeenShown)
            Init(null);
    }

    private void Init(Message msg)
    {
        // Only one delay is pending at a time, so a second Init restarts the wait from zero.
        if (initRoutine != null) GameManager.instance.StopCoroutine(initRoutine);
        initRoutine = GameManager.instance.StartCoroutine(InitRoutine());
    }

    private IEnumerator InitRoutine()
    {
        yield return new WaitForSeconds(delay);
        ExecInit();
    }

    private void ExecInit()
    {
        // Shown only in level_to_show and only while the game state is Running; otherwise it stays
        // hidden.
        if (SceneManager.GetActiveScene().name == level_to_show && GameManager.instance.gameState == GameState.Running)
            {
                gameObject.SetActive(true);
                hasBeenShown = true;
                // Hide unsubscribes itself, so this subscription lasts only until the first
                // hideMessage.
                MessageHub.StartListening(hideMessage, Hide);
            }
            else
            {
                gameObject.SetActive(false);
            }
            initRoutine = null;
    }

    public void FirstInit()
    {
        gameObject.SetActive(false);
    }

    private void Hide(Message msg)
    {
        gameObject.SetActive(false);
        MessageHub.StopListening(hideMessage, Hide);
    }
}
