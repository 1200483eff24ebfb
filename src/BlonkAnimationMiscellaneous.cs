/*
 * After-move shake and wall bump. CreateShakeAfterMoveTargetPositions builds a fading, alternating
 * series of offsets along a direction, plus a final return to the start. ShakeAfterMove plays them
 * back with segments that grow longer. WalkIntoWall poses the rig toward the wall, blends back to
 * neutral, then shakes away from the wall. Both clear their flag and handle when they finish
 * normally.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

partial class BlonkAnimation
{
    /// <summary>
    /// Each segment blends from the previous target. Segment length grows from the base to four
    /// times the base: with 0.1 s, 8 targets and 0.02 s steps, 9 segments run from about 5 steps up
    /// to about 20.
    /// </summary>
    IEnumerator ShakeAfterMove(Vector2 dir)
    {
        shakingAfterMove = true;
        Vector2[] startPos = new Vector2[] { up.localPosition, down.localPosition, left.localPosition, right.localPosition };
        Vector2[][] targetPositions = CreateShakeAfterMoveTargetPositions(shakeAfterMoveSteps, dir);

        float progress = 0;
        for (int i = 0; i < targetPositions.Length; i++)
        {
            // Goes 1 to 2 across the segments, then is squared, giving 1 to 4.
            float durationMod = AnimationsHelper.Remap(i, 0f, targetPositions.Length - 1, 1f, 2f);
            durationMod *= durationMod;
            int shakeSteps = Mathf.Abs((int)(shakeAfterMoveBaseDurationPerStep * durationMod / Time.fixedDeltaTime));
            for (int j = 0; j < shakeSteps; j++)
            {
                progress = AnimationsHelper.Remap(j, 0, shakeSteps - 1, 0, 1);
                for (int k = 0; k < bonesToShakeAfterMove.Length; k++)
                {
                    bonesToShakeAfterMove[k].localPosition = Vector2.Lerp(startPos[k], targetPositions[i][k], progress);
                }
                yield return waitForFixedUpdate;
            }
            // The next segment must start where this one ended.
            for (int j = 0; j < startPos.Length; j++)
            {
                startPos[j] = targetPositions[i][j];
            }
        }
        shakingAfterMove = false;
        shakeAfterMoveCR = null;
    }

    /// <summary>
    /// All four bones get the same offset added to their positions at build time. The extra last
    /// row restores those positions, so the shake ends where it began.
    /// </summary>
    Vector2[][] CreateShakeAfterMoveTargetPositions(int numTrgPos, Vector2 dir)
    {
        Vector2[][] tempResult = new Vector2[numTrgPos + 1][];
        float multiplier = 1;
        float intensity = 1;
        for (int i = 0; i < numTrgPos; i++)
        {
            // With intensity 0.015 and 8 targets along (1,0), target 0 is +0.015. Target 1 is
            // 0.871 × -0.25 × 0.015, about -0.0033. Target 7 is 0.1 × -0.25 × 0.015, about
            // -0.0004.
            intensity = AnimationsHelper.Remap(i, 0, numTrgPos - 1, 1, 0.1f);
            Vector2[] targetPositions = new Vector2[bonesToShakeAfterMove.Length];
            if (i % 2 == 0)
            {
                multiplier = 1;
            }
            else
            {
                //Negative shake amount. Just looks better.
                multiplier = -0.25f;
            }
            for (int j = 0; j < targetPositions.Length; j++)
            {
                targetPositions[j] = (Vector2)bonesToShakeAfterMove[j].localPosition + (dir * (shakeAfterMoveIntensity * intensity * multiplier));
            }
            tempResult[i] = targetPositions;
        }
        Vector2[] targetPositionsFinal = new Vector2[bonesToShakeAfterMove.Length];
        for (int k = 0; k < targetPositionsFinal.Length; k++)
        {
            targetPositionsFinal[k] = bonesToShakeAfterMove[k].localPosition;
        }
        tempResult[tempResult.Length - 1] = targetPositionsFinal;

        return tempResult;
    }

    IEnumerator WalkIntoWall(Vector2 dir)
    {
        // dir must equal one of the four unit vectors exactly; otherwise FindIndex gives -1 and
        // the keyframe lookup below fails.
        int index = System.Array.FindIndex(moveDirections, x => x == dir);
        walkingIntoWall = true;

        SetAllTransforms(defaultBoneTransformInfo);

        // -99 is only a fallback and takes effect only if that keyframe's own duration is zero or
        // less. A move or throw cuts the bump short.
        yield return StartCoroutine(LerpEverything(-99, false, AnimationCancelCondition.PLAYER_INPUT_SUCCESS, new BoneTransformInfo[] { walkIntoWall_Keyframes[index] }));

        // When input interrupted the bump, the return and shake are skipped and the new animation
        // takes over the pose.
        if (moving || throwing)
        {
            walkingIntoWall = false;
            walkIntoWallCR = null;
            yield break;
        }
        yield return StartCoroutine(LerpEverything(.15f, false, AnimationCancelCondition.PLAYER_INPUT_SUCCESS, new BoneTransformInfo[] { defaultBoneTransformInfo }));
        walkingIntoWall = false;
        walkIntoWallCR = null;
        // Recoil shake pointing away from the wall.
        shakeAfterMoveCR = StartCoroutine(ShakeAfterMove(-dir));
    }
}
