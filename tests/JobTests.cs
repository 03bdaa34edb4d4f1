/*
 * Tests the running site over HTTP, together with the blob container it lists. Upload makes a
 * short video with ffmpeg and stores it in "videos" under a unique name. Click reads the page,
 * copies its hidden fields and posts back as one button of the row that lists that blob. Each test
 * then checks the returned page or the container. FromConfigurationSetting needs a publisher to
 * have been set, so code that reaches the container runs WebRole.OnStart first.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.WindowsAzure;
using Microsoft.WindowsAzure.ServiceRuntime;
using Microsoft.WindowsAzure.StorageClient;
using Xunit;

namespace VideoConverterSite.Tests
{
    /// <summary>
    /// The site's jobs, against the site started by start.sh (http://127.0.0.1:8080/) and its blob server.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// The site must already be listening here, since no test starts it.
        /// </summary>
        const string Site = "http://127.0.0.1:8080/";

        [Fact]
        public void RoleStartLetsStorageComeFromTheSettings()
        {
            Assert.True(new WebRole().OnStart());
            Videos().CreateIfNotExist();
        }

        [Fact]
        public void ConfigurationSettingChangesAreCancelled()
        {
            new WebRole().OnStart();
            // RaiseChanging returns whether a handler cancelled the batch. A batch holding a
            // configuration-setting change is expected to be cancelled, and one with only a plain
            // change is expected to go through.
            Assert.True(RoleEnvironment.RaiseChanging(new RoleEnvironmentChange(), new RoleEnvironmentConfigurationSettingChange()));
            Assert.False(RoleEnvironment.RaiseChanging(new RoleEnvironmentChange()));
        }

        [Fact]
        public void PageListsTheVideosInTheContainer()
        {
            string first = Upload("list1"), second = Upload("list2");
            string page = new WebClient().DownloadString(Site);
            // The trailing "<" matches the link text and the "\">" below matches the end of an
            // href, so both the shown name and the link are checked.
            Assert.Contains("/videos/" + first + "<", page);
            Assert.Contains("/videos/" + second + "<", page);
            Assert.Contains("/videos/" + first + "\">", page);
        }

        [Fact]
        public void ConvertMakesTheTypedVideoAndShowsTheReport()
        {
            // For example, "conv1a2b3c4d.avi" gives "newconv1a2b3c4d.mp4".
            string name = Upload("conv"), newName = "new" + name.Replace(".avi", ".mp4");
            string page = Click(name, "Convert", newName);
            Assert.Contains("/videos/" + newName + "<", page);
            // "Output #0" is a heading in ffmpeg's report, so finding it shows the report reached
            // the page.
            Assert.Contains("Output #0", page);
            string path = Path.Combine(Path.GetTempPath(), newName);
            Videos().GetBlobReference(newName).DownloadToFile(path);
            // Decoding into the null muxer exits with 0 only if the downloaded blob is a readable
            // video.
            Assert.Equal(0, Ffmpeg("-i " + path + " -f null -"));
            File.Delete(path);
        }

        [Fact]
        public void ConvertWithTheBoxEmptyNamesTheVideoOut()
        {
            string name = Upload("Clip");
            // Only the prefix changes case, because the Guid part is already lower-case hex, so
            // "Clip1a2b3c4d.avi" is expected as "out_clip1a2b3c4d.avi".
            Assert.Contains("/videos/out_" + name.ToLower() + "<", Click(name, "Convert"));
        }

        [Fact]
        public void DeleteRemovesTheBlob()
        {
            string name = Upload("del");
            Assert.DoesNotContain(name, Click(name, "Delete"));
            // DeleteIfExists returns false when there is nothing to delete, which confirms the
            // site removed the blob.
            Assert.False(Videos().GetBlobReference(name).DeleteIfExists());
        }

        [Fact]
        public void NameOutsideTheLocalStorageIsRefused()
        {
            string outside = Path.Combine(Path.GetTempPath(), "x.mp4");
            File.Delete(outside);
            // The refused name must bring back the error page, and nothing may be written to the
            // temporary folder or appear in the list.
            Assert.Contains("System.ArgumentException", Click(Upload("out"), "Convert", "../x.mp4"));
            Assert.False(File.Exists(outside));
            Assert.DoesNotContain("x.mp4", new WebClient().DownloadString(Site));
        }

        // Posts the page's form back as the given button of the row that lists the blob, with the
        // new file name typed in, and returns the page, or the error page, that comes back.
        static string Click(string blobName, string button, string newFileName = "")
        {
            var client = new WebClient();
            string page = client.DownloadString(Site);
            var form = new NameValueCollection { { "txtNewFileName", newFileName } };
            // Every hidden field, such as view state, goes back so the postback is accepted. The
            // pattern assumes the attribute order type, name, id, value.
            foreach (Match field in Regex.Matches(page, "type=\"hidden\" name=\"([^\"]*)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
                form[field.Groups[1].Value] = field.Groups[2].Value;
            // Splitting on "<tr" gives one chunk per table row. First throws if no row lists the
            // blob.
            string row = page.Split(new[] { "<tr" }, StringSplitOptions.None).First(r => r.Contains("/videos/" + blobName + "<"));
            // A browser posts a clicked submit button as its name with its value, so that pair is
            // added here.
            form[Regex.Match(row, "name=\"([^\"]*)\" value=\"" + button + "\"").Groups[1].Value] = button;
            try
            {
                return Encoding.UTF8.GetString(client.UploadValues(Site, form));
            }
            catch (WebException e)
            {
                // Error statuses throw WebException, and this returns the body of the error page
                // instead, which the refusal test searches.
                return new StreamReader(e.Response.GetResponseStream()).ReadToEnd();
            }
        }

        static CloudBlobContainer Videos() =>
            CloudStorageAccount.FromConfigurationSetting("DataConnectionString").CreateCloudBlobClient().GetContainerReference("videos");

        // Makes a one-second video with ffmpeg under a unique name and puts it into "videos".
        static string Upload(string prefix)
        {
            // Eight hex characters of a new Guid keep names apart, for example "del" plus 8
            // characters plus ".avi".
            string name = prefix + Guid.NewGuid().ToString("N").Substring(0, 8) + ".avi";
            string path = Path.Combine(Path.GetTempPath(), name);
            // This renders a 64x64 test pattern for one second at 10 frames a second, and -y
            // overwrites any file already at that path.
            Assert.Equal(0, Ffmpeg("-f lavfi -i testsrc=duration=1:size=64x64:rate=10 -y " + path));
            new WebRole().OnStart();
            Videos().GetBlobReference(name).UploadFile(path);
            File.Delete(path);
            return name;
        }

        static int Ffmpeg(string arguments)
        {
            // ffmpeg is found on the PATH, and "-loglevel error" limits its output to errors.
            using (var p = Process.Start(new ProcessStartInfo("ffmpeg", "-loglevel error " + arguments) { UseShellExecute = false }))
            {
                p.WaitForExit();
                return p.ExitCode;
            }
        }
    }
}
