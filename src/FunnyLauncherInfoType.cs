/// <summary>
/// Kind of problem the panel shows in place of the step text.
/// </summary>
public enum FunnyLauncherInfoType
{
    None,
    NetworkError,
    ServiceError,
}
