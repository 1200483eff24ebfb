/*
 * Shows and hides the pause overlay, which starts hidden, and announces pausing, resuming and
 * level resets through MessageHub.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class PauseMenu : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        gameObject.SetActive(false);
    }

    public void PauseButtonClicked()
    {
        gameObject.SetActive(true);
        MessageHub.PushQueue(new Message(MessageType.GamePaused, null));
    }

    public void ContinueButtonClicked()
    {
        gameObject.SetActive(false);
        MessageHub.PushQueue(new Message(MessageType.GameUnpaused, null));
    }

    public void MenuButtonClicked()
    {
        // Loads the menu scene and hides the overlay without pushing GameUnpaused.
        GameManager.instance.LoadScene("Menu");
        gameObject.SetActive(false);
    }

    public void ResetButtonClicked()
    {
        MessageHub.PushQueue(new Message(MessageType.ResetLevel));
        gameObject.SetActive(false);
    }

    public void HelpButtonClicked()
    {
    }
}
