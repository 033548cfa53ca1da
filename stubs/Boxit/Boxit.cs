// Stand-in for the Boxit Dropbox client plug-in: a local folder (LocalFolder, default from the environment
// variable PRITADEX_DROPBOX_FOLDER) stands for the Dropbox account; linking succeeds when it exists, listings
// and downloads read it. Callbacks come on the component's next Update, like the real client's replies.
// Boxit.Common.ZipUtil unzips over DotNetZip.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Boxit
{
    public enum ROOT { AutoDetect }

    public class oAuthToken
    {
    }

    public class MetaData
    {
        /// <summary>Dropbox-style path, e.g. "/a/b".</summary>
        public string Path;
        public bool Is_Dir;
        public List<MetaData> Contents;
    }

    public class BoxitClient : MonoBehaviour
    {
        public string LocalFolder = Environment.GetEnvironmentVariable("PRITADEX_DROPBOX_FOLDER");

        public bool IsLinked { get; private set; }

        private long lastRequestID;
        private readonly List<Action> replies = new List<Action>();

        private void Update()
        {
            Action[] now = replies.ToArray();
            replies.Clear();
            foreach (Action reply in now) reply();
        }

        /// <summary>Queues a request: it runs, and calls back, on the next Update.</summary>
        private long Request(Action<long> run)
        {
            long id = ++lastRequestID;
            replies.Add(() => run(id));
            return id;
        }

        private static void Fail(Action<long, string> onFailure, long id, string error)
        {
            if (onFailure != null) onFailure(id, error);
        }

        private string LocalPath(string dbPath)
        {
            return System.IO.Path.Combine(LocalFolder, (dbPath ?? "").TrimStart('/'));
        }

        /// <summary>Sign-in stand-in: linked when LocalFolder exists.</summary>
        public long Link(Action<long, oAuthToken> onSuccess, Action<long, string> onFailure)
        {
            return Request(id =>
            {
                IsLinked = !string.IsNullOrEmpty(LocalFolder) && Directory.Exists(LocalFolder);
                if (IsLinked) onSuccess(id, new oAuthToken());
                else Fail(onFailure, id, "No Dropbox folder: " + LocalFolder);
            });
        }

        public void Unlink()
        {
            IsLinked = false;
        }

        /// <summary>A folder's metadata with its entries one level down in Contents (when list), or a file's.</summary>
        public long GetMetaData(ROOT root, string path, Action<long, MetaData> onSuccess, Action<long, string> onFailure,
            int timeout, string hash, bool list, bool includeDeleted, string rev, string locale)
        {
            return Request(id =>
            {
                if (!IsLinked) { Fail(onFailure, id, "Not linked"); return; }
                string local = LocalPath(path);
                string dbPath = "/" + (path ?? "").Trim('/');
                if (File.Exists(local)) { onSuccess(id, new MetaData { Path = dbPath, Is_Dir = false }); return; }
                if (!Directory.Exists(local)) { Fail(onFailure, id, "Path not found: " + path); return; }
                MetaData folder = new MetaData { Path = dbPath, Is_Dir = true };
                if (list)
                {
                    folder.Contents = Directory.GetFileSystemEntries(local).OrderBy(e => e, StringComparer.Ordinal)
                        .Select(e => new MetaData
                        {
                            Path = dbPath.TrimEnd('/') + "/" + System.IO.Path.GetFileName(e),
                            Is_Dir = Directory.Exists(e)
                        }).ToList();
                }
                onSuccess(id, folder);
            });
        }

        /// <summary>Copies the file at dbPath to localPath; success gets localPath.</summary>
        public long DownloadFile(ROOT root, string dbPath, string localPath, Action<long, string> onSuccess, Action<long, string> onFailure,
            string rev, string hash, bool overwrite, string locale)
        {
            return Request(id =>
            {
                if (!IsLinked) { Fail(onFailure, id, "Not linked"); return; }
                try
                {
                    string folder = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(localPath));
                    Directory.CreateDirectory(folder);
                    File.Copy(LocalPath(dbPath), localPath, overwrite);
                }
                catch (Exception e)
                {
                    Fail(onFailure, id, e.Message);
                    return;
                }
                onSuccess(id, localPath);
            });
        }
    }
}

namespace Boxit.Common
{
    public static class ZipUtil
    {
        public static void Unzip(string zipPath, string location, string password)
        {
            using (Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(zipPath))
            {
                if (password != null) zip.Password = password;
                zip.ExtractAll(location, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
            }
        }
    }
}
