/*
 * Asset that turns any of its configured MessageHub messages into its triggered event. It also
 * holds the display rules for the matching popup: scenes, prerequisites, camera focus and
 * highlight target. Init must be called to subscribe to the messages.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "TutorialTrigger", menuName = "Inventory/List", order = 1)]
public class TutorialTrigger : ScriptableObject
{
    /// <summary>
    /// This field hides Object.name, so the warning in Init prints this field rather than the
    /// asset's name.
    /// </summary>
    public new string name;

    public TutorialTrigger[] prerequisites;
    public MessageType[] triggerMessages;
    public event System.Action<Message> triggered;
    public string[] triggerScenes;
    public CameraFocusMode cameraFocus;
    public HighlightTarget highlightTarget;
    public Vector3Int tilePosition;

    public void Trigger(Message msg)
    {
        if (triggered != null)
            triggered(msg);
        else
            Debug.LogError("Tutorial trigger event has no subscribers.");
    }

    public void Init()
    {
        if (triggerMessages.Length == 0)
        {
            Debug.LogWarning("Tutorial trigger " + name + " has no trigger messages and will never be shown.");
        }
        foreach (MessageType t in triggerMessages)
        {
            MessageHub.StartListening(t, TriggerReceived, true);
        }
    }

    private void TriggerReceived(Message obj)
    {
        Trigger(obj);
    }
}
