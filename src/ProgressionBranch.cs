/// <summary>
/// Progression branches without explicit values, so Default is 0 and Final is 5.
/// </summary>
public enum ProgressionBranch
{
    Default,
    DefaultHard,
    Enemies,
    Portals,
    SpawnPointSwitch,
    Final,
}
