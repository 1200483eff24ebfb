/*
 * Stores the player's settings and the unlock state of each level, keyed by scene name, and writes
 * them to or reads them from a binary stream. The constructor builds one Undecided LevelData per
 * name in the scene list, plus an index-to-name map in the same order. Deserialize starts from
 * such a fresh instance and lays the saved values over it. Serialize and Deserialize must handle
 * the fields in exactly the same order and types, since the format carries no tags.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using System.IO;
using static PlayerController;

/// <summary>
/// Holds the unlock and finish status of every level. 
/// </summary>
public class PlayerData
{
    /// <summary>
    /// Maps each scene name to its LevelData. Hashtable values need a cast on every read.
    /// </summary>
    public Hashtable levels;
    public List<ProgressionBranch> unlockedBranches;

    /// <summary>
    /// Maps a position in the scene list to a scene name. It is filled alongside levels so that
    /// GetLevelDataByID can reach a level by index.
    /// </summary>
    private Dictionary<int, string> idToName;

    public string lastPlayedLevel;

    public double audioVolume;
    public bool levelBranchSplitAnimationPlayed;
    public bool levelBranchUniteAnimationPlayed;
    public bool labelWalls;
    public bool useVibration;
    public bool skipDemoPanelUsed;
    public float musicVolume;
    public float sfxVolume;
    public float swipeSensitivity;
    public float zoomAmount;
    public Vector3 lastMainMenuCameraPos;

    public PlayerData()
    {
        this.levelBranchSplitAnimationPlayed = false;
        this.levelBranchUniteAnimationPlayed = false;
        this.skipDemoPanelUsed = false;
        this.labelWalls = true;
        this.lastPlayedLevel = "0-01";
        this.lastMainMenuCameraPos = Vector3.zero;
        this.useVibration = true;

        idToName = new Dictionary<int, string>();

        swipeSensitivity = 22f;
        // CameraController copies this value into its minZoom when it wakes.
        zoomAmount = 4f;
        sfxVolume = 1f;
        musicVolume = 1f;
        unlockedBranches = new List<ProgressionBranch>();

        levels = new Hashtable(GameManager.instance.sceneList.sceneNames.Count);
        int i = 0;
        foreach (string sceneName in GameManager.instance.sceneList.sceneNames)
        {
            LevelData levelData = new LevelData(sceneName, LevelUnlockState.Undecided);
            try
            {
                levels.Add(sceneName, levelData);
            } catch (System.ArgumentException e) 
            {
                Debug.LogError("Argument exception.\n Most likely there is something wrong with the scene name scriptable object. \nGo to the build settings. Remove any duplicate and all unlabeled scenes.\n Then go to any scene, make a small adjustment and save the scene. This should fix the problems.");
                Debug.LogException(e);
                // On a duplicate scene name the loop stops, so that scene and every scene after it
                // get no entry in levels or idToName.
                break;
            }
            idToName.Add(i, levelData.name);
            i++;
        }
    }

    public int numberOfUnlockedLevels
    {
        get
        {
            int c = 0;
            foreach (LevelData l in levels.Values)
            {
                // Finished counts as unlocked too, so this count is always at least
                // numberOfFinishedLevels.
                if (l.unlockState == LevelUnlockState.Unlocked || l.unlockState == LevelUnlockState.Finished)
                {
                    c++;
                }
            }
            return c;
        }
    }

    public int numberOfFinishedLevels
    {
        get
        {
            int c = 0;
            foreach (LevelData l in levels.Values)
            {
                if (l.unlockState == LevelUnlockState.Finished)
                {
                    c++;
                }
            }
            return c;
        }
    }

    public LevelData GetLevelDataByID(int id)
    {
        // Throws KeyNotFoundException for an index that has no idToName entry.
        return (LevelData)levels[idToName[id]];
    }

    public LevelData GetLevelData(string sceneName)
    {
        if (!levels.ContainsKey(sceneName)) throw new System.Exception("Did not find the level you were trying to access. Did you add it to the build settings and save a scene after?");
        return (LevelData)levels[sceneName];
    }

    public void Serialize(BinaryWriter wr)
    {
        wr.Write(audioVolume);
        wr.Write(levelBranchSplitAnimationPlayed);
        wr.Write(levelBranchUniteAnimationPlayed);
        // The level count is written here, before the settings, and Deserialize reads it back at
        // the same point to learn how many LevelData records follow.
        wr.Write(levels.Keys.Count);
        wr.Write(sfxVolume);
        wr.Write(musicVolume);
        wr.Write(swipeSensitivity);
        wr.Write(labelWalls);
        wr.Write(useVibration);
        wr.Write(lastMainMenuCameraPos.x);
        wr.Write(lastMainMenuCameraPos.y);
        wr.Write(lastMainMenuCameraPos.z);
        wr.Write(lastPlayedLevel);
        wr.Write(zoomAmount);
        wr.Write(skipDemoPanelUsed);

        // Levels are written in whatever order the Hashtable enumerates them. Deserialize matches
        // them by name, so that order does not matter.
        foreach (LevelData levelData in levels.Values)
        {
            levelData.Serialize(wr);
        }

        wr.Write(unlockedBranches.Count);
        foreach (ProgressionBranch pb in unlockedBranches)
        {
            // Branches are stored as their int values, preceded by their count.
            wr.Write((int)pb);
        }
    }

    public static PlayerData Deserialize(BinaryReader rd)
    {
        // Starting from a fresh instance means levels added to the scene list since the save keep
        // their Undecided default.
        PlayerData newData = new PlayerData();
        newData.audioVolume = rd.ReadDouble();
        newData.levelBranchSplitAnimationPlayed = rd.ReadBoolean();
        newData.levelBranchUniteAnimationPlayed = rd.ReadBoolean();
        int numberOfLevels = rd.ReadInt32();
        newData.sfxVolume = rd.ReadSingle();
        newData.musicVolume = rd.ReadSingle();
        newData.swipeSensitivity = rd.ReadSingle();
        newData.labelWalls = rd.ReadBoolean();
        newData.useVibration = rd.ReadBoolean();
        newData.lastMainMenuCameraPos = new Vector3(rd.ReadSingle(), rd.ReadSingle(), rd.ReadSingle());
        newData.lastPlayedLevel = rd.ReadString();
        newData.zoomAmount = rd.ReadSingle();
        newData.skipDemoPanelUsed = rd.ReadBoolean();

        for (int i = 0; i < numberOfLevels; i++)
        {
            // Each saved record is read in full even when its level is skipped, which keeps the
            // stream aligned for the next record.
            LevelData levelData = LevelData.Deserialize(rd);
            // for some reason are some levels saved in the list and have been deleted from the project, so have to check this.
            if (newData.levels.ContainsKey(levelData.name))
            {
                ((LevelData)newData.levels[levelData.name]).SetUnlockState(levelData.unlockState);
            }
        }

        // Replaces the list the constructor made. An int that is not a defined ProgressionBranch
        // value is still added as it is.
        newData.unlockedBranches = new List<ProgressionBranch>();
        int pbCount = rd.ReadInt32();
        for(int i = 0; i < pbCount; i++)
        {
            newData.unlockedBranches.Add((ProgressionBranch)rd.ReadInt32());
        }

        return newData;
    }
}

/// <summary>
/// Managed Enum. A Scriptable Object cannot get serialized properly, that's why i need to do this thing here instead of a simple string list.
/// </summary>
public class SceneList : ScriptableObject
{
    public List<string> defaultUnlockedLevels;
    /// <summary>
    /// The order of sceneNames sets the IDs used by PlayerData.GetLevelDataByID.
    /// </summary>
    public List<string> sceneNames;
}

/*
Locked: The player has no access to the level. The lock is displayed.
Unlocked: The player has access to the level. The lock is displayed too, but it has been opened.
Finished: The player has successfully completed the level and gained a star. A star is shown on the selection tile. 
*/
