using UnityEngine;

/// <summary>
/// A tutorial panel in the UI prefab. It reports when its trigger fires, and when the continue
/// button is pressed while it shows; TutorialController decides what follows.
/// </summary>
public class TutorialPopupController : MonoBehaviour
{
    public static event System.Action<TutorialPopupController, Message> TutorialPopupTriggered;
    public static event System.Action<TutorialPopupController> TutorialHidden;

    public TutorialTrigger trigger;

    public void Init()
    {
        trigger.triggered += OnTriggered;
        MessageHub.StartListening(MessageType.TutorialContinueButtonKlicked, OnContinueButtonClicked);
        Hide();
    }

    private void OnTriggered(Message msg)
    {
        if (TutorialPopupTriggered != null)
        {
            TutorialPopupTriggered(this, msg);
        }
    }

    private void OnContinueButtonClicked(Message msg)
    {
        if (gameObject.activeSelf && TutorialHidden != null)
        {
            TutorialHidden(this);
        }
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
