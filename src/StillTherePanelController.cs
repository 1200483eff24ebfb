/*
 * Shows an inactivity panel that pauses the game and counts down ten seconds. Continuing hides the
 * panel and unpauses the game. When the countdown ends, a timeout is logged to analytics and the
 * menu loads, as it does from the menu button. The static timeoutTriggered flag shows other code
 * that the panel is up.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class StillTherePanelController : MonoBehaviour
{
    public static bool timeoutTriggered = false;
    private float timeoutTime = 10;
    private Coroutine timeoutRoutine;

    [SerializeField] Text stillThereText;

    public void TriggerTimeout()
    {
        gameObject.SetActive(true);
        timeoutTriggered = true;

        // Any running countdown is stopped first, so a second trigger restarts from ten.
        if (timeoutRoutine != null)
        {
            StopCoroutine(timeoutRoutine);
        }

        timeoutRoutine = StartCoroutine(TimeoutRoutine());
        MessageHub.PushQueue(new Message(MessageType.GamePaused));
    }

    public void ContinueButtonKlicked()
    {
        // Deactivating the object also stops the countdown coroutine.
        gameObject.SetActive(false);
        timeoutTriggered = false;
        MessageHub.PushQueue(new Message(MessageType.GameUnpaused));
    }

    public void MenuButtonKlicked()
    {
        GameManager.instance.LoadScene("Menu");

        if (timeoutRoutine != null)
        {
            StopCoroutine(timeoutRoutine);
        }

        gameObject.SetActive(false);
    }

    IEnumerator TimeoutRoutine()
    {
        float currTime = timeoutTime;

        while (currTime > 0.0f)
        {
            // Shows 10 first and 1 last, each for one second, so the menu loads after ten seconds.
            stillThereText.text = "There wasn't any input for a while. \n \nThe game will quit to main menu in \n" + currTime.ToString() + " seconds.";
            currTime -= 1f;
            yield return new WaitForSeconds(1f);
        }

        gameObject.SetActive(false);
        // Cleared before MenuButtonKlicked so that it does not try to stop this routine.
        timeoutRoutine = null;
       GameManager.instance.analytics.CustomDispatch("Timed out", new Dictionary<string, object>() { { "level_name", SceneManager.GetActiveScene().name } });
       MenuButtonKlicked();
    }
}
