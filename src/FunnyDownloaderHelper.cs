using System.Net;

/// <summary>
/// HTTP requests of the downloader and the checks; an HTTP error status comes back as the response,
/// so callers read StatusCode.
/// </summary>
public static class FunnyDownloaderHelper
{
    /// <summary>A GET request for the URL, of the bytes rangeFrom..rangeTo when they are given.</summary>
    public static HttpWebRequest GetRequest(string url, long? rangeFrom, long? rangeTo)
    {
        var request = (HttpWebRequest)WebRequest.Create(url);
        if (rangeFrom.HasValue && rangeTo.HasValue)
        {
            request.AddRange(rangeFrom.Value, rangeTo.Value);
        }
        else if (rangeFrom.HasValue)
        {
            request.AddRange(rangeFrom.Value);
        }
        return request;
    }

    public static HttpWebResponse GetResponse(HttpWebRequest request)
    {
        try
        {
            return (HttpWebResponse)request.GetResponse();
        }
        catch (WebException e) when (e.Response is HttpWebResponse)
        {
            return (HttpWebResponse)e.Response;
        }
    }
}
