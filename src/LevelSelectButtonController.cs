/*
 * Hooks the child Button's click to load the scene named by Init, so Init must run before the
 * first click.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelSelectButtonController : MonoBehaviour
{
    private string LevelToLoad;

    void Awake()
    {
        GetComponentInChildren<Button>().onClick.AddListener(Clicked);
    }

    public void Init(string levelToLoad_)
    {
        LevelToLoad = levelToLoad_;
    }

    void Clicked()
    {
        GameManager.instance.LoadScene(LevelToLoad, true, false);
    }
}
