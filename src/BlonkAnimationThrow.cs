/*
 * Two-stage spawn-point throw. PrepareToThrowSpawnPoint starts on the first aim update: it sets
 * throwing, snaps to neutral and spreads the mouth with a scale jitter. ThrowSpawnPoint runs on
 * release. It stops the preparation and any shake, enlarges eye, pupil and mouth to the midpoint,
 * starts a recoil shake, wobbles the mouth during a hold, shrinks back, and clears throwing. While
 * throwing is true, Blink and idle eyeball motion pause and PLAYER_INPUT animations cancel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

partial class BlonkAnimation
{
    IEnumerator PrepareToThrowSpawnPoint()
    {
        throwing = true;
        SetAllTransforms(defaultBoneTransformInfo);

        // Rounded up to an even count; 0.1 s at 0.02 s is about 5 steps, which becomes 6.
        openCloseMouthAnimSteps = Mathf.Abs((int)(openMouthDuration / Time.fixedDeltaTime));
        if (openCloseMouthAnimSteps % 2 != 0)
        {
            openCloseMouthAnimSteps++;
        }
        Vector2 startPosMouthLeft = mouth_left.localPosition;
        Vector2 startPosMouthRight = mouth_right.localPosition;
        Vector2 mouthLeftAndRightMoveAmount = new Vector2(openMouthAmount, 0);
        // The left corner moves further left and the right corner further right, each by
        // openMouthAmount.
        var mouth_leftTargetPos = mouthLeftDefaultPos - mouthLeftAndRightMoveAmount;
        var mouth_rightTargetPos = mouthRightDefaultPos + mouthLeftAndRightMoveAmount;

        float progress = 0;
        for (int i = 0; i < openCloseMouthAnimSteps; i++)
        {
            progress = AnimationsHelper.Remap(i, 0, openCloseMouthAnimSteps - 1, 0, 1);
            mouth_left.localPosition = Vector2.Lerp(startPosMouthLeft, mouth_leftTargetPos, progress);
            mouth_right.localPosition = Vector2.Lerp(startPosMouthRight, mouth_rightTargetPos, progress);

            // Alternates above and below scale one on each tick while the corners spread.
            if (i % 2 == 0)
            {
                mouth.localScale = Vector2.one + prepareThrowScaleShakeAmount;
            }
            else
            {
                mouth.localScale = Vector2.one - prepareThrowScaleShakeAmount;
            }

            yield return waitForFixedUpdate;
        }
        // Cleared so that a later aim update can start the opening again.
        openMouthPrepareThrowCR = null;
    }

    IEnumerator ThrowSpawnPoint()
    {
        throwing = true;
        // A running bump means the rig is posed toward a wall, so only then is it snapped back to
        // neutral.
        bool inOtherAnimation = walkIntoWallCR != null;

        if (shakeAfterMoveCR != null)
        {
            StopCoroutine(shakeAfterMoveCR);
            shakeAfterMoveCR = null;
        }

        if (openMouthPrepareThrowCR != null)
        {
            StopCoroutine(openMouthPrepareThrowCR);
            openMouthPrepareThrowCR = null;
        }

        if (inOtherAnimation)
        {
            SetAllTransforms(defaultBoneTransformInfo);
        }
        // Rounded up to even and split in half; 0.2 s at 0.02 s gives about 10 steps, 5 to grow
        // and 5 to shrink.
        throwAnimSteps = Mathf.Abs((int)(throwDuration / Time.fixedDeltaTime));
        if (throwAnimSteps % 2 != 0)
        {
            throwAnimSteps++;
        }
        int halfOfAnimSteps = throwAnimSteps / 2;

        // Closes the corners that the preparation spread apart.
        mouth_left.localPosition = mouthLeftDefaultPos;
        mouth_right.localPosition = mouthRightDefaultPos;

        Vector2 eyeStartScale = eye.localScale;
        Vector2 eyeCenterStartScale = eyeCenter.localScale;
        Vector2 mouthStartScale = mouth.localScale;

        // The recoil direction is opposite the aim.
        throwDir = -throwDir.normalized;

        Vector2 eyeTargetScale = new Vector2(eyeEnlargeAmount, eyeEnlargeAmount);
        Vector2 eyeCenterTargetScale = new Vector2(eyeCenterEnlargeAmount, eyeCenterEnlargeAmount);
        Vector2 mouthTargetScale = new Vector2(mouthEnlargeAmount, mouthEnlargeAmount);

        SetFacialExpression(mouthExpression_Round);

        float progress = 0;
        for (int i = 0; i < halfOfAnimSteps; i++)
        {
            progress = AnimationsHelper.Remap(i, 0, halfOfAnimSteps - 1, 0, 1);
            eye.localScale = Vector2.Lerp(eyeStartScale, eyeTargetScale, progress);
            eyeCenter.localScale = Vector2.Lerp(eyeCenterStartScale, eyeCenterTargetScale, progress);
            mouth.localScale = Vector2.Lerp(mouthStartScale, mouthTargetScale, progress);
            yield return waitForFixedUpdate;
        }

        //Start the shake after we reached the "Halfway" point of the throwing animation.
        shakeAfterMoveCR = StartCoroutine(ShakeAfterMove(throwDir));

        int haltAnimSteps = Mathf.Abs((int)(halfWayFreezeDuration / Time.fixedDeltaTime));
        if (haltAnimSteps % 2 != 0)
        {
            haltAnimSteps++;
        }

        // The wobble goes around the enlarged scale, and the exact scale is restored after the
        // hold.
        Vector3 currentMouthScale = mouth.localScale;
        for (int i = 0; i < haltAnimSteps; i++)
        {
            if (wretch)
            {
                if (i % 2 == 0)
                {
                    mouth.localScale = (Vector2)currentMouthScale + wretchScaleShakeAmount;
                }
                else
                {
                    mouth.localScale = (Vector2)currentMouthScale - wretchScaleShakeAmount;
                }
            }
            yield return waitForFixedUpdate;
        }
        mouth.localScale = currentMouthScale;

        // Shrinks back to the scales read before enlarging.
        for (int i = 0; i < halfOfAnimSteps; i++)
        {
            progress = AnimationsHelper.Remap(i, 0, halfOfAnimSteps - 1, 0, 1);
            eye.localScale = Vector2.Lerp(eyeTargetScale, eyeStartScale, progress);
            eyeCenter.localScale = Vector2.Lerp(eyeCenterTargetScale, eyeCenterStartScale, progress);
            mouth.localScale = Vector2.Lerp(mouthTargetScale, mouthStartScale, progress);
            yield return waitForFixedUpdate;
        }
        throwing = false;
        // ThrowingCR is never assigned, so this clear has no effect; throwing =
        // false is what lets blink and idle resume.
        ThrowingCR = null;
    }
}
