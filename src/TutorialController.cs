/*
 * Shows tutorial popups found under the game UI when their triggers fire, each one only once.
 * FirstInit must run first: it subscribes to TutorialPopupController's static shown and hidden
 * events and initialises each popup and its trigger. A triggered popup must pass a shown-once
 * check, a scene check and a prerequisite check. It then places a highlight arrow, focuses the
 * camera, pauses the game and is recorded in usedTriggers. Hiding the popup parks the arrows,
 * unfocuses the camera and unpauses the game.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class TutorialController : MonoBehaviour
{
    [SerializeField]
    private GameObject highlightArrowPrefab;
    [SerializeField]
    private GameObject rectHighlightArrowPrefab;

    /// <summary>
    /// Each arrow is created on first use and reused afterwards: one for world objects and one for
    /// UI elements.
    /// </summary>
    private GameObject highlightArrow;
    private GameObject rectHighlightArrow;
    public TutorialTrigger[] tutorialTriggers;
    TutorialPopupController[] controllers;
    /// <summary>
    /// Holds the triggers whose popups have been shown since FirstInit. It serves both as the
    /// shown-once record and as the prerequisite check.
    /// </summary>
    public List<TutorialTrigger> usedTriggers;

    internal void FirstInit()
    {
        TutorialPopupController.TutorialPopupTriggered += TutorialPopupController_TutorialPopupTriggered;
        TutorialPopupController.TutorialHidden += TutorialPopupController_TutorialHidden;
        usedTriggers = new List<TutorialTrigger>();
        controllers = GameManager.instance.ui.GetComponentsInChildren<TutorialPopupController>();
        // The array is sized for every popup controller, but a controller without a trigger is
        // skipped without advancing i, so the trailing slots stay null.
        tutorialTriggers = new TutorialTrigger[controllers.Length];
        int i = 0;
        foreach (TutorialPopupController c in controllers)
        {
            if (c.trigger == null)
            {
                Debug.LogError("Tutorial Popup " + c.name + " has no trigger associated.\n Please assign a TutorialTrigger in the inspector.");
                continue;
            }
            tutorialTriggers[i] = c.trigger;
            tutorialTriggers[i].Init();
            c.Init();
            i++;
        }
    }

    private void TutorialPopupController_TutorialHidden(TutorialPopupController obj)
    {
        obj.Hide();
        if (highlightArrow != null)
        {
            // The arrow goes back under this controller and is deactivated, ready for reuse by
            // PlaceHighlightArrowAtObject.
            highlightArrow.transform.SetParent(transform);
            highlightArrow.SetActive(false);
        }

        if (rectHighlightArrow != null)
        {
            rectHighlightArrow.transform.SetParent(transform);
            rectHighlightArrow.SetActive(false);
        }

        // Unfocus moves the camera back only if a focus was set, so popups with
        // CameraFocusMode.None leave the camera where it is.
        GameManager.instance.cameraController.Unfocus();
        MessageHub.PushQueue(new Message(MessageType.GameUnpaused, null));
    }

    private void TutorialPopupController_TutorialPopupTriggered(TutorialPopupController obj, Message byMessage)
    {
        //if this tutorial has already been shown return
        if (usedTriggers.Contains(obj.trigger)) return; //if this tutorial has already been triggered, don't show it again.

        //if this tutorial is not for this scene return
        if (!obj.trigger.triggerScenes.Contains(SceneManager.GetActiveScene().name)) return;

        //if any prerequisites have not been met don't show
        foreach (TutorialTrigger t in obj.trigger.prerequisites)
        {
            // A prerequisite counts only once its own popup has been shown since FirstInit.
            if (!usedTriggers.Contains(t)) return;
        }

        ParseHighlightCommand(obj, byMessage);

        ParseCameraCommand(obj, byMessage);

        // The pause is pushed before the popup is shown. The matching GameUnpaused comes from
        // TutorialPopupController_TutorialHidden.
        MessageHub.PushQueue(new Message(MessageType.GamePaused, null));


        obj.Show();
        // The trigger is recorded after the popup is shown, so the same trigger firing again later
        // returns at the first check.
        usedTriggers.Add(obj.trigger);
    }

    private void ParseCameraCommand(TutorialPopupController obj, Message byMessage)
    {
        switch (obj.trigger.cameraFocus)
        {
            case CameraFocusMode.None:
                return;
            case CameraFocusMode.Enemy:
                GameManager.instance.cameraController.FocusObject<EnemyController>();
                break;
            case CameraFocusMode.Goal:
                GameManager.instance.cameraController.FocusObject<GoalObject>();
                break;
            case CameraFocusMode.Player:
                GameManager.instance.cameraController.FocusObject<PlayerController>();
                break;
            case CameraFocusMode.Spawnpoint:
                GameManager.instance.cameraController.FocusObject<SpawnPointController>();
                break;
            case CameraFocusMode.LastPlacedBridge:
                try
                {
                    // The message that fired the trigger must carry a CorpseController as its
                    // data. Any other type is caught and only logged.
                    GameManager.instance.cameraController.FocusPosition(((CorpseController)byMessage.data).transform.position);
                }
                catch (System.InvalidCastException)
                {
                    Debug.LogError("Wasn't able to perform Camera Zoom in Tutorial Message.\n Did you specify the correct message type in the Tutorial Trigger?");
                }
                break;
            default:
                break;
        }
    }

    private void ParseHighlightCommand(TutorialPopupController obj, Message byMessage)
    {
        switch (obj.trigger.highlightTarget)
        {
            case HighlightTarget.None:
                return;
            case HighlightTarget.LastPlacedBridge:
                try
                {
                    PlaceHighlightArrowAtObject(((CorpseController)byMessage.data).gameObject);
                }
                catch (System.InvalidCastException)
                {
                    Debug.LogError("Wasn't able to perform Highlight placement in Tutorial Message.\n Did you specify the correct message type in the Tutorial Trigger?");
                }
                break;
            case HighlightTarget.Player:
                PlaceHighlightArrowAtObject<PlayerController>();
                break;
            case HighlightTarget.Enemy:
                PlaceHighlightArrowAtObject<EnemyController>();
                break;
            case HighlightTarget.Goal:
                PlaceHighlightArrowAtObject<GoalObject>();
                break;
            case HighlightTarget.Spawnpoint:
                PlaceHighlightArrowAtObject<SpawnPointController>();
                break;
            case HighlightTarget.Switch:
                PlaceHighlightArrowAtObject<SwitchObject>();
                break;
            case HighlightTarget.SPSwitch:
                PlaceHighlightArrowAtObject<SpawnPointInfluencableSwitch>();
                break;
            case HighlightTarget.Portal:
                PlaceHighlightArrowAtObject<PortalController>();
                break;
            case HighlightTarget.TilePosition:
                if (GameManager.instance.tilemap.GetTile(obj.trigger.tilePosition) != null)
                {
                    // An empty object at the cell's world position gives the arrow something to
                    // parent to, since a tile has no transform of its own.
                    GameObject anchor = new GameObject("highlight_anchor");
                    anchor.transform.position = GameManager.instance.tilemap.CellToWorld(obj.trigger.tilePosition);
                    PlaceHighlightArrowAtObject(anchor);
                }
                else
                {
                    Debug.LogError("Tutorial Trigger target Tile position does not have a valid tile. Choose different position.");
                }
                break;
            case HighlightTarget.Slimebar:
                PlaceHighlightArrowAtObject<LivesPanelController>();
                break;
            default:
                break;
        }
    }

    private void PlaceHighlightArrowAtObject(GameObject obj)
    {
        // UI elements have a RectTransform, so they get the rect arrow. Other objects get the
        // world-space arrow.
        if (obj.transform is RectTransform)
        {
            if (rectHighlightArrow == null)
                rectHighlightArrow = Instantiate(rectHighlightArrowPrefab);
            else
                rectHighlightArrow.SetActive(true);

            // Local position is zeroed before SetParent is called with worldPositionStays false,
            // which keeps local values, so the arrow ends up on the target's pivot.
            rectHighlightArrow.transform.localPosition = Vector3.zero;
            rectHighlightArrow.transform.SetParent(obj.transform, false);
        }
        else
        {
            if (highlightArrow == null)
                highlightArrow = Instantiate(highlightArrowPrefab);
            else
                highlightArrow.SetActive(true);

            highlightArrow.transform.localPosition = Vector3.zero;
            highlightArrow.transform.SetParent(obj.transform, false);
        }
    }

    private void PlaceHighlightArrowAtObject<T>() where T : MonoBehaviour
    {
        // Targets whichever active object of type T FindObjectOfType returns.
        PlaceHighlightArrowAtObject(FindObjectOfType<T>().gameObject);
    }

}
