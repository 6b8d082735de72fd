using System;

/// <summary>
/// Where the game is installed and where the update server keeps its files:
/// game_info.json, Builds/builds_index.json, Builds/&lt;version&gt;/..., Patches/..., Security/...
/// </summary>
public class FunnyLauncherSettings
{
    public string RootPath;
    public string RemoteUrl;
    /// <summary>The newest game version, set when the game info is loaded.</summary>
    public Version GameInfoVersion;

    public string RemoteGameInfoUrl
    {
        get { return RemoteUrl + "/game_info.json"; }
    }

    public string GetRemoteBuildsIndexUrl()
    {
        return RemoteUrl + "/Builds/builds_index.json";
    }

    public string GetRemoteBuildDefinitionUrl(Version version)
    {
        return string.Format("{0}/Builds/{1}/build_definition.json", RemoteUrl, version);
    }

    public string GetRemoteBuildFileUrl(Version version, string relativePath)
    {
        return string.Format("{0}/Builds/{1}/{2}", RemoteUrl, version, relativePath);
    }

    public string GetRemotePatchesIndexUrl()
    {
        return RemoteUrl + "/Patches/patches_index.json";
    }

    public string GetRemotePatchUrl(FunnyPatch patch)
    {
        return string.Format("{0}/Patches/{1}_{2}.zip", RemoteUrl, patch.From, patch.To);
    }

    public string GetRemoteSecurityIndexUrl()
    {
        return RemoteUrl + "/Security/security_index.json";
    }

    public string GetRemoteSecurityFileUrl(string relativePath)
    {
        return RemoteUrl + "/Security/" + relativePath;
    }
}
