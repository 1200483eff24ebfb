/*
 * Idle and eyelid motion. MoveEyelid glides a lid between its open and closed heights. Blink and
 * MoveEyeballAround loop forever and pause while other animations set their flags. Jiggle wobbles
 * the four direction bones, and Snore pulses the mouth scale. GetEyelidCloseAmount reports how far
 * a lid is closed, which Blink uses to avoid blinking over a lid that is not fully open. None of
 * the loops end on their own; StopCoroutine or StopAllCoroutines ends them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

partial class BlonkAnimation
{
    /// <summary>
    /// Pupil offset length used when looking along a move or aim direction.
    /// </summary>
    const float EYECENTER_DIRVECTOR_LENGTH = .05f;

    /// <summary>
    /// closeAmount is clamped to 0 (open) to 1 (closed), and only y changes. For the upper lid, 0.5
    /// targets the open y minus 0.12. The loop ends within 0.001 of the target.
    /// </summary>
    IEnumerator MoveEyelid(bool upperEyelid, float closeAmount, float speedMod = 1)
    {
        Transform eyelidToMove = upperEyelid ? eyelidUpper : eyelidLower;

        Vector2 posOpen = upperEyelid ? eyelidUpperOpenPos : eyelidLowerOpenPos;
        Vector2 posClosed = upperEyelid ? eyelidUpperClosedPos : eyelidLowerClosedPos;
        closeAmount = Mathf.Clamp(closeAmount, 0f, 1f);
        var yPos = AnimationsHelper.Remap(closeAmount, 0f, 1f, posOpen.y, posClosed.y);
        Vector2 targetPos = new Vector2(eyelidToMove.localPosition.x, yPos);

        while (Vector2.Distance(eyelidToMove.localPosition, targetPos) > 0.001f)
        {
            eyelidToMove.localPosition = Vector2.MoveTowards(eyelidToMove.localPosition, targetPos, eyelidSpeed * speedMod * Time.fixedDeltaTime);
            yield return waitForFixedUpdate;
        }
    }

    IEnumerator Blink()
    {
        while (true)
        {
            // Any positive closure counts as not open; the loop polls each physics tick until the
            // lids are fully open and nothing else is animating the eye.
            if (movingEyeball || throwing || exitingTeleporter || GetEyelidCloseAmount(true) > 0 || GetEyelidCloseAmount(false) > 0)
            {
                yield return waitForFixedUpdate;
                continue;
            }
            // Both lids travel the same distance at the same speed, so waiting on the lower one
            // also covers the upper one.
            StartCoroutine(MoveEyelid(true, 0.5f, blinkSpeed));
            yield return StartCoroutine(MoveEyelid(false, 0.5f, blinkSpeed));
            StartCoroutine(MoveEyelid(true, 0f, blinkSpeed));
            yield return StartCoroutine(MoveEyelid(false, 0f, blinkSpeed));

            yield return new WaitForSeconds(Random.Range(blinkIntervallMin, blinkIntervallMax));
        }
    }

    IEnumerator MoveEyeballAround()
    {
        float speed = 0;
        float intervallMod = 1f;


        while (true)
        {
            // Waits one rendered frame, not one physics tick, before checking again.
            if (moving || throwing || shakingAfterMove || walkingIntoWall)
            {
                yield return null;
                continue;
            }

            movingEyeball = true;
            speed = eyeballMovementSpeed;
            // The target is picked around the eyeCenter bone's default position plus centerOffset.
            Vector2 targetPos = eyeCenterDefaultPos + centerOffset + (Random.insideUnitCircle * eyeCenterMoveRadius);

            while (Vector2.Distance(eyeCenter.localPosition, targetPos) > 0.01f)
            {
                eyeCenter.localPosition = Vector2.MoveTowards(eyeCenter.localPosition, targetPos, speed * Time.fixedDeltaTime);
                yield return waitForFixedUpdate;
                // A move, throw or shake stops the glide where it is; a wall bump only prevents
                // the next glide from starting.
                if (moving || throwing || shakingAfterMove)
                {
                    break;
                }
            }

            movingEyeball = false;
            intervallMod = 1f;

            yield return new WaitForSeconds(Random.Range(eyeballMoveIntervallMin * intervallMod, eyeballMoveIntervallMax * intervallMod));
        }
    }

    /// <summary>
    /// Each bone's z rotation swings around the angle it had when Jiggle started. Random per-bone
    /// factors from 0.5 to 2 keep the bones out of phase. The loop yields after every bone plus
    /// once more, so one full pass takes five physics ticks.
    /// </summary>
    IEnumerator Jiggle()
    {
        Transform[] dirBones = new Transform[] { up, down, left, right };
        Vector3[] defaultRotations = new Vector3[]
        {
            up.localRotation.eulerAngles,
            down.localRotation.eulerAngles,
            left.localRotation.eulerAngles,
            right.localRotation.eulerAngles,
        };

        float[] jiggleSpeeds = new float[]
        {
            Random.Range(.5f, 2f),
            Random.Range(.5f, 2f),
            Random.Range(.5f, 2f),
            Random.Range(.5f, 2f),
        };

        while (true)
        {
            for (int i = 0; i < dirBones.Length; i++)
            {
                // PingPong with length 1 turns the sine into its absolute value, 0 to 1. It is
                // then spread to minus and plus intensity; with intensity 4, a value of 0.5 gives
                // 0 degrees.
                var zRot = Mathf.PingPong(Mathf.Sin(Time.time / (jiggleSpeed * jiggleSpeeds[i])), 1);
                zRot = AnimationsHelper.Remap(zRot, 0, 1, -jiggleIntensity, jiggleIntensity);
                Vector3 newRot = new Vector3(0f, 0f, defaultRotations[i].z + zRot);
                dirBones[i].localRotation = Quaternion.Euler(newRot);
                yield return waitForFixedUpdate;
            }
            yield return waitForFixedUpdate;
        }
    }

    /// <summary>
    /// Step counts are rounded up to even numbers so the grow and shrink halves are equal; 1 s at
    /// 0.02 gives 50 steps, 25 each way. The start scale is read once, so every cycle returns to
    /// the scale the mouth had when Snore began.
    /// </summary>
    IEnumerator Snore()
    {
        //Snore

        int animSteps = Mathf.Abs((int)(snoreAnimDuration / Time.fixedDeltaTime));
        if (animSteps % 2 != 0)
        {
            animSteps++;
        }

        int animStepsFreeze = Mathf.Abs((int)(snoreAnimHalwayFreezeDuration / Time.fixedDeltaTime));
        if (animStepsFreeze % 2 != 0)
        {
            animStepsFreeze++;
        }

        float progress = 0;
        Vector3 startScaleMouth = mouth.localScale;
        Vector3 targetScaleMouth = new Vector3(snoreMouthSize, snoreMouthSize, snoreMouthSize);
        while (true)
        {
            for (int i = 0; i < animSteps / 2; i++)
            {
                progress = AnimationsHelper.Remap(i, 0, animSteps / 2 - 1, 0, 1);
                mouth.localScale = Vector3.Lerp(startScaleMouth, targetScaleMouth, progress);
                yield return waitForFixedUpdate;
            }

            for (int i = 0; i < animStepsFreeze; i++)
            {
                yield return waitForFixedUpdate;
            }

            for (int i = 0; i < animSteps / 2; i++)
            {
                progress = AnimationsHelper.Remap(i, 0, animSteps / 2 - 1, 0, 1);
                mouth.localScale = Vector3.Lerp(targetScaleMouth, startScaleMouth, progress);
                yield return waitForFixedUpdate;
            }
            yield return new WaitForSeconds(pauseBetweenSnores);
        }
    }

    /// <summary>
    /// Returns 0 at open and 1 at closed, measured along y in the closing direction and not
    /// clamped. With the upper lid open at 0.5, closed at 0.26 and currently at 0.38, it returns
    /// 0.12/0.24 = 0.5.
    /// </summary>
    float GetEyelidCloseAmount(bool upper)
    {
        Vector2 posOpen = upper ? eyelidUpperOpenPos : eyelidLowerOpenPos;
        Vector2 posClosed = upper ? eyelidUpperClosedPos : eyelidLowerClosedPos;
        Vector2 posCurrent = upper ? eyelidUpper.transform.localPosition : eyelidLower.transform.localPosition;
        float openY = posOpen.y;
        float closeY = posClosed.y;
        float currentY = posCurrent.y;
        float length = openY > closeY ? openY - closeY : closeY - openY;
        float currentDiff = closeY > openY ? currentY - openY : openY - currentY;
        return currentDiff / length;
    }
}
