// Stand-in for the FSLib.App.SimpleUpdater library, which no registry here serves: it does the real
// version check against the update servers and installs nothing.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using FSLib.App.SimpleUpdater.Defination;

namespace FSLib.App.SimpleUpdater
{
    public class Updater
    {
        private readonly UpdateServerInfo[] servers;
        private readonly Version currentVersion;

        private Updater(UpdateServerInfo[] servers, Version currentVersion)
        {
            this.servers = servers;
            this.currentVersion = currentVersion;
        }

        public UpdateContext Context { get; } = new UpdateContext();
        public event EventHandler UpdatesFound;
        public event EventHandler NoUpdatesFound;
        public event EventHandler Error;

        /// <summary>The client is the assembly that calls this; its version is the one checked.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Updater CreateUpdaterInstance(UpdateServerInfo[] servers)
        {
            return new Updater(servers, Assembly.GetCallingAssembly().GetName().Version);
        }

        /// <summary>
        /// Asks each server in turn, off the caller's thread, for its update file, and raises the
        /// result on the caller's thread: Error when no server gives a readable file.
        /// </summary>
        public void BeginCheckUpdateInProcess()
        {
            var caller = SynchronizationContext.Current ?? new SynchronizationContext();
            Task.Run(() =>
            {
                var result = Error;
                foreach (var server in servers)
                {
                    try
                    {
                        var file = XDocument.Load(string.Format(server.Url, server.FileName));
                        var version = new Version(file.Descendants("AppVersion").First().Value);
                        result = version > currentVersion ? UpdatesFound : NoUpdatesFound;
                        break;
                    }
                    catch (Exception)
                    {
                        // Unreachable or unreadable: the next server is asked.
                    }
                }
                caller.Post(_ => result?.Invoke(this, EventArgs.Empty), null);
            });
        }
    }

    public class UpdateContext
    {
        public bool EnableEmbedDialog { get; set; }
    }
}

namespace FSLib.App.SimpleUpdater.Defination
{
    public class UpdateServerInfo
    {
        public UpdateServerInfo(string url, string fileName)
        {
            Url = url;
            FileName = fileName;
        }

        public string Url { get; }
        public string FileName { get; }
    }
}
