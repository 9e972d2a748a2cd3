/*
 * Manages a per-user application-data folder that holds a client executable, plus mods and config
 * subfolders, and compares the local executable with a remote file list. The remote list is a JSON
 * object with a "files" array, and each entry has a path, size, last-modified value and URL. The
 * size and last-modified readers take that parsed object. DownloadFiles fetches a fresh copy of
 * the list through RequestHandler and writes each listed file under the folder, reporting progress
 * on a WinForms label.
 */
using System.Diagnostics;
using Newtonsoft.Json;

namespace ZenviRex.Handlers
{
    public class FileHandler
    {
        private static FileHandler? _instance;
        /// <summary>
        /// Lazily creates the single instance on first call, so the constructor's folder setup runs
        /// once per process.
        /// </summary>
        public static FileHandler GetInstance() => _instance ??= new();

        private readonly string _dataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        private readonly string _cyrotixFolder;

        private FileHandler()
        {
            // The trailing separator lets file and subfolder names be appended by plain string
            // concatenation throughout the class.
            _cyrotixFolder = _dataFolder + "\\.cyrotix\\";
            if (!Directory.Exists(_cyrotixFolder))
                Directory.CreateDirectory(_cyrotixFolder);

            if (!Directory.Exists(_cyrotixFolder + "mods"))
                Directory.CreateDirectory(_cyrotixFolder + "mods");
            if (!Directory.Exists(_cyrotixFolder + "config"))
                Directory.CreateDirectory(_cyrotixFolder + "config");
        }

        /// <summary>
        /// Sums the size of every entry whose path ends in ".exe" and ignores all other entries.
        /// For example, .exe sizes 100 and 250 plus one .dll give 350. It returns 0 when nothing
        /// matches.
        /// </summary>
        public long GetRemoteClientSize(dynamic jsonObject)
        {
            dynamic files = jsonObject["files"];
            long totalSize = 0;
            foreach (dynamic file in files)
            {
                string path = file["path"];
                if (path.EndsWith(".exe"))
                {
                    long size = file["size"];
                    totalSize += size;
                }
            }

            return totalSize;
        }

        /// <summary>
        /// Keeps the largest last-modified value among ".exe" entries, starting from 0, so it
        /// returns 0 when there are none.
        /// </summary>
        public long GetRemoteClientLastModified(dynamic jsonObject)
        {
            dynamic files = jsonObject["files"];
            long newest = 0;
            foreach (dynamic file in files)
            {
                string path = file["path"];
                if (path.EndsWith(".exe"))
                {
                    long modified = file["lastModifed"];
                    newest = Math.Max(newest, modified);
                }
            }

            return newest;
        }

        public long GetCurrentClientSize()
        {
            long size = 0;
            // Returns 0 when the executable is absent, which matches the remote methods' result
            // for an empty list.
            if (Directory.Exists(_cyrotixFolder) && File.Exists(_cyrotixFolder + "CyrotixClient.exe"))
            {
                FileInfo fileInfo = new(_cyrotixFolder + "CyrotixClient.exe");
                size += fileInfo.Length;
            }

            return size;
        }

        public long GetCurrentClientLastModified()
        {
            long lastMod = 0;
            if (Directory.Exists(_cyrotixFolder) && File.Exists(_cyrotixFolder + "CyrotixClient.exe"))
            {
                FileInfo fileInfo = new(_cyrotixFolder + "CyrotixClient.exe");
                // The local write time is converted to Unix milliseconds, and 0 is returned if the
                // file is missing.
                DateTimeOffset dateTimeOffset = new(fileInfo.LastWriteTime);
                long epoch = dateTimeOffset.ToUnixTimeMilliseconds();
                lastMod += epoch;
            }

            return lastMod;
        }

        public void StartClient()
        {
            Process.Start(_cyrotixFolder + "CyrotixClient.exe");
        }

        public void DeleteCachedFiles()
        {
            if (Directory.Exists(_cyrotixFolder) && File.Exists(_cyrotixFolder + "CyrotixClient.exe"))
                File.Delete(_cyrotixFolder + "CyrotixClient.exe");
        }

        /// <summary>
        /// Label updates go through Invoke so they run on the label's UI thread while this method
        /// awaits network calls.
        /// </summary>
        public async Task DownloadFiles(Label label)
        {
            RequestHandler requestHandler = RequestHandler.GetInstance();
            label.Invoke(new MethodInvoker(() => label.Text = "İndirme sunucusuna bağlanılıyor"));
            var response = await requestHandler.SendGet("/api/version/client?download=true");
            if (response.Content != null && response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                label.Invoke(new MethodInvoker(() => label.Text = "İndirme sunucusuna bağlanıldı"));
                dynamic newestVersion = JsonConvert.DeserializeObject(response.Content);
                if (newestVersion != null)
                {
                    dynamic files = newestVersion["files"];
                    foreach (dynamic file in files)
                    {
                        string name = file["path"];
                        string baseFolder = Path.GetFullPath(_cyrotixFolder);
                        // Each entry's path is resolved against the base folder. An entry such as
                        // "../x" resolves outside that folder and is skipped.
                        string target = Path.GetFullPath(_cyrotixFolder + name);
                        if (!target.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase))
                            continue;
                        label.Invoke(new MethodInvoker(() => label.Text = name + " dosyası indiriliyor"));
                        string url = file["url"];
                        using (var client = new HttpClient())
                        {
                            using (var s = await client.GetStreamAsync(url))
                            {
                                // FileMode.Create overwrites any existing file. Directories in the
                                // path must already exist, such as mods or config, which the
                                // constructor creates.
                                using (var fs = new FileStream(target, FileMode.Create))
                                {
                                    s.CopyTo(fs);
                                }
                            }
                        }
                    }
                }
            }
            else
                label.Invoke(new MethodInvoker(() => label.Text = "İndirme sunucusuna bağlanılamadı!"));
        }
    }
}
