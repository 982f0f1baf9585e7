/*
 * Downloads pictures into a Photos folder under the app's documents directory and manages files
 * there. The constructor creates that folder. DownloadPictureAsync checks connectivity and turns
 * failures into a null result. DownloadFileAsync does the authenticated HTTP transfer, using a
 * token from an AuthService built over the same connectivity. The other helpers delete files or a
 * folder's contents while ignoring errors, and map a stored picture path onto the current Photos
 * folder.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

using Conference.Client;

using Path = System.IO.Path;

namespace Conference.Shared.Services
{
    public class FileService
    {
        public const string TAG = "coFileService";

        public const string DEFAULT_IMAGE_EXTENSION = ".jpg";

        private IConnectivity connectivityManager;
        private AuthService authService;
        // ---------------------------------------------------------------------

        public FileService(IConnectivity connectivityManager)
        {
            this.connectivityManager = connectivityManager;
            // Directory.CreateDirectory below does nothing when the folder already exists, so each
            // new FileService can call it.
            this.authService = new AuthService(connectivityManager);

            // create directories at startup
            Directory.CreateDirectory(PictureFolder);
        }
        // ---------------------------------------------------------------------

        public static string PictureFolder
        {
            get
            {
                // Built from Config.DocumentsDirectory on each access rather than cached.
                return Path.Combine(Config.DocumentsDirectory, "Photos");
            }
        }
        // ---------------------------------------------------------------------

        public void ClearDirectory(string directory)
        {
            // Empties the directory but keeps it, skipping any file or subfolder that cannot be
            // deleted so the rest are still removed. A missing directory makes GetFiles throw
            // DirectoryNotFoundException, which is not caught here.
            DirectoryInfo dir = new DirectoryInfo(directory);

            // delete files first
            foreach (FileInfo file in dir.GetFiles())
            {
                try
                {
                    file.Delete();
                }
                catch
                {
                }
            }

            // delete folders too
            foreach (DirectoryInfo directoryInfo in dir.GetDirectories())
            {
                try
                {
                    // true removes each subfolder together with everything inside it.
                    directoryInfo.Delete(true);
                }
                catch
                {
                }
            }

        }
        // ---------------------------------------------------------------------

        public void DeleteFile(string filePath)
        {
            FileInfo file = new FileInfo(filePath);
            // A missing file is a no-op and delete errors are swallowed, so callers get no signal
            // either way.
            if (file.Exists)
            {
                try
                {
                    file.Delete();
                }
                catch
                {
                }
            }
        }
        // ---------------------------------------------------------------------

        public async Task<string> DownloadPictureAsync(string url, string fileName)
        {
            try
            {
                // When offline, null is returned at once without touching the folder.
                if (!this.connectivityManager.IsConnected)
                {
                    return null;
                }

                // fileName is combined as given; if it is an absolute path, Path.Combine returns
                // it alone.
                string filePath = Path.Combine(FileService.PictureFolder, fileName);
                await DownloadFileAsync(url, filePath);
                return filePath;
            }
            catch (WebException)
            {
                // Web and HTTP request failures, including error status codes raised by
                // EnsureSuccessStatusCode, return null without logging; any other exception is
                // logged first.
                return null;
            }
            catch (HttpRequestException)
            {
                return null;
            }
            catch (Exception ex)
            {
                LogService.Error(this, ex);
                return null;
            }
        }
        // ---------------------------------------------------------------------

        public async Task DownloadFileAsync(string url, string filePath)
        {
            // A new HttpClient is made for each download and disposed when the transfer ends.
            using (var client = new HttpClient())
            {
                var authData = await authService.GetAuthDataAsync();
                // With no stored auth data the method returns without requesting or writing
                // anything.
                if (authData != null)
                {
                    client.SetBearerToken(authData.AccessToken);
                }
                else
                {
                    return;
                }

                // ResponseHeadersRead completes once headers arrive, so the body is streamed into
                // the file instead of being buffered in memory first.
                using (var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
                {
                    // An error status throws before the file is touched, so no error body is saved
                    // as the picture; File.Create overwrites any existing file.
                    response.EnsureSuccessStatusCode();
                    using (var fileStream = File.Create(filePath))
                    using (var httpStream = await response.Content.ReadAsStreamAsync())
                    {
                        // CopyTo is synchronous, so it runs on a pool thread to keep the awaiting
                        // caller from blocking.
                        await Task.Run(() => httpStream.CopyTo(fileStream));
                        await fileStream.FlushAsync();
                    }
                }
            }
        }
        // ---------------------------------------------------------------------

        private void StartLog(string url, string filePath)
        {
            LogService.Info(TAG, string.Format("Start downloading file from url: {0} to {1}", url, filePath));
        }
        // ---------------------------------------------------------------------

        private void EndLog(string url, string filePath)
        {
            LogService.Info(TAG, string.Format("End of downloading file from url: {0} to {1}", url, filePath));
        }
        // ---------------------------------------------------------------------

        public static string GetFixedPicturePath(string path)
        {
            // Null or empty paths are returned unchanged.
            if (String.IsNullOrEmpty(path))
            {
                return path;
            }

            // Only the file name is kept: a path like old/root/Photos/a.jpg becomes
            // PictureFolder/a.jpg, so stored paths point at the current Photos folder whatever
            // folder they were saved under.
            string filename = Path.GetFileName(path);
            return Path.Combine(PictureFolder, filename);
        }
    }
}
