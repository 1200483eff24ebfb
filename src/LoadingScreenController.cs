using UnityEngine;

/// <summary>
/// Empty loading-screen component; it has no behavior.
/// </summary>
public class LoadingScreenController : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}
