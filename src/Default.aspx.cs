/*
 * Lists the blobs of one storage container in a grid and, from a row command, either deletes a
 * blob or converts it with a bundled ffmpeg executable. Conversion downloads the blob into the
 * role's local storage, runs ffmpeg on the local copy, uploads the result under a lowercased name
 * only when ffmpeg exits with 0, and then deletes both local files. ffmpeg's console output builds
 * up in outputSB during the request. The row handler copies that text to litResults after
 * rebinding the grid.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.WindowsAzure;
using Microsoft.WindowsAzure.Diagnostics;
using Microsoft.WindowsAzure.ServiceRuntime;
using Microsoft.WindowsAzure.StorageClient;

namespace VideoConverterSite
{
    public partial class _Default : System.Web.UI.Page
    {
        /// <summary>
        /// ASP.NET creates a new page object for each request, so these fields are set up again on
        /// every request. The local resource is where downloaded inputs and converted outputs are
        /// staged.
        /// </summary>
        LocalResource localDisk = RoleEnvironment.GetLocalResource("videos");
        CloudBlobClient blobClient = CloudStorageAccount.FromConfigurationSetting("DataConnectionString").CreateCloudBlobClient();
        private string _containerName = "videos";

        /// <summary>
        /// The process event handlers append ffmpeg's stdout and stderr lines here while it runs.
        /// </summary>
        StringBuilder outputSB = new StringBuilder();

        protected void Page_Load(object sender, EventArgs e)
        {
            // The container is ensured and the grid bound only on the first load; on postbacks the
            // row handler rebinds after it acts.
            if (!IsPostBack)
            {
                blobClient.GetContainerReference(_containerName).CreateIfNotExist();
                BindGrid();
            }
        }

        private void BindGrid()
        {
            gvContainers.DataSource = blobClient.GetContainerReference(_containerName).ListBlobs();
            gvContainers.DataBind();
        }
        protected void gvContainers_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            string blobUri = e.CommandArgument.ToString();
            string blobFilename = blobUri.Substring(blobUri.LastIndexOf('/') + 1);

            if (e.CommandName == "Convert")
            {
                //get the new file name from top of page
                string newFileName = txtNewFileName.Text;
                // With an empty box, "clip.avi" becomes "out_clip.avi".
                if (newFileName.Length == 0)
                    //if empty use original name in new file name
                    newFileName = "out_" + blobFilename;

                //convert the video
                ConvertVideoFromBlob(_containerName, blobFilename, newFileName);

            }
            else if (e.CommandName == "Delete")
            {
                //delete the file
                blobClient.GetContainerReference(_containerName).GetBlobReference(blobFilename).DeleteIfExists();
            }

            //update the grid
            BindGrid();

            //show the results output
            litResults.Text = outputSB.ToString();
            // Cleared after copying to the literal, so the output appears only once.
            outputSB = new StringBuilder();
        }

        /// <summary>
        /// A "Delete" command also raises this event; the blob itself is removed in
        /// gvContainers_RowCommand.
        /// </summary>
        protected void gvContainers_RowDeleting(object sender, GridViewDeleteEventArgs e)
        {

        }
        public void ConvertVideoFromBlob(string _containerName,string _inputName,string _outputName)
        {
            // The input is read under the name that the row gives; the output name is lowercased,
            // so the blob written may differ in case from the name typed.
            string inputFilename = _inputName;
            string outputFilename = _outputName.ToLower();

            //use blob container for the _containerName
            CloudBlobContainer videoContainer = blobClient.GetContainerReference(_containerName);
            videoContainer.CreateIfNotExist();

            // Both names pass through GetLocalPath, which throws for a name such as "..\x" that
            // would resolve outside the storage folder.
            string localInputPath = GetLocalPath(inputFilename);
            string localOutputPath = GetLocalPath(outputFilename);

            //download file
            CloudBlob inputBlob = videoContainer.GetBlobReference(inputFilename);
            inputBlob.DownloadToFile(localInputPath);

            //convert the video; a failed conversion uploads nothing and the page shows its report
            if (ConvertVideo(localInputPath, localOutputPath) == 0)
            {
                //upload the new video
                CloudBlob outputBlob = videoContainer.GetBlobReference(outputFilename);
                outputBlob.UploadFile(localOutputPath);
            }

            //delete local storage
            System.IO.File.Delete(localInputPath);
            // File.Delete does not throw when the file is absent, as happens when ffmpeg fails
            // before writing its output.
            System.IO.File.Delete(localOutputPath);
        }

        private string GetLocalPath(string fileName)
        {
            string root = System.IO.Path.GetFullPath(localDisk.RootPath);
            string fullPath = System.IO.Path.GetFullPath(localDisk.RootPath + fileName);
            // The trailing separator is added so that a sibling folder such as "videos2" cannot
            // pass the prefix check for "videos".
            if (!root.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                root += System.IO.Path.DirectorySeparatorChar;
            if (!fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("File name must refer to a file inside the local storage folder.", "fileName");
            return fullPath;
        }

        protected int ConvertVideo(string localInputFilename, string localOutputFilename)
        {
            // Quotes are removed so a path cannot close its quoted argument. -y lets ffmpeg
            // overwrite an existing output without prompting.
            string cmdArgs = string.Format("-i \"{0}\" -y \"{1}\"", 
                                           localInputFilename.Replace("\"", ""), 
                                           localOutputFilename.Replace("\"", ""));
            
            return ExecuteCommand(@"ffmpeg\ffmpeg.exe", cmdArgs);
        }

        protected int ExecuteCommand(string cmdPath, string arguments)
        {
            using (Process p = new Process())
            {
                ProcessStartInfo psi = p.StartInfo;
                // Redirecting output requires UseShellExecute to be false.
                psi.UseShellExecute = false;
                psi.CreateNoWindow = true;


                psi.FileName = Server.MapPath(cmdPath);

                psi.Arguments = arguments;
                psi.WorkingDirectory = System.IO.Path.GetDirectoryName(psi.FileName);
                psi.RedirectStandardError = true;
                psi.RedirectStandardOutput = true;
                // At the end of a stream e.Data is null, which appends an empty line.
                p.OutputDataReceived += (sender, e) => outputSB.AppendLine(e.Data);
                p.ErrorDataReceived += (sender, e) => outputSB.AppendLine(e.Data);

                p.Start();

                // Asynchronously read the standard output of the spawned process. 
                // This raises OutputDataReceived events for each line of output.
                p.BeginErrorReadLine();
                p.BeginOutputReadLine();

                // WaitForExit with no timeout blocks the request until ffmpeg ends and its
                // redirected output has been read.
                p.WaitForExit();

                // ConvertVideoFromBlob treats 0 as success.
                return p.ExitCode;
            }

        }

        protected void gvContainers_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            // Header and footer rows are skipped. Each data row's link gets the blob's absolute
            // URI.
            if (e.Row != null && e.Row.RowType == DataControlRowType.DataRow)
            {
                ((HyperLink)(e.Row.FindControl("lnkUrl"))).NavigateUrl = (string)DataBinder.Eval(e.Row.DataItem, "Uri.AbsoluteUri");
            }
        }
    }
}
