/*
 * End-of-life and level-flow animations. DieInLava and DieForGood play the two lava keyframes over
 * respawnTime. GetEaten blends to the eaten pose and switches to mask mode. Victory waits, plays
 * the pipe keyframes and queues a finished message. Respawn undoes every hidden or masked state,
 * restarts the jiggle, blends from the first respawn pose to a random second one, then starts the
 * idle loops.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

partial class BlonkAnimation
{
    IEnumerator DieInLava()
    {
        // The pupil wander stops so it cannot move the eye during the death pose; Blink is left
        // running.
        if (MovingEyeBallAroundCR != null)
        {
            StopCoroutine(MovingEyeBallAroundCR);
        }
        // Each lava keyframe gets half of respawnTime, so 1 s gives 0.5 s each, unless the
        // keyframe has its own positive duration.
        yield return StartCoroutine(LerpEverything(playerController.respawnTime / 2, false, AnimationCancelCondition.NONE, dieInLava_KeyFrame1));
        yield return StartCoroutine(LerpEverything(playerController.respawnTime / 2, false, AnimationCancelCondition.NONE, dieInLava_KeyFrame2));
        dieInLavaCR = null;
        // Queued only after both halves have played.
        MessageHub.PushQueue(new Message(MessageType.PlayerDiedInLavaAnimationFinished, null));
    }

    IEnumerator GetEaten()
    {
        eatenByEnemy = true;
        eyelidLower.GetComponent<SpriteRenderer>().enabled = false;
        eyelidUpper.GetComponent<SpriteRenderer>().enabled = false;
        if (postMoveFaceLerpCR != null)
        {
            StopCoroutine(postMoveFaceLerpCR);
        }

        yield return StartCoroutine(LerpEverything(.45f, false, AnimationCancelCondition.NONE, gettingEaten_KeyFrame1));

        // After the eaten pose, the body draws only inside sprite masks and the eyelid mask is
        // off.
        eyelidSpriteMask.enabled = false;
        spriteRenderer.maskInteraction = SpriteMaskInteraction.VisibleInsideMask;
    }

    IEnumerator Victory()
    {
        yield return new WaitForSeconds(victoryInitalDelay);
        if (MovingEyeBallAroundCR != null)
        {
            StopCoroutine(MovingEyeBallAroundCR);
        }

        // -99 applies only if a victory keyframe's own duration is zero or less.
        yield return StartCoroutine(LerpEverything(-99, false, AnimationCancelCondition.NONE, victory_KeyFrame1));
        yield return new WaitForSeconds(victoryStuckInPipeDuration);
        yield return StartCoroutine(LerpEverything(-99, false, AnimationCancelCondition.NONE, victory_KeyFrame2));
        MessageHub.PushQueue(new Message(MessageType.PlayerVictoryAnimationFinished, null));
        victoryCR = null;
    }

    IEnumerator Respawn()
    {
        // Reverses the hiding done by the enemy and eaten routines.
        SetActiveAllSprites(true);
        eyelidSpriteMask.enabled = true;
        spriteRenderer.maskInteraction = SpriteMaskInteraction.None;
        eyelidLower.GetComponent<SpriteRenderer>().enabled = true;
        eyelidUpper.GetComponent<SpriteRenderer>().enabled = true;
        eatenByEnemy = false;

        if (JigglingCR != null)
        {
            StopCoroutine(JigglingCR);
        }
        JigglingCR = null;

        // Rotations are reset before Jiggle starts because Jiggle reads the current rotations as
        // its baseline.
        ResetJiggleBoneRotations();
        if (jiggle)
        {
            JigglingCR = StartCoroutine(Jiggle());
        }
        // Cleared by hand because StopAllCoroutines may have ended the routines that normally
        // clear them.
        shakingAfterMove = false;
        walkingIntoWall = false;
        SetAllTransforms(respawn_KeyFrame1);
        // Blends to a random entry of respawn_KeyFrame2. A move, throw or wall bump cuts the blend
        // short.
        yield return StartCoroutine(LerpEverything(respawnDuration, false, AnimationCancelCondition.PLAYER_INPUT_ALL, respawn_KeyFrame2[UnityEngine.Random.Range(0, respawn_KeyFrame2.Length)]));

        // Idle loops start only after the blend has finished or been cut short by input.
        StartIdleAnimations();
        respawnCR = null;
    }

    IEnumerator DieForGood()
    {
        if (MovingEyeBallAroundCR != null)
            StopCoroutine(MovingEyeBallAroundCR);

        // After being eaten, the lava keyframes are skipped and the eaten pose stays.
        if (eatenByEnemy == false)
        {
            yield return StartCoroutine(LerpEverything(playerController.respawnTime / 2, false, AnimationCancelCondition.NONE, dieInLava_KeyFrame1));
            yield return StartCoroutine(LerpEverything(playerController.respawnTime / 2, false, AnimationCancelCondition.NONE, dieInLava_KeyFrame2));
        }

        dieForGoodCR = null;
    }
}
