/// <summary>
/// Languages of the launcher; NONE means the saved choice is not read yet.
/// </summary>
public enum LanguageType
{
    NONE = -1,
    CH = 0,
    TW = 1,
    MN = 2,
}
