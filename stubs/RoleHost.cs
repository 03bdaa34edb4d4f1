// Stand-in for the Azure role host's API (ServiceRuntime, Diagnostics): settings come from the
// appSettings of the process's config file, local resources are folders under the temporary folder.
using System;
using System.ComponentModel;
using System.Configuration;
using System.IO;

namespace Microsoft.WindowsAzure.ServiceRuntime
{
    public abstract class RoleEntryPoint
    {
        public virtual bool OnStart() => true;
    }

    public class LocalResource
    {
        public string RootPath { get; internal set; }
    }

    public class RoleEnvironmentChange { }

    public class RoleEnvironmentConfigurationSettingChange : RoleEnvironmentChange { }

    public class RoleEnvironmentChangingEventArgs : CancelEventArgs
    {
        public RoleEnvironmentChange[] Changes { get; internal set; }
    }

    public static class RoleEnvironment
    {
        public static event EventHandler<RoleEnvironmentChangingEventArgs> Changing;

        public static string GetConfigurationSettingValue(string name) => ConfigurationManager.AppSettings[name];

        public static LocalResource GetLocalResource(string name)
        {
            string root = Path.Combine(Path.GetTempPath(), name) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(root);
            return new LocalResource { RootPath = root };
        }

        // What the host does before applying changes: tells whether a handler cancelled them.
        public static bool RaiseChanging(params RoleEnvironmentChange[] changes)
        {
            var e = new RoleEnvironmentChangingEventArgs { Changes = changes };
            Changing?.Invoke(null, e);
            return e.Cancel;
        }
    }
}

namespace Microsoft.WindowsAzure.Diagnostics
{
    public class DiagnosticMonitor
    {
        public static DiagnosticMonitor Start(string diagnosticsConnectionStringSettingName) => new DiagnosticMonitor();
    }
}
