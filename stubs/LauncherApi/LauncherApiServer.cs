// Stand-in for the launcher API: lists and serves the files of one folder.
using System.Net;
using Newtonsoft.Json;

namespace LauncherApi
{
    public class LauncherApiServer
    {
        private readonly string _folder;
        private readonly HttpListener _listener = new();

        public LauncherApiServer(string folder, string prefix)
        {
            _folder = Path.GetFullPath(folder);
            _listener.Prefixes.Add(prefix);
        }

        public static void Main(string[] args)
        {
            new LauncherApiServer(args[0], "http://127.0.0.1:5080/").Start();
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                    Serve(await _listener.GetContextAsync());
            });
        }

        public void Stop() => _listener.Close();

        private void Serve(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
            if (path == "/api/version/client")
            {
                string filesUrl = context.Request.Url.GetLeftPart(UriPartial.Authority) + "/files/";
                var files = new DirectoryInfo(_folder).GetFiles("*", SearchOption.AllDirectories).Select(info =>
                {
                    string relative = info.FullName.Substring(_folder.Length).TrimStart('/', '\\').Replace('\\', '/');
                    return new { path = relative, size = info.Length, lastModifed = new DateTimeOffset(info.LastWriteTime).ToUnixTimeMilliseconds(), url = filesUrl + relative };
                });
                using (var writer = new StreamWriter(response.OutputStream))
                    writer.Write(JsonConvert.SerializeObject(new { files }));
            }
            else if (path.StartsWith("/files/") && File.Exists(path = Path.Combine(_folder, path.Substring(7))))
                using (var stream = File.OpenRead(path))
                    stream.CopyTo(response.OutputStream);
            else
                response.StatusCode = 404;
            response.Close();
        }
    }
}
