/// <summary>
/// States are numbered by order from Idle as zero, so Idle is the default for an unset field.
/// </summary>
public enum SpawnPointState
{
    Idle,
    Flying,
    Returning,
    Dissolving,
    Dissolved,
}
