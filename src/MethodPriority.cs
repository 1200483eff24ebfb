/// <summary>
/// Numeric priorities where PreFilter is Filter + 1, so 1001; Default is 10.
/// </summary>
public enum MethodPriority
{
    Default = 10,
    Filter = 1000,
    PreFilter = Filter + 1,
    UpdateUI = 5,
    AfterUI = 3,
}
