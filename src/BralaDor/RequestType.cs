namespace BralaDor
{
    /// <summary>
    /// What a RequestState asks of the server; Request.Execute picks the sender by it.
    /// </summary>
    public enum RequestType
    {
        Head,
        Get,
        Post,
        DownLoad,
        DownAssetBundle,
        Upload
    }
}
