/*
 * Converts configured durations into fixed-step counts and toggles the body and eyelid renderers
 * together.
 */
using UnityEngine;

partial class BlonkAnimation : MonoBehaviour
{
    /// <summary>
    /// Each count truncates duration/fixedDeltaTime; 0.2 s at 0.02 s gives about 10, and float
    /// rounding can make it one fewer.
    /// </summary>
    private void SetNumberOfAnimationSteps()
    {
        moveAnimSteps = Mathf.Abs((int)(moveDuration / Time.fixedDeltaTime));
        openCloseMouthAnimSteps = Mathf.Abs((int)(openMouthDuration / Time.fixedDeltaTime));
        throwAnimSteps = Mathf.Abs((int)(throwDuration / Time.fixedDeltaTime));
        respawnAnimSteps = Mathf.Abs((int)(respawnDuration / Time.fixedDeltaTime));
    }

    /// <summary>
    /// Respawn calls this with true to reveal the character again.
    /// </summary>
    public void SetActiveAllSprites(bool active)
    {
        spriteRenderer.enabled = active;
        spriteRendererEyelidLower.enabled = active;
        spriteRendererEyelidUpper.enabled = active;
    }
}
