/*
 * Blocked-wall feedback. BlockWallRoutine stops the shake and face blend, shows the wall's
 * renderer, blends to blockWall_KeyFrame and back to neutral, then hides the wall. Player input
 * cuts the blend short.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

partial class BlonkAnimation
{
    public void BlockWall(WallObject blockedWall)
    {
        // Not stored in a handle, so two blocked walls in a row run two routines.
        StartCoroutine(BlockWallRoutine(blockedWall));
    }

    IEnumerator BlockWallRoutine(WallObject blockedWall)
    {
        if (shakeAfterMoveCR != null)
        {
            StopCoroutine(shakeAfterMoveCR);
            shakeAfterMoveCR = null;
        }

        if (postMoveFaceLerpCR != null)
        {
            StopCoroutine(postMoveFaceLerpCR);
            postMoveFaceLerpCR = null;
        }

        // Waits one frame after stopping those routines before showing the wall.
        yield return null;

        blockedWall.The_renderer.enabled = true;
        if (blockWallCR != null)
        {
            blockWallCR = null;
        }
        // Two segments in order, 0.25 s each unless a keyframe has its own duration. The handle is
        // stored and then waited on.
        yield return blockWallCR = StartCoroutine(LerpEverything(.25f, false, AnimationCancelCondition.PLAYER_INPUT_ALL, blockWall_KeyFrame, defaultBoneTransformInfo));
        // Hidden even after a cancelled blend, because a cancelled LerpEverything still returns
        // here.
        blockedWall.The_renderer.enabled = false;
    }
}
