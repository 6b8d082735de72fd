/// <summary>
/// Steps the launcher goes through; the panel shows those of the current step list.
/// </summary>
public enum LauncherStepType
{
    CheckNetwork,
    CheckLocalVersion,
    GetGameInfo,
    CheckRemoteVersion,
    CheckRemoteService,
    CheckLocalFile,
    CheckUpdateFile,
    CheckPatches,
    GameRepairer,
    GameRepairerDownload,
    GameUpdaterDownload,
    GameUpdaterInstall,
    GetSecurityInfo,
}
