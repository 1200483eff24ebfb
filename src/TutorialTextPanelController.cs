/*
 * Announces a click on the tutorial panel's continue button through MessageHub.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialTextPanelController : MonoBehaviour
{
    public Text textComp;

    public void ClickContinueButton()
    {
        MessageHub.PushQueue(new Message(MessageType.TutorialContinueButtonKlicked));
    }
}
