/*
 * Holds the app's connection and storage settings, read once from a JSON text asset into the
 * static config, and turns them into server, upload and local paths. ServerUrl and UploadUrl build
 * the scheme, host and port base, leaving the port out when it is 80. The Get helpers append a
 * configured path segment and then run string.Format over the whole result. The local variants put
 * the server paths under Application.persistentDataPath, so files saved there follow the server
 * layout. LoadConfig must run before any code reads config.
 */
using UnityEngine;
using System;

namespace BralaDor
{
    public sealed class Config
    {
        /// <summary>
        /// Marked NonSerialized so JsonUtility neither reads nor writes it when the config is
        /// loaded.
        /// </summary>
        [NonSerialized]
        public SoueceType sourcetype;
        public enum SoueceType
        {
            image,
            imageIco,
            movie,
            movieIco,
            audio,
            model,
            vk,
            other,
            assetbundle,
            article

        }
        public static Config config;
        public string ServerIP;
        public int ServerPort;
        public string ServerPath;
        public string SocketIP;
        public int SocketPort;
        public string Sqlite;
        public string Source;
        public string ServerHead;
        public string Material;
        public string UploadIP;

        /// <summary>
        /// Loads only on the first call; later calls keep the first result even when given a
        /// different url. A missing asset makes Resources.Load return null, so reading text throws.
        /// </summary>
        public static void LoadConfig(string url)
        {
            if(config == null)
            {
                string str = Resources.Load<TextAsset>(url).text;
                config = JsonUtility.FromJson<Config>(str);
            }
        }
        public string ServerUrl
        {
            get
            {
                if (ServerPort == 80)
                    return string.Format("{0}{1}/", ServerHead, ServerIP);
                return string.Format("{2}{0}:{1}/", ServerIP, ServerPort, ServerHead);
            }

            private set { }
        }

        public string UploadUrl
        {
            get
            {
                if (ServerPort == 80)
                    return string.Format("{0}{1}/", ServerHead, UploadIP);
                return string.Format("{2}{0}:{1}/", UploadIP, ServerPort, ServerHead);
            }

            private set { }
        }

        public string SqliteUrl
        {
            get { return string.Format("{0}/{1}", Application.persistentDataPath, Sqlite); }
            private set { }
        }

        /// <summary>
        /// The base URL and path become part of the format string, so config values must not
        /// contain braces, or string.Format treats them as format items.
        /// </summary>
        public string GetServerUrl(string format, params object[] args)
        {
            return string.Format(ServerUrl + ServerPath + format, args);
        }

        public string GetUploadFileUrl(string format, params object[] args)
        {
            return string.Format(UploadUrl + ServerPath + format, args);
        }

        public string GetMaterialUrl(string format, params object[] args)
        {
            return string.Format(ServerUrl + Material + format, args);
        }

        public string GetUploadUrl(string format, params object[] args)
        {
            return string.Format(ServerUrl + Source + format, args);
        }

        /// <summary>
        /// A file in the server's storage folder, the one that holds the asset bundles and XML.
        /// </summary>
        public string GetStorageUrl(string format, params object[] args)
        {
            return string.Format(ServerUrl + ServerPath + "storage/walkclass/" + format, args);
        }

        public string GetServerAssetBundleUrl()
        {
            return ServerUrl + ServerPath + "storage/walkclass/assetbundle" + "/";
        }

        public string GetServerXMLUrl()
        {
            return ServerUrl + ServerPath + "storage/walkclass/XML";
        }

        /// <summary>
        /// Builds the same path as GetServerAssetBundleUrl, with persistentDataPath in place of the
        /// server base.
        /// </summary>
        public string GetLocalAssetBundleUrl()
        {
            return Application.persistentDataPath + "/" + ServerPath + "storage/walkclass/assetbundle" + "/";
        }

        /// <summary>
        /// Both icon types share the "ico/" folder under Source. Other material is under "upload/",
        /// where LoadSourceView keeps its downloads.
        /// </summary>
        public string GetServerSourceUrl(SoueceType type)
        {
            if (type == SoueceType.other)
            {
                return ServerUrl + "upload" + "/";
            }
            if (type == SoueceType.movieIco)
            {
                return ServerUrl + Source + "ico" + "/";
            }
            if (type == SoueceType.imageIco)
            {
                return ServerUrl + Source + "ico" + "/";
            }
            return ServerUrl + Source;
        }

        public string GetLocalSourceUrl(SoueceType type)
        {
            Uri uri = new Uri(GetServerSourceUrl(type));
            return Application.persistentDataPath + uri.AbsolutePath;
        }

    }
}
