/*
 * Offers a level reset through MessageHub and a return to the menu scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class RestartButton : MonoBehaviour
{
    public void ResetButton()
    {
        print("Reset");
        MessageHub.PushQueue(new Message(MessageType.ResetLevel));
    }

    public void BackToMenu()
    {
        // Outside the scenes listed in noLoadNames, leaving is logged to analytics as "Timed out"
        // with the scene name.
        if (!GameManager.instance.noLoadNames.Contains(SceneManager.GetActiveScene().name))
        {
            GameManager.instance.analytics.CustomDispatch("Timed out", new Dictionary<string, object>() { { "level_name" , SceneManager.GetActiveScene().name } });
        }
        GameManager.instance.LoadScene("Menu");
    }
}
