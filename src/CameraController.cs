/*
 * Moves an orthographic camera toward a point and back to where it started, and sets its size
 * every frame from a zoom fraction. FocusPosition and Unfocus share one slot for the running move
 * coroutine: each stops the old move before starting a new one and plays the forward or reverse
 * zoom animation. The Finished callbacks push zoom-finished messages onto the MessageHub queue. A
 * won level focuses the goal's cell and sets a two-second delay before the next return.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraController : MonoBehaviour
{
    public float minZoom, maxZoom;
    public float zoomAmount; //between 0 and 1 where 0 is minZoom and 1 is maxZoom

    private float initSize;
    private Vector3 initPos;

    private Camera cam;
    private Animator the_animator;
    private Vector3 toFocus;
    private Coroutine moveRoutine;
    private float nextUnfocusDelay;
    private bool focused;
    private static List<string> focusedElements;

    public List<string> elementsToFocusOnStart;
    public static void StaticInit()
    {
        focusedElements = new List<string>();
    }

    private void Awake()
    {
        focused = false;
        GameManager.instance.SetCamera(this);
        // minZoom is taken from the saved player setting, so any inspector value is replaced when
        // the camera wakes.
        minZoom = GameManager.instance.playerData.zoomAmount;
        cam = GetComponent<Camera>();
        cam.cullingMask = GameManager.instance.mainCameraRenderMask;
        the_animator = GetComponent<Animator>();
        initSize = cam.orthographicSize;
        // This starting position, z included, is where UnfocusRoutine brings the camera back to.
        initPos = transform.position;

        MessageHub.StartListening(MessageType.LevelWon, OnLevelWon);

    }

    private void Update()
    {
        // The size is recomputed every frame, so a direct write to orthographicSize does not last.
        // Example: minZoom 4, maxZoom 8 and zoomAmount 0.5 give 4 + 4 × 0.5 = 6.
        cam.orthographicSize = minZoom + (maxZoom - minZoom) * zoomAmount;

    }

    private void OnLevelWon(Message obj)
    {
        nextUnfocusDelay = 2;
        FocusPosition(GameManager.instance.tilemap.CellToWorld(FindObjectOfType<GoalObject>().tilemapPosition));
    }

    private void Start()
    {

    }

    internal void FocusObject<T>() where T : MonoBehaviour
    {
        FocusPosition(FindObjectOfType<T>().transform.position);
    }

    public void FocusPosition(Vector3 t)
    {
        if (moveRoutine != null)
        {
            StopCoroutine(moveRoutine);
            moveRoutine = null;
        }
        the_animator.Play("CameraZoom");
        toFocus = t;
        focused = true;
        moveRoutine = StartCoroutine(FocusRoutine());
    }

    public void Unfocus()
    {
        // Does nothing unless FocusPosition has run since the last Unfocus.
        if (!focused) return;
        if (moveRoutine != null)
        {
            StopCoroutine(moveRoutine);
            moveRoutine = null;
        }
        focused = false;
        moveRoutine = StartCoroutine(UnfocusRoutine());
    }

    private IEnumerator FocusRoutine()
    {
        Vector3 trgPos = new Vector3(toFocus.x, toFocus.y, transform.position.z);
        while (Vector3.Distance(transform.position, trgPos) > 0.05f)
        {
            // Each frame covers a tenth of the remaining distance, so the speed depends on frame
            // rate. From 10 units away it takes about 51 frames to come within 0.05.
            transform.position = Vector3.Lerp(transform.position, trgPos, 0.1f);
            yield return null;
        }

        moveRoutine = null;
    }

    private IEnumerator UnfocusRoutine()
    {
        Vector3 trgPos = initPos;
        yield return new WaitForSeconds(nextUnfocusDelay);
        the_animator.Play("CameraZoomReverse");
        // The delay is used only once. Later returns start at once unless OnLevelWon sets it
        // again.
        nextUnfocusDelay = 0f;
        while (Vector3.Distance(transform.position, trgPos) > 0.05f)
        {
            transform.position = Vector3.Lerp(transform.position, trgPos, 0.1f);
            yield return null;
        }

        moveRoutine = null; 
    }

    public void ZoomAnimationFinished()
    {
        // Ends any move still running, so the camera stops wherever it is when the zoom-in
        // animation finishes.
        if (moveRoutine != null)
        {
            StopCoroutine(moveRoutine);
            moveRoutine = null;
        }

        the_animator.StopPlayback();
        MessageHub.PushQueue(new Message(MessageType.CameraZoomInFinished, this));
    }

    public void ReverseZoomAnimationFinished()
    {
        MessageHub.PushQueue(new Message(MessageType.CameraZoomOutFinished, this));
    }
}
