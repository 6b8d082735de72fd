using System.Net;
using System.Net.NetworkInformation;

/// <summary>
/// Whether the network is up and whether a URL answers without an error status.
/// </summary>
public class FunnyNetworkChecker
{
    public bool IsNetworkAvailable()
    {
        return NetworkInterface.GetIsNetworkAvailable();
    }

    public bool IsUrlAvailable(string url)
    {
        try
        {
            using (var response = FunnyDownloaderHelper.GetResponse(FunnyDownloaderHelper.GetRequest(url, null, null)))
            {
                return (int)response.StatusCode < 400;
            }
        }
        catch (WebException)
        {
            return false;
        }
    }
}
