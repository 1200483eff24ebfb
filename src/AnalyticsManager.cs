using System.Collections.Generic;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;

/// <summary>
/// Collects a level's data and sends events to the analytics service.
/// </summary>
public class AnalyticsManager
{
    private Dictionary<string, object> levelCompleteData = new Dictionary<string, object>();

    /// <summary>
    /// Runs on every scene load: the data collected for the last scene is dropped.
    /// </summary>
    public void AlwaysInit()
    {
        levelCompleteData = new Dictionary<string, object>();
    }

    /// <summary>
    /// Adds the value to what the level has collected under key; dispatch sends all of it with the
    /// level's name.
    /// </summary>
    public void AggregateLevelCompleteData(string key, float value, bool dispatch)
    {
        object current;
        levelCompleteData[key] = levelCompleteData.TryGetValue(key, out current) ? (float)current + value : value;
        if (dispatch)
        {
            levelCompleteData["level_name"] = SceneManager.GetActiveScene().name;
            CustomDispatch("Level complete", levelCompleteData);
        }
    }

    public void CustomDispatch(string name, Dictionary<string, object> data)
    {
        AnalyticsEvent.Custom(name, data);
    }
}
