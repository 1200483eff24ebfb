/*
 * Lets the pipe slide sequence set the star's Active animation trigger and enable the next-level
 * button on the level-won panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class PipeSlideAnimationEventController : MonoBehaviour
{
    Animator starAnim;
    public GameObject star;
    public void CollectStar()
    {
        starAnim = star.GetComponent<Animator>();
        starAnim.SetTrigger("Active");
    }

    public void ActivateNextLevelButton()
    {
        FindObjectOfType<LevelWonPanelController>().ActivateNextLevelButton();
    }
}
