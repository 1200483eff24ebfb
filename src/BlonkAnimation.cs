/*
 * Animates the player's bone-rigged sprite: grid moves, throws, wall bumps, teleports, deaths,
 * respawns, victories and idle motion. Every animation is a coroutine that advances once per
 * physics tick. Awake caches bones and rest poses and subscribes handlers to MessageHub events.
 * Each handler starts or stops a coroutine and keeps its handle in a field, so later handlers can
 * interrupt it. Shared flags such as moving, throwing and walkingIntoWall are read by
 * CancelAnimation and by the idle loops to cut or pause other animations. Poses are
 * BoneTransformInfo arrays indexed in the same order as allTransforms.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class BlonkAnimation : MonoBehaviour
{
    /// <summary>
    /// The order matches the moveDirections array built in Awake (up, down, left, right), so
    /// (int)dir indexes it. The Execute methods cast a Direction to this enum, so Direction's
    /// values must follow the same order.
    /// </summary>
    public enum MoveDirections { UP, DOWN, LEFT, RIGHT };
    /// <summary>
    /// NONE never cancels. PLAYER_INPUT_ALL cancels while a move, throw or wall bump is active.
    /// PLAYER_INPUT_SUCCESS cancels only on a move or throw.
    /// </summary>
    public enum AnimationCancelCondition { NONE, PLAYER_INPUT_ALL, PLAYER_INPUT_SUCCESS };

    /// <summary>
    /// Every set broadcasts PlayerMoveAnimationStateUpdated immediately with the new value,
    /// including a repeated true from back-to-back moves. Listeners therefore hear when a move
    /// animation starts and when it ends. GameManager.instance must exist before the first set.
    /// </summary>
    public bool moving { get { return _moving; } private set { _moving = value; GameManager.instance.messageHub.BroadcastImmediate(new Message(MessageType.PlayerMoveAnimationStateUpdated, _moving)); } }
    private bool _moving;
    /// <summary>
    /// True while MoveEyeballAround is gliding the pupil to a target; Blink waits while it is set.
    /// </summary>
    bool movingEyeball;
    /// <summary>
    /// Set for the whole run of ShakeAfterMove; the idle eyeball loop pauses while it is true.
    /// </summary>
    bool shakingAfterMove;
    /// <summary>
    /// Set during WalkIntoWall and counted as player input by PLAYER_INPUT_ALL.
    /// </summary>
    bool walkingIntoWall;
    /// <summary>
    /// Set during ExitTeleporter so that Blink does not start a blink mid-spin.
    /// </summary>
    bool exitingTeleporter;
    /// <summary>
    /// Set by GetEaten and cleared by Respawn; DieForGood skips the lava keyframes while it is set.
    /// </summary>
    bool eatenByEnemy;

    [SerializeField, Space, Header("Moving")] bool smoothMovement;
    /// <summary>
    /// Seconds per grid step, turned into fixed steps for each move; 0.2 s at 0.02 s per step is
    /// about 10 steps.
    /// </summary>
    [SerializeField] float moveDuration = .2f;
    /// <summary>
    /// Scales how far the first flanking bone is dragged along finalTargetDir. It is overwritten
    /// with a random 0.5 to 1 whenever randomizeSecondaryBonesMoveAmount is on.
    /// </summary>
    [SerializeField, Range(0f, 1f)] float secondaryBoneMoveModifier = .5f;
    [SerializeField, Range(0f, 1f)] float secondaryBoneMoveModifier2 = .5f;
    /// <summary>
    /// Eye and mouth drag factors are rewritten at the start of each move by the direction rule or
    /// the randomizer. The Inspector value survives only when both options are off.
    /// </summary>
    [SerializeField, Range(0f, 1f)] float eyeMoveModifier = 1f;
    [SerializeField, Range(0f, 1f)] float mouthMoveModifier = 1f;
    /// <summary>
    /// Fraction of the move's steps spent stretching out; the rest springs back. The random 0.3 to
    /// 0.7 pick writes into this field, so the value persists between moves.
    /// </summary>
    [SerializeField, Range(0.25f, 0.75f)] float firstMovementPart_normalizedDuration = .5f;
    [SerializeField] bool randomizeSecondaryBonesMoveAmount;
    [SerializeField] bool randomizeEyeAndMouthBoneMoveAmount;
    [SerializeField] bool directionBasedEyeAndMouthModifier;
    [SerializeField] bool randomizefirstMovementPart_normalizedDuration;
    /// <summary>
    /// Adds a random sideways component to finalTargetDir, so secondary bones, eye and mouth drift
    /// off the move axis.
    /// </summary>
    [SerializeField] bool addRandomMovementOnNonMoveAxis = true;
    /// <summary>
    /// Range of that sideways amount; moving LEFT with 0.3 picked gives finalTargetDir (-1, 0.3).
    /// </summary>
    [SerializeField, Range(0f, 0.25f)] float minNonMoveAxisAmount = .25f;
    [SerializeField, Range(0.25f, 0.5f)] float maxNonMoveAxisAmount = .5f;
    /// <summary>
    /// Part 1 shapes the stretch phase. Part 2 shapes the spring-back phase and also the broadcast
    /// player position.
    /// </summary>
    [SerializeField] AnimationCurve moveCurvePart1;
    [SerializeField] AnimationCurve moveCurvePart2;
    /// <summary>
    /// The most recent curve value, written every step by whichever move routine is running.
    /// </summary>
    float moveCurveGraphValue;
    int moveAnimSteps;

    //Shake After Move
    [SerializeField, Space, Header("Shake After Move")] bool shakeAfterMove;
    /// <summary>
    /// Duration of the first shake segment. Later segments grow quadratically, up to four times
    /// this.
    /// </summary>
    [SerializeField, Range(0.05f, .3f)] float shakeAfterMoveBaseDurationPerStep = .1f;
    /// <summary>
    /// Number of shake targets. ShakeAfterMove plays one more segment that returns the bones to
    /// where they started.
    /// </summary>
    [SerializeField, Range(4, 20)] int shakeAfterMoveSteps = 8;
    /// <summary>
    /// Offset in local units for the first, strongest shake target.
    /// </summary>
    [SerializeField] float shakeAfterMoveIntensity = .015f;

    //Opening Mouth 
    [SerializeField, Space, Header("Prepare Throw"), Range(.05f, 1f)] float openMouthAmount = .05f;
    [SerializeField] float openMouthDuration = .1f;
    [SerializeField] float closeMouthDuration = .1f;
    /// <summary>
    /// Added on even steps and subtracted on odd steps of the mouth-opening phase, giving a
    /// per-tick jitter around scale one.
    /// </summary>
    [SerializeField] Vector2 prepareThrowScaleShakeAmount;
    int openCloseMouthAnimSteps;

    //Throwing
    [SerializeField, Space, Header("Throwing")] float throwDuration = .2f;
    /// <summary>
    /// Uniform scales that eye, pupil and mouth reach at the midpoint of the throw.
    /// </summary>
    [SerializeField] float eyeEnlargeAmount = 2f;
    [SerializeField] float eyeCenterEnlargeAmount = 2f;
    [SerializeField] float mouthEnlargeAmount = 2f;
    /// <summary>
    /// Hold time at the throw midpoint, converted to steps and rounded up to an even count.
    /// </summary>
    [SerializeField] float halfWayFreezeDuration = .2f;
    [SerializeField] float dirBoneThrowMod = .2f;
    /// <summary>
    /// When on, the mouth scale alternates by wretchScaleShakeAmount on each step of the midpoint
    /// hold.
    /// </summary>
    [SerializeField] bool wretch = true;
    [SerializeField] Vector2 wretchScaleShakeAmount;
    /// <summary>
    /// Normalized aim direction set on each aim update. ThrowSpawnPoint negates it in place so the
    /// recoil shake goes against the aim.
    /// </summary>
    public Vector2 throwDir; //<- player arrow direction
    int throwAnimSteps;

    //Using Teleporter
    [SerializeField, Space, Header("Using Teleporter")] float exitTeleporterSpinningSpeedMin = 50f;
    [SerializeField] float exitTeleporterSpinningSpeedMax = 100f;
    /// <summary>
    /// Length of the spin and of the blend back to neutral; the pupil circles for twice this time.
    /// </summary>
    [SerializeField] float exitTeleporterDuration = .5f;
    [SerializeField] float afterTeleporterExitResetDuration = .25f;
    /// <summary>
    /// Sampled on reversed progress, so the curve's value at 1 applies at the start and its value
    /// at 0 at the end.
    /// </summary>
    [SerializeField] AnimationCurve exitTeleporterAnimCurve;
    [SerializeField] AnimationCurve afterTeleporterExitResetAnimCurve;

    //Victory
    [SerializeField, Space, Header("Victory")] float victoryStuckInPipeDuration = .5f;
    /// <summary>
    /// Wait before the victory keyframes begin.
    /// </summary>
    [SerializeField] float victoryInitalDelay = .5f;

    //Respawn
    [SerializeField, Space, Header("Respawn")] float respawnDuration = .5f;
    int respawnAnimSteps;

    //Jiggle
    [SerializeField, Space, Header("Jiggle")] bool jiggle = true;
    /// <summary>
    /// Maximum z-rotation in degrees either side of each bone's rest angle.
    /// </summary>
    [SerializeField] float jiggleIntensity = 4f;
    /// <summary>
    /// Divides Time.time inside Jiggle, so larger values make the wobble slower.
    /// </summary>
    [SerializeField] float jiggleSpeed = 1f;
    /// <summary>
    /// Copied from jiggleIntensity in Awake. OnRespawn restores it because MoveIntoTarget zeroes
    /// the live value.
    /// </summary>
    float defaultJiggleIntensity;

    //Eyeball movement
    [SerializeField, Space, Header("Eyeball movement"), Range(.01f, .5f)] float eyeballMovementSpeed = .25f;
    /// <summary>
    /// Shifts the centre of the idle pupil target area away from eyeCenter's rest position; also
    /// used by the editor gizmo.
    /// </summary>
    [SerializeField] Vector2 centerOffset;
    /// <summary>
    /// Range of the random pause between idle pupil glides, in seconds.
    /// </summary>
    [SerializeField, Range(.1f, 2f)] float eyeballMoveIntervallMin = .25f;
    [SerializeField, Range(.1f, 5f)] float eyeballMoveIntervallMax = .25f;
    /// <summary>
    /// Radius of the disc where idle pupil targets are picked; also the circle radius after a
    /// teleport.
    /// </summary>
    [SerializeField] float eyeCenterMoveRadius;

    //Blinking
    [SerializeField, Space, Header("Blinking"), Range(1f, 10f)] float blinkSpeed = 2f;
    /// <summary>
    /// Range of the random pause between blinks, in seconds.
    /// </summary>
    [SerializeField, Range(.1f, 2f)] float blinkIntervallMin = .25f;
    [SerializeField, Range(.1f, 5f)] float blinkIntervallMax = .5f;
    int blinkAnimSteps;

    //Eyelids
    [SerializeField, Space, Header("Eyelids"), Range(.01f, 1f)] float eyelidSpeed = 1f;

    /// <summary>
    /// Base time for LerpFacialExpression; callers multiply it by their own factor.
    /// </summary>
    [SerializeField, Space, Header("Facial Expression"), Range(0f, 2f)] float facialExpressionChangeBaseDuration = .5f;
    /// <summary>
    /// Snore parameters: full up-and-down time, hold at the largest size, peak mouth scale, and
    /// rest between snores.
    /// </summary>
    [SerializeField, Header("Tired")]
    [Range(0.25f, 3f), Space]
    float snoreAnimDuration = 1f;
    [Range(0.05f, 0.5f)]
    [SerializeField]
    float snoreAnimHalwayFreezeDuration = .25f;
    [SerializeField]
    [Range(1.1f, 3f)]
    float snoreMouthSize = 1.5f;
    [SerializeField]
    [Range(0.1f, 2f)]
    float pauseBetweenSnores = .5f;
    /// <summary>
    /// Mouth poses applied or blended by SetFacialExpression and LerpFacialExpression. Happy is set
    /// at the start of a move, Default is blended back afterwards, Scared is approached in
    /// MoveIntoEnemy, and Round is set for a throw.
    /// </summary>
    [SerializeField, Space, Header("Mouth Expressions")] MouthExpressionInfo mouthExpression_Default;
    [SerializeField] MouthExpressionInfo mouthExpression_Happy;
    [SerializeField] MouthExpressionInfo mouthExpression_Scared;
    [SerializeField] MouthExpressionInfo mouthExpression_Suspicious;
    [SerializeField] MouthExpressionInfo mouthExpression_Round;
    [SerializeField] MouthExpressionInfo mouthExpression_Throwing;

    /// <summary>
    /// Whole-rig keyframes. Each one holds a TransformInfo per entry of allTransforms in the same
    /// order, plus the duration and curve read by LerpEverything.
    /// </summary>
    [SerializeField, Space, Header("Animation Bone Key Frames"), Header("Die in Lava")] BoneTransformInfo dieInLava_KeyFrame1;
    [SerializeField] BoneTransformInfo dieInLava_KeyFrame2;
    [SerializeField, Header("Getting eaten"), Space] BoneTransformInfo gettingEaten_KeyFrame1;
    [SerializeField, Header("Respawn")] BoneTransformInfo respawn_KeyFrame1;
    /// <summary>
    /// One entry is picked at random on each respawn, so the array needs at least one entry.
    /// </summary>
    [SerializeField] BoneTransformInfo[] respawn_KeyFrame2;
    [SerializeField, Header("Victory"), Space] BoneTransformInfo victory_KeyFrame1;
    [SerializeField] BoneTransformInfo victory_KeyFrame2;
    /// <summary>
    /// Indexed by the wall direction's position in moveDirections, so it needs four entries in up,
    /// down, left, right order.
    /// </summary>
    [SerializeField, Space, Header("WalkIntoWall")] BoneTransformInfo[] walkIntoWall_Keyframes;
    [SerializeField, Header("Teleporter"), Space] BoneTransformInfo[] exitTeleporter_KeyFrames;
    [SerializeField, Header("Block Wall")] BoneTransformInfo blockWall_KeyFrame;

    /// <summary>
    /// The body sprite. Its maskInteraction switches to VisibleInsideMask after being eaten and
    /// back to None on respawn.
    /// </summary>
    [SerializeField, Space, Header("References")] SpriteRenderer spriteRenderer;
    /// <summary>
    /// Looked up by scene object name in Awake and toggled with the body by SetActiveAllSprites.
    /// </summary>
    SpriteRenderer spriteRendererEyelidUpper;
    SpriteRenderer spriteRendererEyelidLower;
    /// <summary>
    /// Enabled on respawn and disabled after being eaten.
    /// </summary>
    [SerializeField] SpriteMask eyelidSpriteMask;

    /// <summary>
    /// Rig bones; root_bones is the parent scaled and spun by teleporter, target and vertical-move
    /// animations.
    /// </summary>
    [SerializeField, Space, Header("Bones")] Transform root;
    [SerializeField] Transform root_bones;
    [SerializeField] Transform eye;
    [SerializeField] Transform eyeCenter;
    [SerializeField] Transform mouth;
    [SerializeField] Transform mouth_top;
    [SerializeField] Transform mouth_bottom;
    [SerializeField] Transform mouth_left;
    [SerializeField] Transform mouth_right;
    /// <summary>
    /// The four direction bones, used as primary and flanking bones during moves, for the
    /// after-move shake and for the jiggle.
    /// </summary>
    [SerializeField] Transform right;
    [SerializeField] Transform left;
    [SerializeField] Transform up;
    [SerializeField] Transform down;
    /// <summary>
    /// Order is mouth, left, right, top, bottom; the arrays built in LerpFacialExpression must
    /// follow it.
    /// </summary>
    Transform[] mouthTransforms;
    /// <summary>
    /// Set in the Inspector. Its order defines the index for every BoneTransformInfo and for
    /// defaultTransformInfos.
    /// </summary>
    [SerializeField] Transform[] allTransforms;
    /// <summary>
    /// Holds the same four direction bones. The default-position array has six entries, but the
    /// restore loops only read the first four.
    /// </summary>
    Transform[] bonesToShakeAfterMove;
    Vector2[] bonesToShakeAfterMoveDefaultPositions;

    [Header("Eyelids"), SerializeField, Space] Transform eyelidUpper;
    [SerializeField] Transform eyelidLower;
    /// <summary>
    /// The neutral pose, snapped to by SetAllTransforms before most animations and blended to by
    /// several of them.
    /// </summary>
    [SerializeField, Space] BoneTransformInfo defaultBoneTransformInfo;
    [SerializeField] BoneTransformInfo boneTransformInfoZERO;

    /// <summary>
    /// Snapshot of every bone's pose in Awake, used by ResetEverythingToDefaultPos.
    /// </summary>
    TransformInfo[] defaultTransformInfos;

    Transform[] jiggleBones;
    /// <summary>
    /// Rest rotations taken in Awake. Respawn writes them back before starting a new Jiggle, which
    /// reads the current rotations as its baseline.
    /// </summary>
    Quaternion[] jiggleBonesDefaultRotations;

    /// <summary>
    /// Rest positions captured by SetDefaultPositionsAndScales.
    /// </summary>
    private Vector2 rootDefaultPos;
    private Vector2 upBoneDefaultPos;
    private Vector2 downBoneDefaultPos;
    private Vector2 leftBoneDefaultPos;
    private Vector2 rightBoneDefaultPos;
    private Vector2 mouthDefaultPos;
    private Vector2 mouthTopDefaultPos;
    private Vector2 mouthBottomDefaultPos;
    private Vector2 mouthLeftDefaultPos;
    private Vector2 mouthRightDefaultPos;
    private Vector2 eyeCenterDefaultPos;
    private Vector2 eyeDefaultPos;

    /// <summary>
    /// Open is the eyelid's scene position; closed is that position shifted by the constants below.
    /// </summary>
    private Vector2 eyelidUpperOpenPos;
    private Vector2 eyelidUpperClosedPos;
    private Vector2 eyelidLowerOpenPos;
    private Vector2 eyelidLowerClosedPos;

    private Vector3 mouthTopDefaultScale;
    private Vector3 mouthBottomDefaultScale;
    private Vector3 mouthLeftDefaultScale;
    private Vector3 mouthRightDefaultScale;

    /// <summary>
    /// The upper lid closes by moving 0.24 down and the lower lid by moving 0.24 up, in local
    /// units.
    /// </summary>
    private const float EYELIDUPPER_FULLYCLOSED_AMOUNT = -.24f;
    private const float EYELIDLOWER_FULLYCLOSED_AMOUNT = .24f;

    //Directions
    private Vector2[] moveDirections;
    /// <summary>
    /// For each direction: the primary bone that stretches first, then the two flanking bones. The
    /// opposite bone is not listed.
    /// </summary>
    private Dictionary<MoveDirections, Transform[]> bonesToMoveByDirections;

    /// <summary>
    /// Coroutine handles kept so other handlers can stop a running animation. Several routines
    /// reset their own handle to null when they finish.
    /// </summary>
    Coroutine MovingEyeBallAroundCR;
    Coroutine BlinkingCR;
    Coroutine JigglingCR;
    Coroutine ThrowingCR;
    Coroutine SnoreCR;
    Coroutine openMouthPrepareThrowCR;
    Coroutine postMoveFaceLerpCR;
    Coroutine moveRoutine;
    Coroutine walkIntoWallCR;
    Coroutine shakeAfterMoveCR;
    Coroutine dieForGoodCR;
    Coroutine dieInLavaCR;
    Coroutine respawnCR;
    Coroutine victoryCR;
    Coroutine exitTeleporterCR;
    Coroutine blockWallCR;

    /// <summary>
    /// True from aiming through the end of a throw, and cleared by a cancelled throw. It pauses
    /// Blink and idle eyeball motion and cancels PLAYER_INPUT animations.
    /// </summary>
    bool throwing;
    /// <summary>
    /// A single WaitForFixedUpdate reused by every routine, so each loop iteration lasts one
    /// physics tick.
    /// </summary>
    WaitForFixedUpdate waitForFixedUpdate;
    /// <summary>
    /// Only read by OnDrawGizmos.
    /// </summary>
    Vector2 mouseDownPos = Vector2.zero;
    Vector2 moveMousePos = Vector2.zero;

    /// <summary>
    /// Found on a parent; its respawnTime sets the timing of the death animations.
    /// </summary>
    PlayerController playerController;

    /// <summary>
    /// Builds bone lists, rest poses, the direction lookup and subscriptions. Every handler and
    /// coroutine relies on these, so it must complete before any message arrives.
    /// </summary>
    void Awake()
    {
        playerController = GetComponentInParent<PlayerController>();
        // GameObject.Find searches the whole scene by name, so these lookups depend on exactly
        // those object names existing.
        spriteRendererEyelidUpper = GameObject.Find("Eyelid_Upper").GetComponent<SpriteRenderer>();
        spriteRendererEyelidLower = GameObject.Find("Eyelid_Lower").GetComponent<SpriteRenderer>();
        bonesToShakeAfterMove = new Transform[] { up, down, left, right };

        jiggleBones = new Transform[] { up, down, left, right };
        jiggleBonesDefaultRotations = new Quaternion[] { up.localRotation, down.localRotation, left.localRotation, right.localRotation };

        // Indices 0 to 3 line up with bonesToShakeAfterMove; eye and mouth follow.
        bonesToShakeAfterMoveDefaultPositions = new Vector2[]
            {
            up.localPosition, down.localPosition, left.localPosition, right.localPosition,
            eye.localPosition, mouth.localPosition
            };

        mouthTransforms = new Transform[] { mouth, mouth_left, mouth_right, mouth_top, mouth_bottom };

        moveDirections = new Vector2[]
            {
            Vector2.up, Vector2.down, Vector2.left, Vector2.right
            };

        // Run after the bone arrays are filled and while the rig is still in its scene pose, so
        // the captured defaults are the rest pose.
        SetDefaultPositionsAndScales();
        //Init lookup for which directions get affected by which move direction 
        bonesToMoveByDirections = new Dictionary<MoveDirections, Transform[]>();
        // Moving UP stretches up and drags right and left; the down bone is untouched.
        bonesToMoveByDirections.Add(MoveDirections.UP, new Transform[] { up, right, left });
        bonesToMoveByDirections.Add(MoveDirections.RIGHT, new Transform[] { right, up, down });
        bonesToMoveByDirections.Add(MoveDirections.DOWN, new Transform[] { down, right, left });
        bonesToMoveByDirections.Add(MoveDirections.LEFT, new Transform[] { left, up, down });

        waitForFixedUpdate = new WaitForFixedUpdate();
        // Taken before any move can zero jiggleIntensity.
        defaultJiggleIntensity = jiggleIntensity;
        MessageHub.StartListening(MessageType.SpawnPointThrowDirectionUpdated, OnSpawnPointThrowDirUpdated);
        MessageHub.StartListening(MessageType.SpawnPointThrown, OnSpawnPointThrown);
        MessageHub.StartListening(MessageType.PlayerDiedByWalkingIntoLava, OnLavaDeath);
        MessageHub.StartListening(MessageType.PlayerRespawned, OnRespawn);
        MessageHub.StartListening(MessageType.LevelFailed, OnLevelFailed);
        // ResetLevel is handled exactly like LevelFailed.
        MessageHub.StartListening(MessageType.ResetLevel, OnLevelFailed);
        MessageHub.StartListening(MessageType.LevelReinitialized, OnLevelReinitialized);
        MessageHub.StartListening(MessageType.LevelWon, OnLevelWon);
        MessageHub.StartListening(MessageType.PlayerTeleported, OnPlayerTeleported);
        MessageHub.StartListening(MessageType.PlayerWalkedAgainstWall, OnPlayerWalkedAgainstWall);
        MessageHub.StartListening(MessageType.SpawnPointThrowCancelled, OnThrowCanceled);
        MessageHub.StartListening(MessageType.EnemyMovingAndEatingSquishy, OnEnemyEatingSquishy);

        // Captures each bone's scene pose in allTransforms order.
        defaultTransformInfos = new TransformInfo[allTransforms.Length];
        for (int i = 0; i < defaultTransformInfos.Length; i++)
        {
            defaultTransformInfos[i] = AnimationsHelper.CreateTransformInfo(allTransforms[i]);
        }
    }

    void Start()
    {
        // Plays the respawn blend at scene start; the idle loops begin when it ends.
        respawnCR = StartCoroutine(Respawn());
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        // Editor-only gizmo showing the idle pupil area and the mouse drag line.
        Gizmos.DrawWireSphere(eye.transform.TransformPoint(eye.transform.localPosition) + (Vector3)centerOffset, eyeCenterMoveRadius);
        Gizmos.DrawLine(mouseDownPos, moveMousePos);
    }

    private void OnEnemyEatingSquishy(Message obj)
    {
        // Not stored in a handle, so only StopAllCoroutines, as in OnRespawn, interrupts it.
        StartCoroutine(GetEaten());
    }

    /// <summary>
    /// Stops the mouth opening, snaps to neutral and clears throwing, which lets Blink and idle
    /// eyeball motion resume.
    /// </summary>
    private void OnThrowCanceled(Message obj)
    {
        if (openMouthPrepareThrowCR != null)
        {
            StopCoroutine(openMouthPrepareThrowCR);
            openMouthPrepareThrowCR = null;
        }
        SetAllTransforms(defaultBoneTransformInfo);
        throwing = false;
    }

    private void OnPlayerWalkedAgainstWall(Message obj)
    {
        // The shake and face blend would fight the bump pose, so they are stopped first.
        if (shakeAfterMoveCR != null)
        {
            StopCoroutine(shakeAfterMoveCR);
        }
        if (postMoveFaceLerpCR != null)
        {
            StopCoroutine(postMoveFaceLerpCR);
        }

        // The step's intended direction; from (2,3) toward (2,4) it is (0,1), which WalkIntoWall
        // finds as Vector2.up. The z component is dropped when passed as a Vector2.
        PlayerMoveData moveData = (PlayerMoveData)obj.data;
        Vector3 wallDirection = moveData.targetPos - moveData.ogPos;
        // A bump that is already running is not restarted.
        if (walkIntoWallCR == null)
        {
            walkIntoWallCR = StartCoroutine(WalkIntoWall(wallDirection));
        }

    }

    private void OnPlayerTeleported(Message obj)
    {
        // ExitTeleporter manages its own inner handle.
        StartCoroutine(ExitTeleporter());
    }

    private void OnLevelWon(Message obj)
    {
        victoryCR = StartCoroutine(Victory());
    }

    private void OnLevelFailed(Message obj)
    {
        dieForGoodCR = StartCoroutine(DieForGood());
    }

    /// <summary>
    /// Stops everything, including idle loops and jiggle, and replays Respawn. Unlike OnRespawn, it
    /// leaves jiggleIntensity as it is.
    /// </summary>
    private void OnLevelReinitialized(Message obj)
    {
        StopAllCoroutines();
        respawnCR = StartCoroutine(Respawn());
    }

    private void OnRespawn(Message obj)
    {
        StopAllCoroutines();
        // Undoes the zero that MoveIntoTarget writes at its end.
        jiggleIntensity = defaultJiggleIntensity;
        respawnCR = StartCoroutine(Respawn());
    }

    private void OnLavaDeath(Message obj)
    {
        dieInLavaCR = StartCoroutine(DieInLava());
    }

    private void OnSpawnPointThrown(Message obj)
    {
        // StartCoroutine runs ThrowSpawnPoint up to its first yield right away, and that part
        // already stops and clears openMouthPrepareThrowCR. The check below then usually finds it
        // null.
        StartCoroutine(ThrowSpawnPoint());
        if (openMouthPrepareThrowCR != null)
        {
            StopCoroutine(openMouthPrepareThrowCR);
        }
        openMouthPrepareThrowCR = null;
    }

    /// <summary>
    /// Runs on each aim update. The mouth opening starts only when no opening is in progress, so
    /// continued aiming after it finishes starts it again.
    /// </summary>
    void OnSpawnPointThrowDirUpdated(Message obj)
    {
        PlayerTakeAimData data = (PlayerTakeAimData)obj.data;
        if (openMouthPrepareThrowCR == null)
        {
            openMouthPrepareThrowCR = StartCoroutine(PrepareToThrowSpawnPoint());
        }
        throwDir = data.actualDir.normalized;
        // The pupil shifts 0.05 along the aim; actualDir (3,4) gives throwDir (0.6,0.8) and an
        // offset of (0.03,0.04).
        eyeCenter.localPosition = eyeCenterDefaultPos + throwDir * EYECENTER_DIRVECTOR_LENGTH;
    }

    /// <summary>
    /// Stops any running blink and eyeball loop before starting fresh ones, so only one of each
    /// runs.
    /// </summary>
    void StartIdleAnimations()
    {
        if (BlinkingCR != null)
            StopCoroutine(BlinkingCR);
        BlinkingCR = null;
        BlinkingCR = StartCoroutine(Blink());

        if (MovingEyeBallAroundCR != null)
            StopCoroutine(MovingEyeBallAroundCR);

        MovingEyeBallAroundCR = null;
        MovingEyeBallAroundCR = StartCoroutine(MoveEyeballAround());
    }

    /// <summary>
    /// Reads the current local pose, so it must run while the rig is at rest. The eyelid closed
    /// positions are derived from the open ones here.
    /// </summary>
    void SetDefaultPositionsAndScales()
    {
        eyeCenterDefaultPos = eyeCenter.localPosition;
        eyeDefaultPos = eye.localPosition;
        rootDefaultPos = root.localPosition;
        upBoneDefaultPos = up.localPosition;
        downBoneDefaultPos = down.localPosition;
        leftBoneDefaultPos = left.localPosition;
        rightBoneDefaultPos = right.localPosition;
        mouthDefaultPos = mouth.localPosition;
        mouthTopDefaultPos = mouth_top.localPosition;
        mouthBottomDefaultPos = mouth_bottom.localPosition;
        mouthLeftDefaultPos = mouth_left.localPosition;
        mouthRightDefaultPos = mouth_right.localPosition;

        eyelidLowerOpenPos = eyelidLower.localPosition;
        eyelidLowerClosedPos = eyelidLower.localPosition + new Vector3(0, EYELIDLOWER_FULLYCLOSED_AMOUNT, 0);
        eyelidUpperOpenPos = eyelidUpper.localPosition;
        eyelidUpperClosedPos = eyelidUpper.localPosition + new Vector3(0, EYELIDUPPER_FULLYCLOSED_AMOUNT, 0);

        mouthTopDefaultScale = mouth_top.localScale;
        mouthBottomDefaultScale = mouth_bottom.localScale;
        mouthLeftDefaultScale = mouth_left.localScale;
        mouthRightDefaultScale = mouth_right.localScale;
    }
    /// <summary>
    /// A close amount of 0 moves both lids to their open height; the two coroutines are not
    /// tracked.
    /// </summary>
    void ResetEyelids()
    {
        StartCoroutine(MoveEyelid(true, 0f));
        StartCoroutine(MoveEyelid(false, 0f));
    }

    /// <summary>
    /// Snaps the four mouth parts to their rest positions and scales; the mouth root is left as it
    /// is.
    /// </summary>
    void ResetMouthToDefault()
    {
        mouth_top.localPosition = mouthTopDefaultPos;
        mouth_bottom.localPosition = mouthBottomDefaultPos;
        mouth_right.localPosition = mouthRightDefaultPos;
        mouth_left.localPosition = mouthLeftDefaultPos;

        mouth_top.localScale = mouthTopDefaultScale;
        mouth_bottom.localScale = mouthBottomDefaultScale;
        mouth_right.localScale = mouthRightDefaultScale;
        mouth_left.localScale = mouthLeftDefaultScale;
    }

    /// <summary>
    /// Places the pupil bone back on its rest position.
    /// </summary>
    IEnumerator ResetEyeCenter()
    {
        eyeCenter.localPosition = eyeCenterDefaultPos;
        while (Vector2.Distance(eyeCenter.localPosition, eyeCenterDefaultPos) > 0.01f)
        {
            eyeCenter.localPosition = Vector3.MoveTowards(eyeCenter.localPosition, eyeCenterDefaultPos, EYECENTER_DIRVECTOR_LENGTH);
            yield return waitForFixedUpdate;
        }
    }

    /// <summary>
    /// Puts every bone at the origin with zero scale, which collapses the drawn character.
    /// </summary>
    void ZeroBlonk()
    {
        for (int i = 0; i < allTransforms.Length; i++)
        {
            allTransforms[i].localPosition = Vector3.zero;
            allTransforms[i].localRotation = Quaternion.identity;
            allTransforms[i].localScale = Vector3.zero;
        }
    }

    /// <summary>
    /// Stops every coroutine, including idle and jiggle, then restores the Awake snapshot.
    /// </summary>
    void ResetEverythingToDefaultPos()
    {
        StopAllCoroutines();

        for (int i = 0; i < allTransforms.Length; i++)
        {
            allTransforms[i].localPosition = defaultTransformInfos[i].position;
            allTransforms[i].localRotation = Quaternion.Euler(defaultTransformInfos[i].rotation);
            allTransforms[i].localScale = defaultTransformInfos[i].scale;
        }
    }

    void ResetJiggleBoneRotations()
    {
        for (int i = 0; i < jiggleBones.Length; i++)
        {
            jiggleBones[i].localRotation = jiggleBonesDefaultRotations[i];
        }
    }

    /// <summary>
    /// The step count truncates duration/fixedDeltaTime, and progress is remapped over 0 to steps-1
    /// so the last step lands on the target. For 0.1 s at 0.02 that is about 5 steps at 0, .25, .5,
    /// .75 and 1. With zero steps the bone is not touched.
    /// </summary>
    IEnumerator ReSizeBone(Transform boneToResize, Vector3 targetSize, float duration)
    {
        Vector3 startScale = boneToResize.localScale;
        int animSteps = (int)(duration / Time.fixedDeltaTime);

        float progress = 0;
        for (int i = 0; i < animSteps; i++)
        {
            progress = AnimationsHelper.Remap(i, 0, animSteps - 1, 0, 1);
            boneToResize.localScale = Vector3.Lerp(startScale, targetSize, progress);
            yield return waitForFixedUpdate;
        }
    }
    /// <summary>
    /// Same blend, but cancellation is checked before each step; a cancelled blend leaves the bone
    /// partway.
    /// </summary>
    IEnumerator ReSizeBone(Transform boneToResize, Vector3 targetSize, float duration, AnimationCancelCondition animationCancelCondition)
    {
        Vector3 startScale = boneToResize.localScale;
        int animSteps = (int)(duration / Time.fixedDeltaTime);

        float progress = 0;
        for (int i = 0; i < animSteps; i++)
        {
            if (CancelAnimation(animationCancelCondition))
            {
                yield break;
            }

            progress = AnimationsHelper.Remap(i, 0, animSteps - 1, 0, 1);
            boneToResize.localScale = Vector3.Lerp(startScale, targetSize, progress);
            yield return waitForFixedUpdate;
        }
    }

    /// <summary>
    /// Adds speed*direction degrees about z each step; 0.5 s at 0.02 with speed 50 is 25 steps,
    /// 1250 degrees in total.
    /// </summary>
    IEnumerator RotateBone(Transform boneToRotate, int direction, float speed, float duration)
    {
        int steps = Mathf.RoundToInt(duration / Time.fixedDeltaTime);
        for (int i = 0; i < steps; i++)
        {
            boneToRotate.Rotate(0f, 0f, speed * direction);
            yield return waitForFixedUpdate;
        }
    }
    IEnumerator RotateBone(Transform boneToRotate, int direction, float speed, float duration, AnimationCancelCondition animationCancelCondition)
    {
        int steps = Mathf.RoundToInt(duration / Time.fixedDeltaTime);
        for (int i = 0; i < steps; i++)
        {
            if (CancelAnimation(animationCancelCondition))
            {
                yield break;
            }
            boneToRotate.Rotate(0f, 0f, speed * direction);
            yield return waitForFixedUpdate;
        }
    }
    /// <summary>
    /// Progress runs from 1 down to 0 before the curve is sampled, so the spin rate follows the
    /// curve backwards. A curve rising from 0 to 1 starts fast and slows to a stop.
    /// </summary>
    IEnumerator RotateBone(Transform boneToRotate, int direction, float speed, float duration, AnimationCancelCondition animationCancelCondition, AnimationCurve animationCurve)
    {
        int steps = Mathf.RoundToInt(duration / Time.fixedDeltaTime);
        float passedTime = 0;
        float progress = 0f;
        for (int i = 0; i < steps; i++)
        {
            progress = passedTime / duration;
            progress = AnimationsHelper.Remap(progress, 0f, 1f, 1f, 0f);
            progress = animationCurve.Evaluate(progress);
            if (CancelAnimation(animationCancelCondition))
            {
                yield break;
            }
            boneToRotate.Rotate(0f, 0f, speed * progress * direction);
            passedTime += Time.fixedDeltaTime;
            yield return waitForFixedUpdate;
        }
    }

    /// <summary>
    /// Works on world rotation, not local, and blends from the rotation at the first step.
    /// </summary>
    IEnumerator SetBoneRotation(Transform boneToRotate, Quaternion targetRotation, float duration)
    {
        int steps = Mathf.RoundToInt(duration / Time.fixedDeltaTime);
        float progress = 0f;
        Quaternion startingRotation = boneToRotate.rotation;
        for (int i = 0; i < steps; i++)
        {
            progress = AnimationsHelper.Remap(i, 0, steps - 1, 0f, 1f);
            boneToRotate.rotation = Quaternion.Lerp(startingRotation, targetRotation, progress);
            yield return waitForFixedUpdate;
        }
    }
    IEnumerator SetBoneRotation(Transform boneToRotate, Quaternion targetRotation, float duration, AnimationCancelCondition animationCancelCondition)
    {
        int steps = Mathf.RoundToInt(duration / Time.fixedDeltaTime);
        float progress = 0f;
        Quaternion startingRotation = boneToRotate.rotation;
        for (int i = 0; i < steps; i++)
        {
            if (CancelAnimation(animationCancelCondition))
            {
                yield break;
            }
            progress = AnimationsHelper.Remap(i, 0, steps - 1, 0f, 1f);
            boneToRotate.rotation = Quaternion.Lerp(startingRotation, targetRotation, progress);
            yield return waitForFixedUpdate;
        }
    }
    /// <summary>
    /// Same as above, with the curve reshaping the linear progress before each blend.
    /// </summary>
    IEnumerator SetBoneRotation(Transform boneToRotate, Quaternion targetRotation, float duration, AnimationCancelCondition animationCancelCondition, AnimationCurve animationCurve)
    {
        int steps = Mathf.RoundToInt(duration / Time.fixedDeltaTime);
        float progress = 0f;
        Quaternion startingRotation = boneToRotate.rotation;
        for (int i = 0; i < steps; i++)
        {
            if (CancelAnimation(animationCancelCondition))
            {
                yield break;
            }
            progress = AnimationsHelper.Remap(i, 0, steps - 1, 0f, 1f);
            progress = animationCurve.Evaluate(progress);
            boneToRotate.rotation = Quaternion.Lerp(startingRotation, targetRotation, progress);
            yield return waitForFixedUpdate;
        }
    }

    /// <summary>
    /// The angle starts at 0 and grows each step by speed times the curve on reversed progress. The
    /// position is set before the angle advances, so the first step places the bone at angle 0 on
    /// the circle.
    /// </summary>
    IEnumerator MoveBoneOnCircle(Transform boneToMove, Vector2 center, float radius, float speed, float duration, AnimationCancelCondition animationCancelCondition, AnimationCurve animationCurve)
    {
        int steps = Mathf.RoundToInt(duration / Time.fixedDeltaTime);
        float angle = 0f;
        float passedTime = 0f;
        float progress = 0f;
        for (int i = 0; i < steps; i++)
        {
            if (CancelAnimation(animationCancelCondition))
            {
                yield break;
            }
            progress = passedTime / duration;
            progress = AnimationsHelper.Remap(progress, 0f, 1f, 1f, 0f);
            progress = animationCurve.Evaluate(progress);
            boneToMove.localPosition = AnimationsHelper.GetPointOnCircle(center, radius, angle);
            angle += speed * progress;
            passedTime += Time.fixedDeltaTime;
            yield return waitForFixedUpdate;
        }
    }

    /// <summary>
    /// Snaps all five mouth bones to the expression with no blending.
    /// </summary>
    void SetFacialExpression(MouthExpressionInfo mouthExpressionInfo)
    {
        AnimationsHelper.ApplyTransformInfo(mouth, mouthExpressionInfo.root);
        AnimationsHelper.ApplyTransformInfo(mouth_bottom, mouthExpressionInfo.bottom);
        AnimationsHelper.ApplyTransformInfo(mouth_top, mouthExpressionInfo.top);
        AnimationsHelper.ApplyTransformInfo(mouth_left, mouthExpressionInfo.left);
        AnimationsHelper.ApplyTransformInfo(mouth_right, mouthExpressionInfo.right);
    }

    /// <summary>
    /// Blends the five mouth bones from their current pose to the expression. At the end it clears
    /// postMoveFaceLerpCR, which is the handle it is stored in after a move.
    /// </summary>
    IEnumerator LerpFacialExpression(MouthExpressionInfo mouthExpressionInfo, float durationMod = 1f)
    {
        // For example, 0.5 s base times 2 at 0.02 s per step gives about 50 steps.
        int steps = Mathf.Abs((int)(facialExpressionChangeBaseDuration * durationMod / Time.fixedDeltaTime));
        TransformInfo[] currentInfo = new TransformInfo[] { AnimationsHelper.CreateTransformInfo(mouth), AnimationsHelper.CreateTransformInfo(mouth_left), AnimationsHelper.CreateTransformInfo(mouth_right), AnimationsHelper.CreateTransformInfo(mouth_top), AnimationsHelper.CreateTransformInfo(mouth_bottom) };
        // The order must match mouthTransforms: root, left, right, top, bottom.
        TransformInfo[] targetInfo = new TransformInfo[] { mouthExpressionInfo.root, mouthExpressionInfo.left, mouthExpressionInfo.right, mouthExpressionInfo.top, mouthExpressionInfo.bottom };
        float progress = 0f;
        for (int i = 0; i < steps; i++)
        {
            progress = AnimationsHelper.Remap(i, 0, steps - 1, 0f, 1f);
            for (int j = 0; j < mouthTransforms.Length; j++)
            {
                mouthTransforms[j].localPosition = Vector3.Lerp(currentInfo[j].position, targetInfo[j].position, progress);
                mouthTransforms[j].localScale = Vector3.Lerp(currentInfo[j].scale, targetInfo[j].scale, progress);
                mouthTransforms[j].localRotation = Quaternion.Euler(Vector3.Lerp(currentInfo[j].rotation, targetInfo[j].rotation, progress));
            }
            yield return waitForFixedUpdate;
        }
        postMoveFaceLerpCR = null;
    }

    /// <summary>
    /// Snaps every bone; the keyframe needs at least allTransforms.Length entries.
    /// </summary>
    void SetAllTransforms(BoneTransformInfo boneTransformInfo)
    {
        for (int i = 0; i < allTransforms.Length; i++)
        {
            allTransforms[i].localPosition = boneTransformInfo.allTransformInfo[i].position;
            allTransforms[i].localRotation = Quaternion.Euler(boneTransformInfo.allTransformInfo[i].rotation);
            allTransforms[i].localScale = boneTransformInfo.allTransformInfo[i].scale;
        }
    }

    /// <summary>
    /// Plays the keyframes in sequence. Each segment starts from the pose at that moment, so it
    /// continues from wherever the previous segment or an interruption left the rig. With
    /// doRotation false, rotations stay untouched, for example the jiggle or a spin.
    /// </summary>
    IEnumerator LerpEverything(float duration, bool doRotation = true, AnimationCancelCondition animationCancelCondition = AnimationCancelCondition.NONE, params BoneTransformInfo[] boneTransformKeyFrames)
    {
        // One row of target TransformInfos per keyframe.
        TransformInfo[][] targetInfo = AnimationsHelper.CreateTargetTransformInfos(boneTransformKeyFrames, allTransforms.Length);
        for (int i = 0; i < targetInfo.Length; i++)
        {
            // A keyframe with a positive duration uses its own; otherwise the argument is used.
            // With keyframe 0 and argument 0.25 the segment lasts 0.25 s.
            float _duration = boneTransformKeyFrames[i].duration <= 0 ? duration : boneTransformKeyFrames[i].duration;
            int steps = Mathf.Abs((int)(_duration / Time.fixedDeltaTime));
            float progress = 0f;
            TransformInfo[] currentInfo = AnimationsHelper.GetCurrentTransformInfoSquishy(allTransforms);
            for (int j = 0; j < steps; j++)
            {
                if (CancelAnimation(animationCancelCondition))
                {
                    yield break;
                }
                progress = AnimationsHelper.Remap(j, 0, steps - 1, 0f, 1f);
                // Each keyframe's own curve reshapes the linear progress before blending.
                progress = boneTransformKeyFrames[i].animationCurve.Evaluate(progress);
                for (int k = 0; k < allTransforms.Length; k++)
                {
                    allTransforms[k].localPosition = Vector3.Lerp(currentInfo[k].position, targetInfo[i][k].position, progress);
                    allTransforms[k].localScale = Vector3.Lerp(currentInfo[k].scale, targetInfo[i][k].scale, progress);
                    if (doRotation)
                        allTransforms[k].localRotation = Quaternion.Euler(Vector3.Lerp(currentInfo[k].rotation, targetInfo[i][k].rotation, progress));
                }
                yield return waitForFixedUpdate;
            }
        }
    }

    /// <summary>
    /// Returns true only for the two input conditions when their flags are set; NONE returns false.
    /// </summary>
    bool CancelAnimation(AnimationCancelCondition animationCancelCondition)
    {
        switch (animationCancelCondition)
        {
            case AnimationCancelCondition.PLAYER_INPUT_ALL:
                if (moving || throwing || walkingIntoWall)
                {
                    return true;
                }
                break;

            case AnimationCancelCondition.PLAYER_INPUT_SUCCESS:
                if (moving || throwing)
                {
                    return true;
                }
                break;
            default:
                return false;
        }
        return false;
    }
}
