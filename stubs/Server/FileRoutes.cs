// Part of the replacement for the platform's web server: downloads of the files it keeps.
using System.IO;

namespace PlatformServer
{
    /// <summary>
    /// Files kept under Server.FilesDir are served for download: Config.Source (GetUploadUrl,
    /// GetServerSourceUrl) from FilesDir/source, "upload/" (GetUploadImage) from FilesDir/upload,
    /// then from FilesDir/source (the sources' other material, GetServerSourceUrl(other)).
    /// </summary>
    public static class FileRoutes
    {
        public static void Add(Server s)
        {
            Serve(s, s.Config.Source, "source");
            Serve(s, "upload/", "upload", "source");
        }

        static void Serve(Server s, string prefix, params string[] folders)
        {
            s.Routes.Add("GET", prefix + "{*file}", c =>
            {
                foreach (string folder in folders)
                {
                    string root = Path.GetFullPath(Path.Combine(s.FilesDir, folder));
                    string path = Path.GetFullPath(Path.Combine(root, c.Str("file")));
                    if (path.StartsWith(root + Path.DirectorySeparatorChar) && File.Exists(path))
                        return Answer.Bytes(File.ReadAllBytes(path), "application/octet-stream");
                }
                return Answer.Status(404, "{\"message\":\"Not Found\"}");
            }).RunOnHead = true;
        }
    }
}
