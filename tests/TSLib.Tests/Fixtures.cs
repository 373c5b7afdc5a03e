using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Web.Script.Serialization;
using Xunit;

namespace TSLib.Tests
{
    /// <summary>
    /// Starts stubs/server.py on a free loopback port with a temporary state file and sends every
    /// web request through it, as http_proxy does for a program; stops it at the end.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        public readonly string StateFile = Path.Combine(Path.GetTempPath(), "tslib-state-" + Guid.NewGuid() + ".json");
        private readonly Process server;

        public ServerFixture()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            server = Process.Start(new ProcessStartInfo("python3", "server.py " + port + " \"" + StateFile + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
            });
            server.StandardOutput.ReadLine();
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
        }

        public Dictionary<string, object> State
        {
            get { return (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(File.ReadAllText(StateFile)); }
        }

        public void Dispose()
        {
            server.Kill();
            File.Delete(StateFile);
        }
    }

    [CollectionDefinition("ApplicationData")]
    public class ApplicationDataCollection : ICollectionFixture<ServerFixture>
    {
    }

    /// <summary>
    /// Points ApplicationData (XDG_CONFIG_HOME) at a new temporary folder for each test.
    /// </summary>
    public abstract class ApplicationDataTest : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "tslib-" + Guid.NewGuid());

        protected ApplicationDataTest()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
        }

        public void Dispose()
        {
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
