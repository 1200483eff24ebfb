/*
 * Plays after a teleport. The rig blends back to neutral while root_bones spins in a random
 * direction at a random speed and the pupil circles its rest position. After a short pause,
 * root_bones is turned back upright. Each stage stops early on any player input, and
 * exitingTeleporter keeps Blink from firing meanwhile.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

partial class BlonkAnimation
{
    IEnumerator ExitTeleporter()
    {
        // exitTeleporterCR holds the inner neutral blend from a previous teleport, not this
        // routine; that blend is stopped so two blends do not run at once.
        if (exitTeleporterCR != null)
        {
            StopCoroutine(exitTeleporterCR);
        }
        exitTeleporterCR = null;

        exitingTeleporter = true;
        // Random.Range with ints excludes the upper bound, so this picks 0 or 1 and gives -1 or
        // +1.
        int direction = UnityEngine.Random.Range(0, 2) == 0 ? -1 : 1;
        float speed = UnityEngine.Random.Range(exitTeleporterSpinningSpeedMin, exitTeleporterSpinningSpeedMax);
        exitTeleporterCR = StartCoroutine(LerpEverything(exitTeleporterDuration, false, AnimationCancelCondition.PLAYER_INPUT_ALL, defaultBoneTransformInfo));
        // The blend and the spin run alongside without being awaited; only the pupil circle below
        // is waited on.
        StartCoroutine(RotateBone(root_bones, direction, speed, exitTeleporterDuration, AnimationCancelCondition.PLAYER_INPUT_ALL, exitTeleporterAnimCurve));

        // The circle runs for twice exitTeleporterDuration, so the spin and blend finish first.
        yield return StartCoroutine(MoveBoneOnCircle(eyeCenter, eyeCenterDefaultPos, eyeCenterMoveRadius, 35f, exitTeleporterDuration * 2, AnimationCancelCondition.PLAYER_INPUT_ALL, exitTeleporterAnimCurve));
        exitTeleporterCR = null;
        yield return new WaitForSeconds(.25f);
        // SetBoneRotation sets world rotation, so identity turns root_bones upright in world
        // space.
        yield return StartCoroutine(SetBoneRotation(root_bones, Quaternion.identity, afterTeleporterExitResetDuration, AnimationCancelCondition.PLAYER_INPUT_ALL, afterTeleporterExitResetAnimCurve));

        // A cancelled stage only ends that stage; this routine still waits and runs the reset,
        // which itself stops at once while input flags are set.
        exitingTeleporter = false;
    }
}
