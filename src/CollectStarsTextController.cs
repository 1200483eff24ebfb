using TMPro;
using UnityEngine;

public class CollectStarsTextController : MonoBehaviour
{
    TMP_Text text;

    // Start is called before the first frame update
    void Start()
    {
        text = GetComponent<TMP_Text>();
        // Replaces %s with the number of levels still needed, clamped so it never goes below 0 or
        // above numberOfLevelsForUnite.
        text.text = text.text.Replace("%s", Mathf.Clamp(GameManager.instance.numberOfLevelsForUnite - GameManager.instance.playerData.numberOfFinishedLevels, 0, GameManager.instance.numberOfLevelsForUnite).ToString());
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
