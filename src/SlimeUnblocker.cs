using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SlimeUnblocker : MonoBehaviour
{
    /// <summary>
    /// Final is handled apart from the others: it hides once the unite animation has played, and
    /// every other branch hides once the split animation has played.
    /// </summary>
    [SerializeField] private ProgressionBranch branchToUnlock;
    [SerializeField] private Transform camTransform;
    [SerializeField] private float dissolveTime = 2f;
    [SerializeField] private AudioClip dissolveSoundEffect;

    private SpriteRenderer myRenderer;

    private void Awake()
    {
        myRenderer = GetComponent<SpriteRenderer>();
        // Runs in Awake so a branch that is already open never shows its blocker, not even for one
        // frame.
        HideIfUnlocked();
    }

    /// <summary>
    /// This function checks, if the player can access the level through the unique level branch animation and hides this object if he can.
    /// </summary>
    public void HideIfUnlocked()
    {
        if (GameManager.instance.playerData.levelBranchSplitAnimationPlayed && branchToUnlock != ProgressionBranch.Final)
        {
            gameObject.SetActive(false);
        }
        else if (GameManager.instance.playerData.levelBranchUniteAnimationPlayed && branchToUnlock == ProgressionBranch.Final)
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Plays the dissolving animation.
    /// </summary>
    public void Dissolve()
    {
        StartCoroutine(DissolveRoutine());
    }

    private IEnumerator DissolveRoutine()
    {
        float t = 0;

        // Waits one second before the sound and the fade start.
        yield return new WaitForSeconds(1f);
        GameManager.instance.PlaySfx(dissolveSoundEffect, 1f);
        while(t < dissolveTime)
        {
            // The threshold runs from 1 down towards 0 over dissolveTime seconds. With
            // dissolveTime 2 and t at 0.5, it is 0.75.
            myRenderer.materials[0].SetFloat("_Threshold", 1f - (t / dissolveTime)); //set shader color to dissolved
            t += Time.deltaTime;
            yield return null;
        }
        // The last frame can leave t just under dissolveTime, so the value is set to exactly 0 at
        // the end.
        myRenderer.materials[0].SetFloat("_Threshold", 0); //set shader color to normal
    }


}
