/*
 * Launcher window that, once shown, fetches the client manifest from the API, downloads the files
 * again when the remote client differs from the installed one, then starts the client and closes
 * itself. A failed manifest request leaves the window open showing the response text.
 */
using Newtonsoft.Json;
using ZenviRex.Handlers;

namespace ZenviRex
{
    public class LauncherForm : Form
    {
        private readonly Label _statusLabel = new() { Dock = DockStyle.Fill };

        public LauncherForm()
        {
            Text = "ZenviRex";
            Controls.Add(_statusLabel);
            // Launch runs on Shown rather than in the constructor, so the status label is on
            // screen before any status text is written.
            Shown += async (sender, e) => await Launch();
        }

        private async Task Launch()
        {
            FileHandler fileHandler = FileHandler.GetInstance();
            var response = await RequestHandler.GetInstance().SendGet("/api/version/client");
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                _statusLabel.Text = response.Content;
                return;
            }

            dynamic newestVersion = JsonConvert.DeserializeObject(response.Content!)!;
            // A size mismatch in either direction triggers a download, but time only when remote
            // is newer: remote 5 bytes vs local 6 downloads; equal sizes with an older remote time
            // do not.
            if (fileHandler.GetRemoteClientSize(newestVersion) != fileHandler.GetCurrentClientSize()
                || fileHandler.GetRemoteClientLastModified(newestVersion) > fileHandler.GetCurrentClientLastModified())
            {
                fileHandler.DeleteCachedFiles();
                await fileHandler.DownloadFiles(_statusLabel);
            }

            // A client size of 0 means no client is installed, so the window stays open.
            if (fileHandler.GetCurrentClientSize() > 0)
            {
                fileHandler.StartClient();
                Close();
            }
        }
    }
}
