using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using Microsoft.WindowsAzure;
using Xunit;

namespace VideoConverterSite.Tests
{
    /// <summary>
    /// The site's jobs, against the site started by start.sh (http://127.0.0.1:8080/) and its blob server.
    /// </summary>
    public class JobTests
    {
        const string Site = "http://127.0.0.1:8080/";

        [Fact]
        public void PageListsTheVideosInTheContainer()
        {
            string first = Upload("list1"), second = Upload("list2");
            string page = new WebClient().DownloadString(Site);
            Assert.Contains("/videos/" + first + "<", page);
            Assert.Contains("/videos/" + second + "<", page);
        }

        // Makes a one-second video with ffmpeg under a unique name and puts it into "videos".
        static string Upload(string prefix)
        {
            string name = prefix + Guid.NewGuid().ToString("N").Substring(0, 8) + ".avi";
            string path = Path.Combine(Path.GetTempPath(), name);
            Assert.Equal(0, Ffmpeg("-f lavfi -i testsrc=duration=1:size=64x64:rate=10 -y " + path));
            new WebRole().OnStart();
            CloudStorageAccount.FromConfigurationSetting("DataConnectionString").CreateCloudBlobClient()
                .GetContainerReference("videos").GetBlobReference(name).UploadFile(path);
            File.Delete(path);
            return name;
        }

        static int Ffmpeg(string arguments)
        {
            using (var p = Process.Start(new ProcessStartInfo("ffmpeg", "-loglevel error " + arguments) { UseShellExecute = false }))
            {
                p.WaitForExit();
                return p.ExitCode;
            }
        }
    }
}
