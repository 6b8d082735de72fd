using System;
using System.Collections.Generic;
using CalviTor.Patch.Core.Serializing;

/// <summary>
/// game_info.json: the newest game version.
/// </summary>
public class FunnyGameInfo : IJsonSerializable
{
    public Version Version;
}

/// <summary>
/// Builds/builds_index.json: the versions that can be downloaded whole.
/// </summary>
public class FunnyBuildsIndex : IJsonSerializable
{
    public List<Version> AvailableBuilds = new List<Version>();

    public bool Contains(Version version)
    {
        return AvailableBuilds.Contains(version);
    }
}

/// <summary>
/// A build's build_definition.json, or the security index (no Version): each file with its size and
/// lower-case hex MD5.
/// </summary>
public class FunnyBuildDefinition : IJsonSerializable
{
    public Version Version;
    public List<FunnyFileEntry> Entries = new List<FunnyFileEntry>();
}

public class FunnyFileEntry
{
    public string RelativePath;
    public long Size;
    public string Hash;
}

/// <summary>
/// Patches/patches_index.json: each patch turns From into To; its zip holds the files added or
/// changed, Deleted names the files to remove.
/// </summary>
public class FunnyPatchesIndex : IJsonSerializable
{
    public List<FunnyPatch> Patches = new List<FunnyPatch>();
}

public class FunnyPatch
{
    public Version From;
    public Version To;
    public List<string> Deleted = new List<string>();
}
