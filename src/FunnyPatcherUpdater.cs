using System;

/// <summary>
/// Brings the files under RootPath to the security definition, each fetched from the URL that
/// remoteFileUrl gives for its relative path.
/// </summary>
public class FunnyPatcherUpdater : FunnyRepairer
{
    private readonly Func<string, string> remoteFileUrl;

    public FunnyPatcherUpdater(FunnyUpdatingContext context, Func<string, string> remoteFileUrl) : base(context)
    {
        this.remoteFileUrl = remoteFileUrl;
    }

    public override void Run()
    {
        if (null == Context.SecurityDefinition)
        {
            throw new InvalidOperationException("The security definition is not loaded.");
        }
        Context.GetLocalFiles().Wait();
        Repair(Context.SecurityDefinition, remoteFileUrl);
    }
}
