/*
 * Animates one enemy's bone rig with coroutines that advance once per fixed update. Each duration
 * becomes a step count by dividing by Time.fixedDeltaTime. Each step index is remapped to 0–1
 * progress, which is sometimes eased by an AnimationCurve. The root is not moved here during
 * travel: each step writes moveTargetPosition and broadcasts LerpEnemyPosition, and
 * EnemyMoveAnimationComplete marks the end. Stored coroutine handles coordinate the routines: Move
 * waits out the wall-block puff and resets scale if a portal routine is running. Awake subscribes
 * to MessageHub and caches eye and mouth poses; Start snapshots allTransforms, which
 * OnLevelReinitialized restores.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EnemyAnimation : MonoBehaviour
{
    #region Animation Curves
    [SerializeField]
    AnimationCurve moveAnimationCurve_part1;
    /// <summary>
    /// Eases the travel half of Move; one eased value drives the position, the mouth's return
    /// rotation and the root's return scale together.
    /// </summary>
    [SerializeField]
    AnimationCurve moveAnimationCurve_part2;
    /// <summary>
    /// Eases root travel in MoveAndEatSquishy and the shrink into a portal. Through
    /// blockWallAnimationCurve it also eases both halves of the wall-block puff.
    /// </summary>
    [SerializeField]
    AnimationCurve moveAndEatSqushynimationCurve_movingRoot;
    /// <summary>
    /// Eases the mouth closing and the root's return from its swollen scale, in both
    /// MoveAndEatSquishy and EatSquishyRoutine.
    /// </summary>
    [SerializeField]
    AnimationCurve moveAndEatSqushynimationCurve_chewing;
    [SerializeField]
    AnimationCurve eatSqushyAnimationCurve;
    /// <summary>
    /// Its value scales the mouth's upward offset of chewingIntensity: at 0 the mouth sits at its
    /// start position, at 1 it is fully raised.
    /// </summary>
    [SerializeField]
    AnimationCurve chewingAnimationCurve;
    [SerializeField]
    AnimationCurve puttingOnAGrinAnimationCurve;
    /// <summary>
    /// Not serialized; Awake points it at the moving-root curve, so tuning that curve also changes
    /// the wall-block puff.
    /// </summary>
    AnimationCurve blockWallAnimationCurve;
    #endregion

    #region Inspector Fields
    /// <summary>
    /// Durations are in seconds and become fixed-update step counts; at 0.02 s per step, 0.5 s
    /// gives 25 steps.
    /// </summary>
    [SerializeField, Space, Header("Move")]
    float moveAnimationDuration = 0.5f;

    /// <summary>
    /// The full duration sets the root-travel phase; the opening, pause and closing phases each
    /// take half of it.
    /// </summary>
    [SerializeField, Space, Header("Move and eat Squishy")]
    float moveAndEatSqushyAnimationDuration = 0.5f;

    /// <summary>
    /// EatSquishyRoutine opens the mouth in half this time and closes it over the full time.
    /// </summary>
    [SerializeField, Space, Header("Eat Squishy")]
    float eatSqushyAnimationDuration = 0.5f;

    /// <summary>
    /// Peak scale of the root bone while the mouth is open in both eating routines.
    /// </summary>
    [SerializeField]
    Vector2 eatSqushyRootBoneTargetScale = new Vector2(1.75f, 1.75f);

    [SerializeField, Header("Chewing"), Space]
    float chewingAnimationDuration = 0.5f;
    [SerializeField]
    float puttingOnAGrinAnimationDuration = 0.5f;

    /// <summary>
    /// Upward lift of the mouth, in its local space, at the top of a chew.
    /// </summary>
    [SerializeField, Range(0, 0.2f)]
    float chewingIntensity = 0.05f;

    /// <summary>
    /// Time spent shrinking into the portal; the next field sets the time spent growing back out at
    /// the destination.
    /// </summary>
    [SerializeField, Header("Teleport"), Space]
    float moveIntoTeleporterAnimationDuration = 0.5f;
    [SerializeField]
    float moveOutOfTeleporterAnimationDuration = 0.5f;

    [Space, Header("Block Wall")]
    float blockWallDuration = 0.95f;
    #endregion

    #region Sprites
    [SerializeField, Space]
    SpriteRenderer spriteRenderer;
    [SerializeField]
    SpriteRenderer mouthOpen_spriteRenderer;
    #endregion

    #region Bones and Root
    [SerializeField]
    Transform root;
    [SerializeField]
    Transform rootBone, upBone, downBone, leftBone, rightBone, eyeBone, eyeCenterBone;

    [SerializeField]
    Transform
        mouth, mouth_middle, mouth_left, mouth_right;
    #endregion

    #region Mouth
    [SerializeField]
    Transform mouthOpenTransform;
    [SerializeField]
    Transform mouthOpenSpriteMaskTransform;
    #endregion

    [SerializeField]
    Transform[] allTransforms;

    /// <summary>
    /// One snapshot per entry of allTransforms at the same index; filled in Start and applied on
    /// level reinitialization.
    /// </summary>
    TransformInfo[] transformInfos;

    /// <summary>
    /// World target of the root for the current travel step. The coroutines set it, then broadcast
    /// LerpEnemyPosition with this component as the data, so listeners read it from there.
    /// </summary>
    public Vector3 moveTargetPosition { get; private set; }
    public Vector3 originalPosition { get; private set; }

    Vector2 mouthOpenTransformDefaultPos;

    /// <summary>
    /// A non-null handle marks that animation as running. Move checks blockWallCR and
    /// moveThroughPortalCR, BlockWall checks blockWallCR, and each routine clears its own handle
    /// when it ends.
    /// </summary>
    Coroutine moveCR, moveThroughPortalCR, eatSquishyCR, idleCR, blockWallCR;

    /// <summary>
    /// One cached instance is reused by every coroutine, so each yield resumes after the next
    /// physics step and timing follows fixedDeltaTime.
    /// </summary>
    WaitForFixedUpdate waitForFixedUpdate;

    Vector2[] moveDirections;

    /// <summary>
    /// Keys are exact unit vectors; a lookup with any other vector finds no entry.
    /// </summary>
    Dictionary<Vector2, Transform> bonesByDirection;
    Vector2 mouthOpenDirectionOffset;
    /// <summary>
    /// Direction of the last finished Move. It stays zero until the first move, which Move treats
    /// as a change so the eyes shift on that move.
    /// </summary>
    Vector2 previousMoveDirection;

    /// <summary>
    /// Polled on every step of MoveThroughPortal; when true, the routine jumps to the destination,
    /// reports the teleport and clears both itself and this flag.
    /// </summary>
    bool cancelPortalAnimation;

    /// <summary>
    /// Captured in Awake; baselines for the eye offsets that Move applies.
    /// </summary>
    Vector2 eyeDefaultPos;
    Vector2 eyeCenterDefaultPos;

    /// <summary>
    /// Awake runs before any Start, so the default mouth and eye positions come from the authored
    /// pose before anything animates them.
    /// </summary>
    void Awake()
    {
        MessageHub.StartListening(MessageType.LevelFailed, OnLevelFailed);
        MessageHub.StartListening(MessageType.ResetLevel, OnResetLevel);
        MessageHub.StartListening(MessageType.LevelReinitialized, OnLevelReinitialized);
        MessageHub.StartListening(MessageType.LevelWon, OnLevelWon);
        MessageHub.StartListening(MessageType.EnemyMoved, OnEnemyMoved);
        MessageHub.StartListening(MessageType.EnemyTeleported, OnEnemyTeleported);

        MessageHub.StartListening(MessageType.SquishyMovingIntoEnemyStart, OnSquishyMovingIntoEnemyStart);

        waitForFixedUpdate = new WaitForFixedUpdate();

        mouthOpenTransformDefaultPos = mouthOpenTransform.localPosition;

        blockWallAnimationCurve = moveAndEatSqushynimationCurve_movingRoot;

        eyeDefaultPos = eyeBone.localPosition;
        eyeCenterDefaultPos = eyeCenterBone.localPosition;
    }

    void Start()
    {
        moveDirections = new Vector2[] { Vector2.up, Vector2.down, Vector2.left, Vector2.right };

        bonesByDirection = new Dictionary<Vector2, Transform>();
        bonesByDirection.Add(Vector2.up, upBone);
        bonesByDirection.Add(Vector2.left, leftBone);
        bonesByDirection.Add(Vector2.right, rightBone);
        bonesByDirection.Add(Vector2.down, downBone);

        // Taken in Start, so the saved defaults are the pose the transforms have once every Awake
        // has run.
        SaveDefaultTransformValues();
    }

    private void OnSquishyMovingIntoEnemyStart(Message obj)
    {
        EnemyAnimation enemyAnimation = obj.data as EnemyAnimation;

        // The message data must be this exact component. Another enemy's data, or data that isn't
        // an EnemyAnimation (the cast then gives null), leaves this one idle.
        if (Equals(enemyAnimation))
        {
            EatSquishy();
        }
    }

    void OnEnemyTeleported(Message obj)
    {

    }

    void OnEnemyMoved(Message obj)
    {

    }

    void OnLevelWon(Message obj)
    {
    }

    void OnLevelReinitialized(Message obj)
    {
        ResetToDefaultTransformValues();
    }

    void OnResetLevel(Message obj)
    {
    }

    void OnLevelFailed(Message obj)
    {
    }

    /// <summary>
    /// Each call starts a new routine and stores its handle in moveCR, replacing any earlier
    /// handle.
    /// </summary>
    public void ExecuteMove(Vector2 dir)
    {
        moveCR = StartCoroutine(Move(dir));
    }

    IEnumerator Move(Vector2 dir)
    {
        // Move holds until the wall-block puff, including its trailing 0.25 s wait, has cleared
        // blockWallCR, so the two never scale the root bone at the same time.
        if (blockWallCR != null)
        {
            while (blockWallCR != null)
            {
                yield return null;
            }
        }

        // A portal routine still running may have left the root shrunk; scale is set back to one
        // so the squash starts from normal size.
        if (moveThroughPortalCR != null)
        {
            rootBone.localScale = Vector2.one;
        }
        bool verticalMovement = dir == Vector2.up || dir == Vector2.down;

        // With 0.5 s at 0.02 s per step this gives 25 steps, and integer division gives 12 per
        // half, so the odd step is dropped. A duration under two steps gives halfSteps 0, and both
        // loops are skipped.
        int stepsMove = Mathf.RoundToInt(moveAnimationDuration / Time.fixedDeltaTime);
        int halfSteps = stepsMove / 2;
        float progress = 0;

        // A fresh random tilt within ±25 degrees is picked for every move.
        var randomMouthRotation = Random.Range(-25f, 25f);
        Quaternion trgRotation = Quaternion.Euler(0, 0, randomMouthRotation);
        Quaternion startRotation = Quaternion.identity;

        Vector2 trgScale = new Vector2(1.5f, 1.5f);

        // The first half is a linear wind-up with no curve: the mouth tilts and the root swells to
        // 1.5x while the enemy stays in place.
        for (int i = 0; i < halfSteps; i++)
        {
            progress = AnimationsHelper.Remap(i, 0, halfSteps - 1, 0, 1);

            mouth.localRotation = Quaternion.Lerp(startRotation, trgRotation, progress);
            rootBone.localScale = Vector2.Lerp(Vector2.one, trgScale, progress);

            yield return waitForFixedUpdate;
        }

        // Travel starts from the root's world position after the wind-up and ends one world unit
        // along dir. For example, from (3,2) moving left, it ends at (2,2).
        Vector2 rootStartPos = root.position;
        Vector2 rootEndPos = root.position + (Vector3)dir;
        Vector2 newStartScale = rootBone.localScale;

        float eyeMoveMagnitude = 0.1f;
        // Vertical moves shift the eye centre less. For dir right, the eye offset is (0.1,0) and
        // the eye-centre offset is (0.05,0); for dir up, they are (0,0.1) and (0,0.02).
        float eyeCenterMoveMagnitude = verticalMovement ? 0.02f : 0.05f;

        Vector2 eyeTrgPos = eyeDefaultPos + (dir * eyeMoveMagnitude);
        Vector2 eyeCenterTrgPos = eyeCenterDefaultPos + (dir * eyeCenterMoveMagnitude);

        for (int i = 0; i < halfSteps; i++)
        {
            progress = AnimationsHelper.Remap(i, 0, halfSteps - 1, 0, 1);
            progress = moveAnimationCurve_part2.Evaluate(progress);

            moveTargetPosition = Vector2.Lerp(rootStartPos, rootEndPos, progress);

            // Sent every step, so listeners get one LerpEnemyPosition per fixed update along the
            // eased path.
            GameManager.instance.messageHub.BroadcastImmediate(new Message(MessageType.LerpEnemyPosition, this));

            mouth.localRotation = Quaternion.Lerp(trgRotation, startRotation, progress);

            rootBone.localScale = Vector2.Lerp(newStartScale, Vector2.one, progress);

            // Eyes animate only on a change of direction or on the first move; repeating a
            // direction leaves them at the offset the last move set. They lerp from the default
            // pose, so a turn starts from centre.
            if(previousMoveDirection != dir || previousMoveDirection == Vector2.zero)
            {
                eyeBone.localPosition = Vector2.Lerp(eyeDefaultPos, eyeTrgPos, progress);
                eyeCenterBone.localPosition = Vector2.Lerp(eyeCenterDefaultPos, eyeCenterTrgPos, progress);
            }            

            yield return waitForFixedUpdate;
        }

        // The scale is forced back to exactly one, whatever the curve gave on the last step.
        rootBone.localScale = Vector2.one;

        // Sent once per Move, after the scale reset, as the signal that this move's animation is
        // over.
        GameManager.instance.messageHub.BroadcastImmediate(new Message(MessageType.EnemyMoveAnimationComplete, this));

        previousMoveDirection = dir;

        moveCR = null;
    }

    public void ExecuteMoveAndEatSquishy(Vector2 dir)
    {
        // The handle isn't stored, so the checks in Move and BlockWall don't see this routine.
        StartCoroutine(MoveAndEatSquishy(dir));
    }

    IEnumerator MoveAndEatSquishy(Vector2 dir)
    {
        // Phases run in order: open (half duration), pause (half), travel (full), close (half),
        // then chew (chewingAnimationDuration).
        int stepsMove = Mathf.RoundToInt(moveAndEatSqushyAnimationDuration / Time.fixedDeltaTime);
        int stepsOpenMouth = Mathf.RoundToInt(moveAndEatSqushyAnimationDuration * 0.5f / Time.fixedDeltaTime);
        int stepsPause = Mathf.RoundToInt(moveAndEatSqushyAnimationDuration * 0.5f / Time.fixedDeltaTime);
        int stepsClosingMouth = Mathf.RoundToInt(moveAndEatSqushyAnimationDuration * 0.5f / Time.fixedDeltaTime);
        int stepsChewing = Mathf.RoundToInt(chewingAnimationDuration / Time.fixedDeltaTime);

        Vector2 rootBoneStartPos = rootBone.transform.localPosition;
        Vector2 rootBoneTargetScale = eatSqushyRootBoneTargetScale;

        // The open-mouth sprite is nudged 0.05 along dir; this routine does not move it back.
        mouthOpenTransform.localPosition = mouthOpenTransformDefaultPos + (dir * 0.05f);

        float progress = 0;

        // Opening is linear: the mask grows from zero to full size while the root swells to
        // eatSqushyRootBoneTargetScale.
        for (int i = 0; i < stepsOpenMouth; i++)
        {
            progress = AnimationsHelper.Remap(i, 0, stepsOpenMouth - 1, 0, 1);
            mouthOpenSpriteMaskTransform.localScale = Vector2.Lerp(Vector2.zero, Vector2.one, progress);
            rootBone.transform.localScale = Vector2.Lerp(Vector2.one, rootBoneTargetScale, progress);

            yield return waitForFixedUpdate;
        }

        for (int i = 0; i < stepsPause; i++)
        {
            yield return waitForFixedUpdate;
        }

        // The root position is read only after the open and pause phases, so travel starts
        // wherever the root is at that point.
        Vector2 rootStartPos = root.position;
        Vector2 rootEndPos = root.position + (Vector3)dir;

        for (int i = 0; i < stepsMove; i++)
        {
            progress = AnimationsHelper.Remap(i, 0, stepsMove - 1, 0, 1);
            progress = moveAndEatSqushynimationCurve_movingRoot.Evaluate(progress);

            moveTargetPosition = Vector2.Lerp(rootStartPos, rootEndPos, progress);

            GameManager.instance.messageHub.BroadcastImmediate(new Message(MessageType.LerpEnemyPosition, this));

            yield return waitForFixedUpdate;
        }

        // Completion is announced as soon as travel ends, before the mouth closes and the chew
        // plays, so the move is reported done while the face is still animating.
        GameManager.instance.messageHub.BroadcastImmediate(new Message(MessageType.EnemyMoveAnimationComplete, this));

        for (int i = 0; i < stepsClosingMouth; i++)
        {
            progress = AnimationsHelper.Remap(i, 0, stepsClosingMouth - 1, 0, 1);
            progress = moveAndEatSqushynimationCurve_chewing.Evaluate(progress);

            mouthOpenSpriteMaskTransform.localScale = Vector2.Lerp(Vector2.one, Vector2.zero, progress);
            rootBone.transform.localScale = Vector2.Lerp(rootBoneTargetScale, Vector2.one, progress);

            yield return waitForFixedUpdate;
        }

        // Chewing raises the mouth from its current position by chewingIntensity, scaled by the
        // curve. The curve's value on the last step decides where the mouth ends, and the start
        // position isn't restored.
        Vector2 mouthRootStartPos = mouth.localPosition;
        Vector2 mouthRootTrgPos = mouth.localPosition + new Vector3(0, chewingIntensity, 0);

        for (int i = 0; i < stepsChewing; i++)
        {
            progress = AnimationsHelper.Remap(i, 0, stepsChewing - 1, 0, 1);
            progress = chewingAnimationCurve.Evaluate(progress);

            mouth.localPosition = Vector2.Lerp(mouthRootStartPos, mouthRootTrgPos, progress);

            yield return waitForFixedUpdate;
        }
    }

    public void ExecuteMoveIntoPortal(Vector2 dir, Vector3Int originalPos, Vector3Int newPos)
    {
        // The handle is stored so that Move can see that a portal animation is still running.
        moveThroughPortalCR = StartCoroutine(MoveThroughPortal(dir, originalPos, newPos));
    }

    IEnumerator MoveThroughPortal(Vector2 dir, Vector3Int originalPos, Vector3Int newPos)
    {
        int stepsIntoPortal = Mathf.RoundToInt(moveIntoTeleporterAnimationDuration / Time.fixedDeltaTime);
        int stepsOutOfPortal = Mathf.RoundToInt(moveOutOfTeleporterAnimationDuration / Time.fixedDeltaTime);

        float progress = 0;

        Vector2 rootStartPos = root.position;

        for (int i = 0; i < stepsIntoPortal; i++)
        {
            // The cancel branch skips the remaining animation but still puts the enemy at the
            // destination and reports the teleport, as the full path does.
            if (cancelPortalAnimation)
            {
                //Cancel animation
                transform.parent.position = GameManager.instance.tilemap.CellToWorld(newPos);
                // Sent through PushQueue with the EnemyController found on a parent and both
                // cells, the same message the uncancelled path sends at its end.
                MessageHub.PushQueue(new Message(MessageType.EnemyTeleported, new EnemyMoveData(GetComponentInParent<EnemyController>(), originalPos, newPos)));
                moveThroughPortalCR = null;
                cancelPortalAnimation = false;
                yield break;
            }

            progress = AnimationsHelper.Remap(i, 0, stepsIntoPortal - 1, 0, 1);
            progress = moveAndEatSqushynimationCurve_movingRoot.Evaluate(progress);

            // The root shrinks from full size to zero, eased by the moving-root curve.
            rootBone.localScale = Vector2.Lerp(Vector2.one, Vector2.zero, progress);

            yield return waitForFixedUpdate;
        }

        // The parent object moves to the destination cell between the shrink and the grow, while
        // the root is at zero scale.
        transform.parent.position = GameManager.instance.tilemap.CellToWorld(newPos);

        for (int i = 0; i < stepsOutOfPortal; i++)
        {
            if (cancelPortalAnimation)
            {
                //Cancel animation
                transform.parent.position = GameManager.instance.tilemap.CellToWorld(newPos);
                MessageHub.PushQueue(new Message(MessageType.EnemyTeleported, new EnemyMoveData(GetComponentInParent<EnemyController>(), originalPos, newPos)));
                moveThroughPortalCR = null;
                cancelPortalAnimation = false;
                yield break;
            }

            progress = AnimationsHelper.Remap(i, 0, stepsOutOfPortal - 1, 0, 1);
            // The grow back to full size is linear, with no curve.
            rootBone.localScale = Vector2.Lerp(Vector2.zero, Vector2.one, progress);

            yield return waitForFixedUpdate;
        }

        // The teleport is reported only after the enemy has grown back to full size.
        MessageHub.PushQueue(new Message(MessageType.EnemyTeleported, new EnemyMoveData(GetComponentInParent<EnemyController>(), originalPos, newPos)));

        moveThroughPortalCR = null;
    }

    public void BlockWall(WallObject wallObject)
    {
        print("Block wall:" + gameObject.name);

        // Only one puff runs at a time; calls made while blockWallCR is set are ignored, along
        // with their wallObject.
        if (blockWallCR == null)
        {
            blockWallCR = StartCoroutine(BlockWallRoutine(wallObject));
        }
    }

    IEnumerator BlockWallRoutine(WallObject wallObject)
    {
        // The wall's renderer is shown for the puff and hidden again at the end of the routine.
        wallObject.The_renderer.enabled = true;

        int stepsMove = Mathf.RoundToInt(blockWallDuration / Time.fixedDeltaTime);
        int halfSteps = stepsMove / 2;
        float progress = 0;

        // Targets at the peak: root at 2x, eye at 1.5x, eye centre shrunk to 0.25x, and the mouth
        // middle raised 0.14.
        Vector2 trgScaleRoot = new Vector2(2, 2);

        Vector2 trgScaleEye = Vector2.one * 1.5f;
        Vector2 trgScaleEyeCenter = Vector2.one * 0.25f;

        // The mouth middle's position when the routine starts is its baseline, so it returns
        // there, not to the snapshot taken in Start.
        Vector3 mouthMiddleDefaultPos = mouth_middle.localPosition;
        Vector2 trgPosMouthMiddle = mouthMiddleDefaultPos + new Vector3(0, 0.14f);

        for (int i = 0; i < halfSteps; i++)
        {
            progress = AnimationsHelper.Remap(i, 0, halfSteps - 1, 0, 1);
            progress = blockWallAnimationCurve.Evaluate(progress);

            rootBone.localScale = Vector2.Lerp(Vector2.one, trgScaleRoot, progress);

            eyeBone.localScale = Vector2.Lerp(Vector2.one, trgScaleEye, progress);
            eyeCenterBone.localScale = Vector2.Lerp(Vector2.one, trgScaleEyeCenter, progress);

            mouth_middle.localPosition = Vector2.Lerp(mouthMiddleDefaultPos, trgPosMouthMiddle, progress);

            yield return waitForFixedUpdate;
        }

        // The root is set to full puff scale between the grow and shrink halves, so the shrink
        // always starts from 2x.
        rootBone.localScale = trgScaleRoot;

        for (int i = 0; i < halfSteps; i++)
        {
            progress = AnimationsHelper.Remap(i, 0, halfSteps - 1, 0, 1);
            progress = blockWallAnimationCurve.Evaluate(progress);

            rootBone.localScale = Vector2.Lerp(trgScaleRoot, Vector2.one, progress);

            eyeBone.localScale = Vector2.Lerp(trgScaleEye, Vector2.one, progress);
            eyeCenterBone.localScale = Vector2.Lerp(trgScaleEyeCenter, Vector2.one, progress);

            mouth_middle.localPosition = Vector2.Lerp(trgPosMouthMiddle, mouthMiddleDefaultPos, progress);

            yield return waitForFixedUpdate;
        }

        // All animated values are snapped to their rest values, so the eased loops' final steps
        // don't need to land exactly.
        rootBone.localScale = Vector2.one;
        eyeBone.localScale = Vector2.one;
        eyeCenterBone.localScale = Vector2.one;
        mouth_middle.localPosition = mouthMiddleDefaultPos;

        wallObject.The_renderer.enabled = false;

        // The handle stays set for another 0.25 s after the wall is hidden, so new puffs are still
        // ignored and any waiting Move is held for that time.
        yield return new WaitForSeconds(0.25f);

        blockWallCR = null;
    }

    IEnumerator ExitPortal()
    {
        yield return null;
    }

    public void EatSquishy()
    {
        // Started by OnSquishyMovingIntoEnemyStart; as with MoveAndEatSquishy, the handle isn't
        // kept.
        StartCoroutine(EatSquishyRoutine());
    }

    IEnumerator EatSquishyRoutine()
    {
        // Opening takes half the duration and closing the full duration; with 0.5 s at 0.02 s per
        // step, closing runs 25 steps.
        int stepsOpenMouth = Mathf.RoundToInt(eatSqushyAnimationDuration * 0.5f / Time.fixedDeltaTime);
        int stepsCloseMouth = Mathf.RoundToInt(eatSqushyAnimationDuration / Time.fixedDeltaTime);
        int stepsChewing = Mathf.RoundToInt(chewingAnimationDuration / Time.fixedDeltaTime);
        int stepsGrinning = Mathf.RoundToInt(puttingOnAGrinAnimationDuration / Time.fixedDeltaTime);

        float progress = 0;

        Vector2 rootBoneTargetScale = eatSqushyRootBoneTargetScale;

        // Unlike MoveAndEatSquishy, the opening here is eased by eatSqushyAnimationCurve.
        for (int i = 0; i < stepsOpenMouth; i++)
        {
            progress = AnimationsHelper.Remap(i, 0, stepsOpenMouth - 1, 0, 1);
            progress = eatSqushyAnimationCurve.Evaluate(progress);
            mouthOpenSpriteMaskTransform.localScale = Vector2.Lerp(Vector2.zero, Vector2.one, progress);
            rootBone.transform.localScale = Vector2.Lerp(Vector2.one, rootBoneTargetScale, progress);

            yield return waitForFixedUpdate;
        }

        for (int i = 0; i < stepsCloseMouth; i++)
        {
            progress = AnimationsHelper.Remap(i, 0, stepsCloseMouth - 1, 0, 1);
            progress = moveAndEatSqushynimationCurve_chewing.Evaluate(progress);

            mouthOpenSpriteMaskTransform.localScale = Vector2.Lerp(Vector2.one, Vector2.zero, progress);
            rootBone.transform.localScale = Vector2.Lerp(rootBoneTargetScale, Vector2.one, progress);

            yield return waitForFixedUpdate;
        }


        // Sent with null data after the mouth closes and before chewing, so the squishy's finish
        // follows the swallow, not the end of the chew.
        GameManager.instance.messageHub.BroadcastImmediate(new Message(MessageType.SquishyMovingIntoEnemyFinish, null));

        // The chew works as in MoveAndEatSquishy: it lifts the mouth from wherever it is now,
        // scaled by chewingAnimationCurve.
        Vector2 mouthRootStartPos = mouth.localPosition;
        Vector2 mouthRootTrgPos = mouth.localPosition + new Vector3(0, chewingIntensity, 0);

        for (int i = 0; i < stepsChewing; i++)
        {
            progress = AnimationsHelper.Remap(i, 0, stepsChewing - 1, 0, 1);
            progress = chewingAnimationCurve.Evaluate(progress);

            mouth.localPosition = Vector2.Lerp(mouthRootStartPos, mouthRootTrgPos, progress);

            yield return waitForFixedUpdate;
        }

        Quaternion mouthLeftStartRotation = mouth_left.localRotation;
        Quaternion mouthRightStartRotation = mouth_right.localRotation;

        Quaternion mouthLeftTargetRotation = Quaternion.Euler(0, 0, -47.4f);
        Quaternion mouthRightTargetRotation = Quaternion.Euler(0, 0, 61.5f);
    }

    IEnumerator Idle()
    {
        while (true)
        {
            yield return new WaitForEndOfFrame();
        }
    }

    void SaveDefaultTransformValues()
    {
        // Index i of transformInfos describes allTransforms[i]; the reset relies on that alignment
        // and on allTransforms keeping its size after Start.
        transformInfos = new TransformInfo[allTransforms.Length];

        for (int i = 0; i < allTransforms.Length; i++)
        {
            transformInfos[i] = AnimationsHelper.CreateTransformInfo(allTransforms[i]);
        }
    }

    void ResetToDefaultTransformValues()
    {
        // Restores each saved transform snapshot to the transform at the same index.
        for (int i = 0; i < transformInfos.Length; i++)
        {
            AnimationsHelper.ApplyTransformInfo(allTransforms[i], transformInfos[i]);
        }
    }
}
