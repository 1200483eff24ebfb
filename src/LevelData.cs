using System.IO;

/// <summary>
/// One level's unlock state and its place in the level order. Only the name and the unlock state
/// are saved; the branch and its place come from the level map at every start.
/// </summary>
public class LevelData
{
    public string name;
    public LevelUnlockState unlockState;
    public ProgressionBranch progressionBranch;
    public int progressionBranchID;

    public LevelData(string name, LevelUnlockState unlockState)
    {
        this.name = name;
        this.unlockState = unlockState;
    }

    public void SetUnlockState(LevelUnlockState state)
    {
        unlockState = state;
    }

    public void SetProgressionBranch(ProgressionBranch branch)
    {
        progressionBranch = branch;
    }

    public void SetProgressionBranchID(int id)
    {
        progressionBranchID = id;
    }

    /// <summary>
    /// Deserialize reads the fields back in this order.
    /// </summary>
    public void Serialize(BinaryWriter wr)
    {
        wr.Write(name);
        wr.Write((int)unlockState);
    }

    public static LevelData Deserialize(BinaryReader rd)
    {
        string name = rd.ReadString();
        return new LevelData(name, (LevelUnlockState)rd.ReadInt32());
    }
}
