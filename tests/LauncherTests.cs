/*
 * Integration tests that aim the handlers at a random temp config folder through XDG_CONFIG_HOME
 * and at the stub API on a local port through LAUNCHER_API_URL. They cover creation of the data
 * folder, parsing of the manifest, size and time of the installed client, GET answers with and
 * without a server, and two full launcher runs.
 */
using System.Net;
using LauncherApi;
using Newtonsoft.Json;
using ZenviRex.Handlers;

namespace ZenviRex.Tests
{
    // One class: the tests share the handlers' singletons.
    public class LauncherTests
    {
        /// <summary>
        /// A random name per run keeps files left by earlier runs from deciding whether a download
        /// happens.
        /// </summary>
        private static readonly string DataFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private static readonly string CyrotixFolder = Path.Combine(DataFolder, ".cyrotix");
        private static readonly string ClientExe = Path.Combine(CyrotixFolder, "CyrotixClient.exe");
        private static readonly string ServedFolder = Path.Combine(DataFolder, "served");
        /// <summary>
        /// A different port from the 5080 the stub's own Main uses, so a standalone stub server
        /// does not answer these tests.
        /// </summary>
        private const string Prefix = "http://127.0.0.1:5081/";

        static LauncherTests()
        {
            // A static constructor runs before any test, so both variables are set before the
            // handlers are first used.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", DataFolder);
            Environment.SetEnvironmentVariable("LAUNCHER_API_URL", Prefix.TrimEnd('/'));
            // The served folder holds mods/a.jar and CyrotixClient.exe, which the manifest lists
            // under those relative paths.
            File.WriteAllText(Directory.CreateDirectory(Path.Combine(ServedFolder, "mods")).FullName + "/a.jar", "mod");
            // The stub client assembly is served as the exe, so a downloaded client really runs
            // and writes started.txt.
            File.Copy(typeof(CyrotixClient.Program).Assembly.Location, Path.Combine(ServedFolder, "CyrotixClient.exe"));
        }

        [Fact]
        public void DataFolderIsCreatedWithModsAndConfig()
        {
            FileHandler.GetInstance();
            Assert.True(Directory.Exists(Path.Combine(CyrotixFolder, "mods")));
            Assert.True(Directory.Exists(Path.Combine(CyrotixFolder, "config")));
        }

        [Fact]
        public void RemoteVersionCountsOnlyExeEntries()
        {
            // b.jar is ignored, and c.exe changes neither result, since the expected time is 1000
            // rather than 9 or 1009.
            object manifest = JsonConvert.DeserializeObject(
                "{'files':[{'path':'a.exe','size':5,'lastModifed':1000},{'path':'b.jar','size':7,'lastModifed':2000},{'path':'c.exe','size':0,'lastModifed':9}]}")!;
            Assert.Equal(5, FileHandler.GetInstance().GetRemoteClientSize(manifest));
            Assert.Equal(1000, FileHandler.GetInstance().GetRemoteClientLastModified(manifest));
        }

        [Fact]
        public void InstalledClientGivesSizeAndTimeUntilDeleted()
        {
            FileHandler fileHandler = FileHandler.GetInstance();
            File.WriteAllText(ClientExe, "client");
            // The current time is read back in Unix milliseconds, so the value set here comes back
            // unchanged.
            File.SetLastWriteTimeUtc(ClientExe, DateTimeOffset.FromUnixTimeMilliseconds(1767323045678).UtcDateTime);
            Assert.Equal(6, fileHandler.GetCurrentClientSize());
            Assert.Equal(1767323045678, fileHandler.GetCurrentClientLastModified());
            fileHandler.DeleteCachedFiles();
            // With the exe deleted, both values are 0, which Launch treats as no installed client.
            Assert.Equal(0, fileHandler.GetCurrentClientSize());
            Assert.Equal(0, fileHandler.GetCurrentClientLastModified());
        }

        [Fact]
        public async Task SendGetAnswersTheServedManifest()
        {
            var server = new LauncherApiServer(ServedFolder, Prefix);
            server.Start();
            var response = await RequestHandler.GetInstance().SendGet("/api/version/client");
            // The server is stopped before the asserts, so a failing assert does not leave port
            // 5081 bound for the next test.
            server.Stop();
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Contains("{\"path\":\"CyrotixClient.exe\",\"size\":" + new FileInfo(typeof(CyrotixClient.Program).Assembly.Location).Length, response.Content);
        }

        [Fact]
        public async Task SendGetAnswersBadGatewayWhenTheServerIsDown()
        {
            // Nothing listens on the port here, as every other test stops its server.
            var response = await RequestHandler.GetInstance().SendGet("/api/version/client");
            Assert.Equal(HttpStatusCode.BadGateway, response.StatusCode);
            Assert.Equal("Sunucuya bağlanılamadı", response.Content);
        }

        [Fact]
        public void LaunchDownloadsTheClientOnceAndStartsIt()
        {
            var server = new LauncherApiServer(ServedFolder, Prefix);
            server.Start();
            // Clearing the cache forces the first run to download everything.
            FileHandler.GetInstance().DeleteCachedFiles();
            RunLauncherUntilClientStarts();
            Assert.Equal("mod", File.ReadAllText(Path.Combine(CyrotixFolder, "mods", "a.jar")));
            DateTime installed = File.GetLastWriteTimeUtc(ClientExe);
            RunLauncherUntilClientStarts();
            server.Stop();
            // An unchanged write time shows the second run found the client current and did not
            // download it again.
            Assert.Equal(installed, File.GetLastWriteTimeUtc(ClientExe));
        }

        private static void RunLauncherUntilClientStarts()
        {
            string started = Path.Combine(CyrotixFolder, "started.txt");
            File.Delete(started);
            // Run returns only when the form closes itself after starting the client, so a failed
            // launch blocks here.
            Application.Run(new LauncherForm());
            // The client may write started.txt after the launcher closes, so this polls for up to
            // 10 000 ms.
            Assert.True(SpinWait.SpinUntil(() => File.Exists(started), 10000));
        }
    }
}
