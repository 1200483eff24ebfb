/*
 * A clickable level marker. Awake hides the star and background and shows levelName as text. The
 * level-select controller recolors it through SetLocked, SetUnlocked and SetFinished, and a click
 * loads levelName unless the node is locked.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class LevelSelectNode : MonoBehaviour, IPointerClickHandler
{
    public ProgressionBranch progressionBranch;

    [SerializeField] public SpriteRenderer starSprite;
    [SerializeField] public SpriteRenderer bgSprite;

    public string levelName;

    TMP_Text text;

    [SerializeField] private int branchOrderIndex;

    /// <summary>
    /// Checked on click and set by the three state methods.
    /// </summary>
    private bool locked = false;

    private void Awake()
    {
        locked = false;
        starSprite.enabled = false;
        bgSprite.enabled = false;
        text = GetComponentInChildren<TMP_Text>();
        text.SetText(levelName);
    }

    public void SetLocked()
    {
        // Grays only the node's own sprite; star and background stay as they were, so a node set
        // Finished earlier keeps them.
        GetComponent<SpriteRenderer>().color = Color.gray;
        locked = true;
    }

    public void SetUnlocked()
    {
        GetComponent<SpriteRenderer>().color = Color.white;
        locked = false;
    }

    public void SetFinished()
    {
        GetComponent<SpriteRenderer>().color = Color.white;
        starSprite.enabled = true;
        bgSprite.enabled = true;
        locked = false;
    }

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (!locked)
        {
            GameManager.instance.LoadScene(levelName, true, true); // enable UI on main Menu again
        }
    }
}
