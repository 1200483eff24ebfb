/*
 * Grid-step animations. Each of the four public Execute methods stops any running move and starts
 * one of four coroutines that share the same two-phase shape. In phase one, the primary bone
 * stretches while the flanking bones, eye and mouth are dragged along finalTargetDir on
 * moveCurvePart1. In phase two, they spring back on moveCurvePart2 while a LerpPlayerPosition
 * message is broadcast every step, carrying the position blended from the start toward one cell
 * ahead. MoveIntoTarget adds a vertical squash, MoveIntoTeleporter shrinks the rig away, and
 * MoveIntoEnemy blends toward a scared face. Each routine sets moving true at its start and false
 * at its end.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

partial class BlonkAnimation
{
    /// <summary>
    /// The stopped routine leaves moving true; the new routine sets it true again right away, since
    /// StartCoroutine runs it up to its first yield.
    /// </summary>
    public void ExecuteMove(Direction dir)
    {
        if (moveRoutine != null)
        {
            StopCoroutine(moveRoutine);
        }

        // The cast relies on Direction sharing MoveDirections' value order.
        moveRoutine = StartCoroutine(Move((MoveDirections)dir));
    }

    public void ExecuteMoveIntoTarget(Direction dir)
    {
        if (moveRoutine != null)
        {
            StopCoroutine(moveRoutine);
        }

        moveRoutine = StartCoroutine(MoveIntoTarget((MoveDirections)dir));
    }

    public void ExecuteMoveIntoTeleporter(Direction dir)
    {
        if (moveRoutine != null)
        {
            StopCoroutine(moveRoutine);
        }

        moveRoutine = StartCoroutine(MoveIntoTeleporter((MoveDirections)dir));
    }
    public void ExecuteMoveIntoEnemy(Direction dir)
    {
        if (moveRoutine != null)
        {
            StopCoroutine(moveRoutine);
        }
        // The eyelids are hidden before the enemy move; Respawn turns them back on.
        eyelidLower.GetComponent<SpriteRenderer>().enabled = false;
        eyelidUpper.GetComponent<SpriteRenderer>().enabled = false;
        moveRoutine = StartCoroutine(MoveIntoEnemy((MoveDirections)dir));
    }

    /// <summary>
    /// Standard step: stretch and drag, spring back while broadcasting the player position, then
    /// start the optional shake and the blend back to the default face.
    /// </summary>
    IEnumerator Move(MoveDirections dir)
    {
        moving = true;

        // Moving also cancels a running bump through PLAYER_INPUT_SUCCESS; stopping it here ends
        // it at once, and the flag is cleared by hand because the bump cannot clear it.
        if (walkIntoWallCR != null)
        {
            StopCoroutine(walkIntoWallCR);
            walkIntoWallCR = null;
        }
        walkingIntoWall = false;

        if (postMoveFaceLerpCR != null)
        {
            StopCoroutine(postMoveFaceLerpCR);
        }

        // A stopped shake leaves the direction bones offset, so they are put back on their rest
        // positions.
        if (shakeAfterMoveCR != null)
        {
            StopCoroutine(shakeAfterMoveCR);
            for (int i = 0; i < bonesToShakeAfterMove.Length; i++)
            {
                bonesToShakeAfterMove[i].localPosition = bonesToShakeAfterMoveDefaultPositions[i];
            }
        }

        // Every move starts from the neutral pose, whatever was playing before.
        SetAllTransforms(defaultBoneTransformInfo);

        // The happy mouth stays on through the step; the default face is blended back at the end.
        SetFacialExpression(mouthExpression_Happy);

        // For RIGHT this gives primary right with flanking bones up and down.
        Transform primaryBoneToMove = bonesToMoveByDirections[dir][0];
        Transform secondBone1ToMove = bonesToMoveByDirections[dir][1];
        Transform secondBone2ToMove = bonesToMoveByDirections[dir][2];
        // Read after SetAllTransforms, so these starting positions are the neutral pose.
        Vector2 rootBoneDefaultPos = root.localPosition;
        var primaryBoneToMoveDefaultPos = primaryBoneToMove.localPosition;
        var secondBone1ToMoveDefaultPos = secondBone1ToMove.localPosition;
        var secondBone2ToMoveDefaultPos = secondBone2ToMove.localPosition;
        var mouthDefaultPos = mouth.localPosition;
        var eyeDefaultPos = eye.localPosition;

        if (randomizeSecondaryBonesMoveAmount)
        {
            RandomizeSecondaryBoneMoveAmount();
        }

        // With the direction rule on, UP drags only the eye and DOWN drags only the mouth.
        // Sideways moves use random amounts or full drag.
        if (directionBasedEyeAndMouthModifier)
        {
            if (dir == MoveDirections.UP)
            {
                mouthMoveModifier = 0;
                eyeMoveModifier = 1f;
            }
            else if (dir == MoveDirections.DOWN)
            {
                mouthMoveModifier = 1f;
                eyeMoveModifier = 0;
            }
            else
            {
                if (randomizeEyeAndMouthBoneMoveAmount)
                {
                    RandomizeEyeAndMouthBoneMoveAmount();
                }
                else
                {
                    mouthMoveModifier = 1f;
                    eyeMoveModifier = 1f;
                }
            }
        }
        else
        {
            if (randomizeEyeAndMouthBoneMoveAmount)
            {
                RandomizeEyeAndMouthBoneMoveAmount();
            }
        }

        // Starts as the unit direction; the sideways offset below changes only the other axis.
        Vector2 finalTargetDir = moveDirections[(int)dir];
        if (addRandomMovementOnNonMoveAxis)
        {
            if (dir == MoveDirections.LEFT || dir == MoveDirections.RIGHT)
            {
                finalTargetDir.y = UnityEngine.Random.Range(minNonMoveAxisAmount, maxNonMoveAxisAmount);
            }
            else
            {
                finalTargetDir.x = UnityEngine.Random.Range(minNonMoveAxisAmount, maxNonMoveAxisAmount);
            }
        }

        // One unit ahead in the move direction. The root bone is not moved here; only this blended
        // value is broadcast.
        Vector2 targetPosRootBone = (Vector2)root.localPosition + moveDirections[(int)dir];
        // Adds the bone's world-space right axis to its local position, so each direction bone's
        // rotation in the rig decides which way it stretches.
        Vector2 primaryBoneTargetPos = ((Vector2)primaryBoneToMove.localPosition + (Vector2)primaryBoneToMove.right);
        // Flanking bones, mouth and eye follow finalTargetDir scaled by their modifiers; with
        // modifier 0.5 and (-1, 0.3), the offset is (-0.5, 0.15).
        Vector2 secondaryBone1TargetPos = (Vector2)secondBone1ToMove.localPosition + (finalTargetDir * secondaryBoneMoveModifier);
        Vector2 secondaryBone2TargetPos = (Vector2)secondBone2ToMove.localPosition + (finalTargetDir * secondaryBoneMoveModifier2);
        Vector2 mouthTargetPos = (Vector2)mouth.localPosition + (finalTargetDir * mouthMoveModifier);
        Vector2 eyeTargetPos = (Vector2)eye.localPosition + (finalTargetDir * eyeMoveModifier);

        // Recomputed every move from moveDuration; 0.2 s at 0.02 s per step is about 10.
        moveAnimSteps = Mathf.Abs(Mathf.RoundToInt(moveDuration / Time.fixedDeltaTime));

        if (randomizefirstMovementPart_normalizedDuration)
        {
            firstMovementPart_normalizedDuration = UnityEngine.Random.Range(.3f, .7f);
        }
        // Both parts are rounded separately; 10 steps with 0.3 gives 3 stretch steps and 7 return
        // steps.
        int steps1 = Mathf.RoundToInt((moveAnimSteps * firstMovementPart_normalizedDuration));
        int steps2 = Mathf.RoundToInt((moveAnimSteps * (1 - firstMovementPart_normalizedDuration)));

        // The pupil looks in the move direction for the whole step.
        eyeCenter.localPosition = eyeCenterDefaultPos + (moveDirections[(int)dir] * EYECENTER_DIRVECTOR_LENGTH);
        float progress = 0;
        for (int i = 0; i < steps1; i++)
        {
            // Remap spans 0 to steps1-1, so the last stretch step evaluates the curve at exactly
            // 1.
            progress = AnimationsHelper.Remap(i, 0, steps1 - 1, 0f, 1f);
            moveCurveGraphValue = moveCurvePart1.Evaluate(progress);
            primaryBoneToMove.localPosition = Vector2.Lerp(primaryBoneToMoveDefaultPos, primaryBoneTargetPos, moveCurveGraphValue);
            secondBone1ToMove.localPosition = Vector2.Lerp(secondBone1ToMoveDefaultPos, secondaryBone1TargetPos, moveCurveGraphValue);
            secondBone2ToMove.localPosition = Vector2.Lerp(secondBone2ToMoveDefaultPos, secondaryBone2TargetPos, moveCurveGraphValue);
            mouth.localPosition = Vector2.Lerp(mouthDefaultPos, mouthTargetPos, moveCurveGraphValue);
            eye.localPosition = Vector2.Lerp(eyeDefaultPos, eyeTargetPos, moveCurveGraphValue);
            yield return waitForFixedUpdate;
        }

        // Phase two starts from wherever phase one left each bone.
        Vector2 primaryBoneCurrentPos = primaryBoneToMove.localPosition;
        Vector2 secondBone1CurrentPos = secondBone1ToMove.localPosition;
        Vector2 secondBone2CurrentPos = secondBone2ToMove.localPosition;
        Vector2 mouthCurrentPos = mouth.localPosition;
        Vector2 eyeCurrentPos = eye.localPosition;
        for (int i = 0; i < steps2; i++)
        {
            progress = AnimationsHelper.Remap(i, 0, steps2 - 1, 0f, 1f);
            moveCurveGraphValue = moveCurvePart2.Evaluate(progress);
            // Sent with BroadcastImmediate on every step, so receivers get each intermediate
            // position in the same tick.
            GameManager.instance.messageHub.BroadcastImmediate(new Message(MessageType.LerpPlayerPosition, Vector2.Lerp(rootBoneDefaultPos, targetPosRootBone, moveCurveGraphValue)));
            primaryBoneToMove.localPosition = Vector2.Lerp(primaryBoneCurrentPos, primaryBoneToMoveDefaultPos, moveCurveGraphValue);
            secondBone1ToMove.localPosition = Vector2.Lerp(secondBone1CurrentPos, secondBone1ToMoveDefaultPos, moveCurveGraphValue);
            secondBone2ToMove.localPosition = Vector2.Lerp(secondBone2CurrentPos, secondBone2ToMoveDefaultPos, moveCurveGraphValue);
            mouth.localPosition = Vector2.Lerp(mouthCurrentPos, mouthDefaultPos, moveCurveGraphValue);
            eye.localPosition = Vector2.Lerp(eyeCurrentPos, eyeDefaultPos, moveCurveGraphValue);

            yield return waitForFixedUpdate;
        }
        // Cleared before a new shake might be stored, so a null handle means no shake was started
        // by this move.
        shakeAfterMoveCR = null;
        if (shakeAfterMove)
        {
            // The shake follows finalTargetDir, including its random sideways part.
            shakeAfterMoveCR = StartCoroutine(ShakeAfterMove(finalTargetDir));
        }
        // The happy mouth blends back to default over twice the base facial duration.
        postMoveFaceLerpCR = StartCoroutine(LerpFacialExpression(mouthExpression_Default, 2f));

        // moving is cleared last; its setter broadcasts the end of the move animation.
        moveRoutine = null;
        moving = false;
    }

    /// <summary>
    /// Step into a target cell. It matches Move except that vertical moves squash root_bones up to
    /// 1.25 and back, there is no after-move shake, and the jiggle is turned off at the end.
    /// </summary>
    IEnumerator MoveIntoTarget(MoveDirections dir)
    {
        moving = true;
        if (walkIntoWallCR != null)
        {
            StopCoroutine(walkIntoWallCR);
            walkIntoWallCR = null;
        }
        walkingIntoWall = false;

        if (postMoveFaceLerpCR != null)
        {
            StopCoroutine(postMoveFaceLerpCR);
        }

        if (shakeAfterMoveCR != null)
        {
            StopCoroutine(shakeAfterMoveCR);
            for (int i = 0; i < bonesToShakeAfterMove.Length; i++)
            {
                bonesToShakeAfterMove[i].localPosition = bonesToShakeAfterMoveDefaultPositions[i];
            }
        }

        SetAllTransforms(defaultBoneTransformInfo);
        SetFacialExpression(mouthExpression_Happy);
        Transform primaryBoneToMove = bonesToMoveByDirections[dir][0];
        Transform secondBone1ToMove = bonesToMoveByDirections[dir][1];
        Transform secondBone2ToMove = bonesToMoveByDirections[dir][2];
        Vector2 rootBoneDefaultPos = root.localPosition;
        var primaryBoneToMoveDefaultPos = primaryBoneToMove.localPosition;
        var secondBone1ToMoveDefaultPos = secondBone1ToMove.localPosition;
        var secondBone2ToMoveDefaultPos = secondBone2ToMove.localPosition;
        var mouthDefaultPos = mouth.localPosition;
        var eyeDefaultPos = eye.localPosition;

        if (randomizeSecondaryBonesMoveAmount)
        {
            RandomizeSecondaryBoneMoveAmount();
        }

        if (directionBasedEyeAndMouthModifier)
        {
            if (dir == MoveDirections.UP)
            {
                mouthMoveModifier = 0;
                eyeMoveModifier = 1f;
            }
            else if (dir == MoveDirections.DOWN)
            {
                mouthMoveModifier = 1f;
                eyeMoveModifier = 0;
            }
            else
            {
                if (randomizeEyeAndMouthBoneMoveAmount)
                {
                    RandomizeEyeAndMouthBoneMoveAmount();
                }
                else
                {
                    mouthMoveModifier = 1f;
                    eyeMoveModifier = 1f;
                }
            }
        }
        else
        {
            if (randomizeEyeAndMouthBoneMoveAmount)
            {
                RandomizeEyeAndMouthBoneMoveAmount();
            }
        }

        Vector2 finalTargetDir = moveDirections[(int)dir];

        // Selects both the squash below and how the random offset is applied.
        bool movingVertical = (dir == MoveDirections.UP || dir == MoveDirections.DOWN);

        if (addRandomMovementOnNonMoveAxis)
        {
            if (!movingVertical)
            {
                finalTargetDir.y = UnityEngine.Random.Range(.65f, 0.65f);
            }
            else
            {
                // For vertical moves with the random option on, the direction is zeroed, so the
                // flanking bones, mouth and eye stay put and only the primary bone stretches.
                finalTargetDir = Vector2.zero;
            }
        }

        Vector2 targetPosRootBone = (Vector2)root.localPosition + moveDirections[(int)dir];
        // The primary bone also gets half of finalTargetDir on top of its own right axis.
        Vector2 primaryBoneTargetPos = ((Vector2)primaryBoneToMove.localPosition + (Vector2)primaryBoneToMove.right + (finalTargetDir * .5f));
        Vector2 secondaryBone1TargetPos = (Vector2)secondBone1ToMove.localPosition + (finalTargetDir * secondaryBoneMoveModifier);
        Vector2 secondaryBone2TargetPos = (Vector2)secondBone2ToMove.localPosition + (finalTargetDir * secondaryBoneMoveModifier2);
        Vector2 mouthTargetPos = (Vector2)mouth.localPosition + (finalTargetDir * mouthMoveModifier);
        Vector2 eyeTargetPos = (Vector2)eye.localPosition + (finalTargetDir * eyeMoveModifier);
        // Peak scale for the vertical squash.
        Vector2 rootBoneTargetScale = new(1.25f, 1.25f);

        moveAnimSteps = Mathf.Abs(Mathf.RoundToInt(moveDuration / Time.fixedDeltaTime));

        if (randomizefirstMovementPart_normalizedDuration)
        {
            firstMovementPart_normalizedDuration = UnityEngine.Random.Range(.3f, .7f);
        }
        int steps1 = Mathf.RoundToInt((moveAnimSteps * firstMovementPart_normalizedDuration));
        int steps2 = Mathf.RoundToInt((moveAnimSteps * (1 - firstMovementPart_normalizedDuration)));

        eyeCenter.localPosition = eyeCenterDefaultPos + (moveDirections[(int)dir] * EYECENTER_DIRVECTOR_LENGTH);
        float progress = 0;
        for (int i = 0; i < steps1; i++)
        {
            progress = AnimationsHelper.Remap(i, 0, steps1 - 1, 0f, 1f);
            moveCurveGraphValue = moveCurvePart1.Evaluate(progress);
            primaryBoneToMove.localPosition = Vector2.Lerp(primaryBoneToMoveDefaultPos, primaryBoneTargetPos, moveCurveGraphValue);
            secondBone1ToMove.localPosition = Vector2.Lerp(secondBone1ToMoveDefaultPos, secondaryBone1TargetPos, moveCurveGraphValue);
            secondBone2ToMove.localPosition = Vector2.Lerp(secondBone2ToMoveDefaultPos, secondaryBone2TargetPos, moveCurveGraphValue);
            mouth.localPosition = Vector2.Lerp(mouthDefaultPos, mouthTargetPos, moveCurveGraphValue);
            eye.localPosition = Vector2.Lerp(eyeDefaultPos, eyeTargetPos, moveCurveGraphValue);
            if (movingVertical)
            {
                // Scale blends from one, not from the current scale, so the squash always starts
                // at full size.
                root_bones.localScale = Vector2.Lerp(Vector2.one, rootBoneTargetScale, moveCurveGraphValue);
            }
            yield return waitForFixedUpdate;
        }

        Vector2 primaryBoneCurrentPos = primaryBoneToMove.localPosition;
        Vector2 secondBone1CurrentPos = secondBone1ToMove.localPosition;
        Vector2 secondBone2CurrentPos = secondBone2ToMove.localPosition;
        Vector2 mouthCurrentPos = mouth.localPosition;
        Vector2 eyeCurrentPos = eye.localPosition;
        for (int i = 0; i < steps2; i++)
        {
            progress = AnimationsHelper.Remap(i, 0, steps2 - 1, 0f, 1f);
            moveCurveGraphValue = moveCurvePart2.Evaluate(progress);
            GameManager.instance.messageHub.BroadcastImmediate(new Message(MessageType.LerpPlayerPosition, Vector2.Lerp(rootBoneDefaultPos, targetPosRootBone, moveCurveGraphValue)));
            primaryBoneToMove.localPosition = Vector2.Lerp(primaryBoneCurrentPos, primaryBoneToMoveDefaultPos, moveCurveGraphValue);
            secondBone1ToMove.localPosition = Vector2.Lerp(secondBone1CurrentPos, secondBone1ToMoveDefaultPos, moveCurveGraphValue);
            secondBone2ToMove.localPosition = Vector2.Lerp(secondBone2CurrentPos, secondBone2ToMoveDefaultPos, moveCurveGraphValue);
            mouth.localPosition = Vector2.Lerp(mouthCurrentPos, mouthDefaultPos, moveCurveGraphValue);
            eye.localPosition = Vector2.Lerp(eyeCurrentPos, eyeDefaultPos, moveCurveGraphValue);
            if (movingVertical)
            {
                // Phase two returns root_bones from 1.25 to one along the same curve as the
                // position.
                root_bones.localScale = Vector2.Lerp(rootBoneTargetScale, Vector2.one, moveCurveGraphValue);
            }
            yield return waitForFixedUpdate;
        }

        postMoveFaceLerpCR = StartCoroutine(LerpFacialExpression(mouthExpression_Default, 2f));

        moveRoutine = null;
        moving = false;
        // The jiggle stops because its wobble is scaled to zero; OnRespawn restores the saved
        // intensity.
        jiggleIntensity = 0f;
    }

    /// <summary>
    /// Step into a teleporter. Phase one stretches as in Move while the moving bones, and the eye
    /// and/or mouth, shrink to half. Phase two springs back while root_bones, eye, mouth and the
    /// opposite bone shrink to zero, so the character ends collapsed.
    /// </summary>
    IEnumerator MoveIntoTeleporter(MoveDirections dir)
    {
        moving = true;
        if (walkIntoWallCR != null)
        {
            StopCoroutine(walkIntoWallCR);
            walkIntoWallCR = null;
        }
        walkingIntoWall = false;

        if (postMoveFaceLerpCR != null)
        {
            StopCoroutine(postMoveFaceLerpCR);
        }

        if (shakeAfterMoveCR != null)
        {
            StopCoroutine(shakeAfterMoveCR);
            for (int i = 0; i < bonesToShakeAfterMove.Length; i++)
            {
                bonesToShakeAfterMove[i].localPosition = bonesToShakeAfterMoveDefaultPositions[i];
            }
        }

        SetAllTransforms(defaultBoneTransformInfo);
        SetFacialExpression(mouthExpression_Happy);
        Transform primaryBoneToMove = bonesToMoveByDirections[dir][0];
        Transform secondBone1ToMove = bonesToMoveByDirections[dir][1];
        Transform secondBone2ToMove = bonesToMoveByDirections[dir][2];
        // The bone opposite the move, which bonesToMoveByDirections leaves out; it is shrunk in
        // phase two.
        Transform leftOverBone = null;
        
        // All four directions assign a bone, so leftOverBone is set before it is read.
        switch (dir)
        {
            case MoveDirections.UP:
                leftOverBone = down;
                break;
            case MoveDirections.DOWN:
                leftOverBone = up;
                break;
            case MoveDirections.LEFT:
                leftOverBone = right;
                break;
            case MoveDirections.RIGHT:
                leftOverBone = left;
                break;
            default:
                break;
        }
        Vector2 rootBoneDefaultPos = root.localPosition;
        var primaryBoneToMoveDefaultPos = primaryBoneToMove.localPosition;
        var secondBone1ToMoveDefaultPos = secondBone1ToMove.localPosition;
        var secondBone2ToMoveDefaultPos = secondBone2ToMove.localPosition;
        var mouthDefaultPos = mouth.localPosition;
        var eyeDefaultPos = eye.localPosition;

        if (randomizeSecondaryBonesMoveAmount)
        {
            RandomizeSecondaryBoneMoveAmount();
        }

        if (directionBasedEyeAndMouthModifier)
        {
            if (dir == MoveDirections.UP)
            {
                mouthMoveModifier = 0;
                eyeMoveModifier = 1f;
            }
            else if (dir == MoveDirections.DOWN)
            {
                mouthMoveModifier = 1f;
                eyeMoveModifier = 0;
            }
            else
            {
                if (randomizeEyeAndMouthBoneMoveAmount)
                {
                    RandomizeEyeAndMouthBoneMoveAmount();
                }
                else
                {
                    mouthMoveModifier = 1f;
                    eyeMoveModifier = 1f;
                }
            }
        }
        else
        {
            if (randomizeEyeAndMouthBoneMoveAmount)
            {
                RandomizeEyeAndMouthBoneMoveAmount();
            }
        }

        Vector2 finalTargetDir = moveDirections[(int)dir];
        if (addRandomMovementOnNonMoveAxis)
        {
            if (dir == MoveDirections.LEFT || dir == MoveDirections.RIGHT)
            {
                finalTargetDir.y = UnityEngine.Random.Range(minNonMoveAxisAmount, maxNonMoveAxisAmount);
            }
            else
            {
                finalTargetDir.x = UnityEngine.Random.Range(minNonMoveAxisAmount, maxNonMoveAxisAmount);
            }
        }

        Vector2 targetPosRootBone = (Vector2)root.localPosition + moveDirections[(int)dir];
        Vector2 primaryBoneTargetPos = ((Vector2)primaryBoneToMove.localPosition + (Vector2)primaryBoneToMove.right);
        Vector2 secondaryBone1TargetPos = (Vector2)secondBone1ToMove.localPosition + (finalTargetDir * secondaryBoneMoveModifier);
        Vector2 secondaryBone2TargetPos = (Vector2)secondBone2ToMove.localPosition + (finalTargetDir * secondaryBoneMoveModifier2);
        Vector2 mouthTargetPos = (Vector2)mouth.localPosition + (finalTargetDir * mouthMoveModifier);
        Vector2 eyeTargetPos = (Vector2)eye.localPosition + (finalTargetDir * eyeMoveModifier);

        moveAnimSteps = Mathf.Abs(Mathf.RoundToInt(moveDuration / Time.fixedDeltaTime));

        if (randomizefirstMovementPart_normalizedDuration)
        {
            firstMovementPart_normalizedDuration = UnityEngine.Random.Range(.3f, .7f);
        }
        int steps1 = Mathf.RoundToInt((moveAnimSteps * firstMovementPart_normalizedDuration));
        int steps2 = Mathf.RoundToInt((moveAnimSteps * (1 - firstMovementPart_normalizedDuration)));

        eyeCenter.localPosition = eyeCenterDefaultPos + (moveDirections[(int)dir] * EYECENTER_DIRVECTOR_LENGTH);
        float progress = 0;

        Vector2 startScaleMovementBones = Vector2.one;
        Vector2 endScaleForMovementBonesPart1 = new(.5f, .5f);
        Vector2 endScaleForMovementBonesPart2 = Vector2.zero;
        for (int i = 0; i < steps1; i++)
        {
            progress = AnimationsHelper.Remap(i, 0, steps1 - 1, 0f, 1f);
            moveCurveGraphValue = moveCurvePart1.Evaluate(progress);
            primaryBoneToMove.localPosition = Vector2.Lerp(primaryBoneToMoveDefaultPos, primaryBoneTargetPos, moveCurveGraphValue);
            secondBone1ToMove.localPosition = Vector2.Lerp(secondBone1ToMoveDefaultPos, secondaryBone1TargetPos, moveCurveGraphValue);
            secondBone2ToMove.localPosition = Vector2.Lerp(secondBone2ToMoveDefaultPos, secondaryBone2TargetPos, moveCurveGraphValue);
            mouth.localPosition = Vector2.Lerp(mouthDefaultPos, mouthTargetPos, moveCurveGraphValue);
            eye.localPosition = Vector2.Lerp(eyeDefaultPos, eyeTargetPos, moveCurveGraphValue);

            // All three moving bones shrink from 1 to the Part1 scale in phase one.
            primaryBoneToMove.localScale = Vector2.Lerp(startScaleMovementBones, endScaleForMovementBonesPart1, moveCurveGraphValue);
            secondBone1ToMove.localScale = Vector2.Lerp(startScaleMovementBones, endScaleForMovementBonesPart1, moveCurveGraphValue);
            secondBone2ToMove.localScale = Vector2.Lerp(startScaleMovementBones, endScaleForMovementBonesPart1, moveCurveGraphValue);

            // Sideways moves shrink eye and mouth, DOWN only the mouth and UP only the eye,
            // matching the direction rule for drag.
            if (dir == MoveDirections.LEFT || dir == MoveDirections.RIGHT)
            {
                eye.localScale = Vector2.Lerp(startScaleMovementBones, endScaleForMovementBonesPart1, moveCurveGraphValue);
                mouth.localScale = Vector2.Lerp(startScaleMovementBones, endScaleForMovementBonesPart1, moveCurveGraphValue);
            }
            else if (dir == MoveDirections.DOWN)
            {
                mouth.localScale = Vector2.Lerp(startScaleMovementBones, endScaleForMovementBonesPart1, moveCurveGraphValue);
            }
            else if (dir == MoveDirections.UP)
            {
                eye.localScale = Vector2.Lerp(startScaleMovementBones, endScaleForMovementBonesPart1, moveCurveGraphValue);
            }

            yield return waitForFixedUpdate;
        }

        Vector2 primaryBoneCurrentPos = primaryBoneToMove.localPosition;
        Vector2 secondBone1CurrentPos = secondBone1ToMove.localPosition;
        Vector2 secondBone2CurrentPos = secondBone2ToMove.localPosition;
        Vector2 mouthCurrentPos = mouth.localPosition;
        Vector2 eyeCurrentPos = eye.localPosition;
        // Phase two shrinks from these half or full scales down to zero.
        Vector2 eyeCurrentScale = eye.localScale;
        Vector2 mouthCurrentScale = mouth.localScale;
        Vector2 leftOverBoneCurrentScale = leftOverBone.localScale;

        for (int i = 0; i < steps2; i++)
        {
            progress = AnimationsHelper.Remap(i, 0, steps2 - 1, 0f, 1f);
            moveCurveGraphValue = moveCurvePart2.Evaluate(progress);
            GameManager.instance.messageHub.BroadcastImmediate(new Message(MessageType.LerpPlayerPosition, Vector2.Lerp(rootBoneDefaultPos, targetPosRootBone, moveCurveGraphValue)));
            primaryBoneToMove.localPosition = Vector2.Lerp(primaryBoneCurrentPos, primaryBoneToMoveDefaultPos, moveCurveGraphValue);
            secondBone1ToMove.localPosition = Vector2.Lerp(secondBone1CurrentPos, secondBone1ToMoveDefaultPos, moveCurveGraphValue);
            secondBone2ToMove.localPosition = Vector2.Lerp(secondBone2CurrentPos, secondBone2ToMoveDefaultPos, moveCurveGraphValue);
            mouth.localPosition = Vector2.Lerp(mouthCurrentPos, mouthDefaultPos, moveCurveGraphValue);
            eye.localPosition = Vector2.Lerp(eyeCurrentPos, eyeDefaultPos, moveCurveGraphValue);

            // The whole rig goes from scale one to zero, so after the last step nothing of the
            // character is visible.
            root_bones.localScale = Vector2.Lerp(Vector2.one, endScaleForMovementBonesPart2, moveCurveGraphValue);

            eye.localScale = Vector2.Lerp(eyeCurrentScale, endScaleForMovementBonesPart2, moveCurveGraphValue);
            mouth.localScale = Vector2.Lerp(mouthCurrentScale, endScaleForMovementBonesPart2, moveCurveGraphValue);
            leftOverBone.localScale = Vector2.Lerp(leftOverBoneCurrentScale, endScaleForMovementBonesPart2, moveCurveGraphValue);
            yield return waitForFixedUpdate;
        }
        moveRoutine = null;
        moving = false;
    }

    /// <summary>
    /// Step into an enemy. In phase one, the pupil shrinks to 0.4 and the mouth parts blend toward
    /// the Scared expression using linear progress instead of the curve. Phase two springs the
    /// bones back but leaves the scared mouth parts and small pupil in place. At the end, the body
    /// sprite is switched to mask mode.
    /// </summary>
    IEnumerator MoveIntoEnemy(MoveDirections dir)
    {
        moving = true;
        if (walkIntoWallCR != null)
        {
            StopCoroutine(walkIntoWallCR);
            walkIntoWallCR = null;
        }
        walkingIntoWall = false;

        if (postMoveFaceLerpCR != null)
        {
            StopCoroutine(postMoveFaceLerpCR);
        }

        if (shakeAfterMoveCR != null)
        {
            StopCoroutine(shakeAfterMoveCR);
            for (int i = 0; i < bonesToShakeAfterMove.Length; i++)
            {
                bonesToShakeAfterMove[i].localPosition = bonesToShakeAfterMoveDefaultPositions[i];
            }
        }

        SetAllTransforms(defaultBoneTransformInfo);
        SetFacialExpression(mouthExpression_Happy);
        Transform primaryBoneToMove = bonesToMoveByDirections[dir][0];
        Transform secondBone1ToMove = bonesToMoveByDirections[dir][1];
        Transform secondBone2ToMove = bonesToMoveByDirections[dir][2];
        Vector2 rootBoneDefaultPos = root.localPosition;
        var primaryBoneToMoveDefaultPos = primaryBoneToMove.localPosition;
        var secondBone1ToMoveDefaultPos = secondBone1ToMove.localPosition;
        var secondBone2ToMoveDefaultPos = secondBone2ToMove.localPosition;
        var mouthDefaultPos = mouth.localPosition;
        var eyeDefaultPos = eye.localPosition;

        if (randomizeSecondaryBonesMoveAmount)
        {
            RandomizeSecondaryBoneMoveAmount();
        }

        if (directionBasedEyeAndMouthModifier)
        {
            if (dir == MoveDirections.UP)
            {
                mouthMoveModifier = 0;
                eyeMoveModifier = 1f;
            }
            else if (dir == MoveDirections.DOWN)
            {
                mouthMoveModifier = 1f;
                eyeMoveModifier = 0;
            }
            else
            {
                if (randomizeEyeAndMouthBoneMoveAmount)
                {
                    RandomizeEyeAndMouthBoneMoveAmount();
                }
                else
                {
                    mouthMoveModifier = 1f;
                    eyeMoveModifier = 1f;
                }
            }
        }
        else
        {
            if (randomizeEyeAndMouthBoneMoveAmount)
            {
                RandomizeEyeAndMouthBoneMoveAmount();
            }
        }

        Vector2 finalTargetDir = moveDirections[(int)dir];
        if (addRandomMovementOnNonMoveAxis)
        {
            if (dir == MoveDirections.LEFT || dir == MoveDirections.RIGHT)
            {
                finalTargetDir.y = UnityEngine.Random.Range(minNonMoveAxisAmount, maxNonMoveAxisAmount);
            }
            else
            {
                finalTargetDir.x = UnityEngine.Random.Range(minNonMoveAxisAmount, maxNonMoveAxisAmount);
            }
        }

        Vector2 targetPosRootBone = (Vector2)root.localPosition + moveDirections[(int)dir];
        Vector2 primaryBoneTargetPos = ((Vector2)primaryBoneToMove.localPosition + (Vector2)primaryBoneToMove.right);
        Vector2 secondaryBone1TargetPos = (Vector2)secondBone1ToMove.localPosition + (finalTargetDir * secondaryBoneMoveModifier);
        Vector2 secondaryBone2TargetPos = (Vector2)secondBone2ToMove.localPosition + (finalTargetDir * secondaryBoneMoveModifier2);
        Vector2 mouthTargetPos = (Vector2)mouth.localPosition + (finalTargetDir * mouthMoveModifier);
        Vector2 eyeTargetPos = (Vector2)eye.localPosition + (finalTargetDir * eyeMoveModifier);

        moveAnimSteps = Mathf.Abs(Mathf.RoundToInt(moveDuration / Time.fixedDeltaTime));

        if (randomizefirstMovementPart_normalizedDuration)
        {
            firstMovementPart_normalizedDuration = UnityEngine.Random.Range(.3f, .7f);
        }
        int steps1 = Mathf.RoundToInt((moveAnimSteps * firstMovementPart_normalizedDuration));
        int steps2 = Mathf.RoundToInt((moveAnimSteps * (1 - firstMovementPart_normalizedDuration)));

        eyeCenter.localPosition = eyeCenterDefaultPos + (moveDirections[(int)dir] * EYECENTER_DIRVECTOR_LENGTH);
        float progress = 0;
        for (int i = 0; i < steps1; i++)
        {
            progress = AnimationsHelper.Remap(i, 0, steps1 - 1, 0f, 1f);
            moveCurveGraphValue = moveCurvePart1.Evaluate(progress);
            primaryBoneToMove.localPosition = Vector2.Lerp(primaryBoneToMoveDefaultPos, primaryBoneTargetPos, moveCurveGraphValue);
            secondBone1ToMove.localPosition = Vector2.Lerp(secondBone1ToMoveDefaultPos, secondaryBone1TargetPos, moveCurveGraphValue);
            secondBone2ToMove.localPosition = Vector2.Lerp(secondBone2ToMoveDefaultPos, secondaryBone2TargetPos, moveCurveGraphValue);
            eye.localPosition = Vector2.Lerp(eyeDefaultPos, eyeTargetPos, moveCurveGraphValue);
            // Linear progress, so the face changes at a steady rate while the bones follow
            // moveCurvePart1.
            eyeCenter.localScale = Vector2.Lerp(Vector2.one, new Vector2(.4f, .4f), progress);
            // The mouth root target is the Scared root position plus this move's dragged mouth
            // target.
            mouth.localPosition = Vector2.Lerp(mouthDefaultPos, (Vector2)mouthExpression_Scared.root.position + mouthTargetPos, progress);
            mouth_top.localPosition = Vector2.Lerp(mouthTopDefaultPos, mouthExpression_Scared.top.position, progress);
            mouth_bottom.localPosition = Vector2.Lerp(mouthBottomDefaultPos, mouthExpression_Scared.bottom.position, progress);
            mouth_left.localPosition = Vector2.Lerp(mouthLeftDefaultPos, mouthExpression_Scared.left.position, progress);
            mouth_right.localPosition = Vector2.Lerp(mouthRightDefaultPos, mouthExpression_Scared.right.position, progress);
            mouth.localScale = Vector2.Lerp(Vector2.one, (Vector2)mouthExpression_Scared.root.scale, progress);
            yield return waitForFixedUpdate;
        }

        Vector2 rootBoneCurrentPos = root_bones.localPosition;
        Vector2 primaryBoneCurrentPos = primaryBoneToMove.localPosition;
        Vector2 secondBone1CurrentPos = secondBone1ToMove.localPosition;
        Vector2 secondBone2CurrentPos = secondBone2ToMove.localPosition;
        Vector2 mouthCurrentPos = mouth.localPosition;
        Vector2 eyeCurrentPos = eye.localPosition;
        for (int i = 0; i < steps2; i++)
        {
            progress = AnimationsHelper.Remap(i, 0, steps2 - 1, 0f, 1f);
            moveCurveGraphValue = moveCurvePart2.Evaluate(progress);
            GameManager.instance.messageHub.BroadcastImmediate(new Message(MessageType.LerpPlayerPosition, Vector2.Lerp(rootBoneDefaultPos, targetPosRootBone, moveCurveGraphValue)));
            primaryBoneToMove.localPosition = Vector2.Lerp(primaryBoneCurrentPos, primaryBoneToMoveDefaultPos, moveCurveGraphValue);
            secondBone1ToMove.localPosition = Vector2.Lerp(secondBone1CurrentPos, secondBone1ToMoveDefaultPos, moveCurveGraphValue);
            secondBone2ToMove.localPosition = Vector2.Lerp(secondBone2CurrentPos, secondBone2ToMoveDefaultPos, moveCurveGraphValue);
            // Only the mouth root returns; top, bottom, left and right keep the Scared positions.
            mouth.localPosition = Vector2.Lerp(mouthCurrentPos, mouthDefaultPos, moveCurveGraphValue);
            eye.localPosition = Vector2.Lerp(eyeCurrentPos, eyeDefaultPos, moveCurveGraphValue);
            yield return waitForFixedUpdate;
        }

        moveRoutine = null;
        moving = false;
        // Same end state as GetEaten: the body is drawn only inside sprite masks, and the eyelid
        // mask is off.
        spriteRenderer.maskInteraction = SpriteMaskInteraction.VisibleInsideMask;
        eyelidSpriteMask.enabled = false;
    }
}
