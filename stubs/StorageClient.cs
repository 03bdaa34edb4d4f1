// Stand-in for the old storage client API (Microsoft.WindowsAzure.StorageClient): the members that
// the site calls, handing on to WindowsAzure.Storage 9.3.3.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.WindowsAzure.StorageClient;
using Blob = Microsoft.WindowsAzure.Storage.Blob;

namespace Microsoft.WindowsAzure
{
    public class CloudStorageAccount
    {
        static Action<string, Func<string, bool>> publisher;
        Storage.CloudStorageAccount account;

        public static void SetConfigurationSettingPublisher(Action<string, Func<string, bool>> configurationSettingPublisher)
        {
            publisher = configurationSettingPublisher;
        }

        public static CloudStorageAccount FromConfigurationSetting(string settingName)
        {
            string value = null;
            // If no publisher has been set, this stub throws a NullReferenceException, where the
            // old storage client threw an InvalidOperationException asking for
            // SetConfigurationSettingPublisher to be called first.
            publisher(settingName, v => { value = v; return true; });
            return new CloudStorageAccount { account = Storage.CloudStorageAccount.Parse(value) };
        }

        public CloudBlobClient CreateCloudBlobClient() => new CloudBlobClient(account.CreateCloudBlobClient());
    }
}

namespace Microsoft.WindowsAzure.StorageClient
{
    public class CloudBlobClient
    {
        readonly Blob.CloudBlobClient client;

        internal CloudBlobClient(Blob.CloudBlobClient client) { this.client = client; }

        public CloudBlobContainer GetContainerReference(string containerName) =>
            new CloudBlobContainer(client.GetContainerReference(containerName));
    }

    public class CloudBlobContainer
    {
        readonly Blob.CloudBlobContainer container;

        internal CloudBlobContainer(Blob.CloudBlobContainer container) { this.container = container; }

        public bool CreateIfNotExist() => container.CreateIfNotExists();

        // Each item has the blob's Uri, which the grid binds.
        public IEnumerable<Blob.IListBlobItem> ListBlobs() => container.ListBlobs();

        public CloudBlob GetBlobReference(string blobName) => new CloudBlob(container.GetBlockBlobReference(blobName));
    }

    public class CloudBlob
    {
        readonly Blob.CloudBlockBlob blob;

        internal CloudBlob(Blob.CloudBlockBlob blob) { this.blob = blob; }

        public bool DeleteIfExists() => blob.DeleteIfExists();

        public void DownloadToFile(string fileName) => blob.DownloadToFile(fileName, FileMode.Create);

        public void UploadFile(string fileName) => blob.UploadFromFile(fileName);
    }
}
