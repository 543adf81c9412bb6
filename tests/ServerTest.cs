/*
 * Gives each test its own port, server, settings file, host and order, because xUnit creates a new
 * instance for every test and calls Dispose afterwards. Field initializers run before the
 * constructor body, so Port is chosen first and Url is valid when the server starts. The
 * constructor writes the settings before the configuration service is created from them.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using Plugin.App.Models.Configs;
using Plugin.Sdk.Services;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Stubs.Server;

namespace Tests
{
    /// <summary>
    /// Each test gets its own stand-in server on a free port, a copy of the shipped settings
    /// pointing at it, and a host with one order.
    /// </summary>
    public abstract class ServerTest : IDisposable
    {
        protected readonly int Port = FreePort();
        /// <summary>
        /// GetTempFileName creates an empty file, which WriteSettings overwrites.
        /// </summary>
        protected readonly string SettingsPath = Path.GetTempFileName();
        protected readonly FrontHost Host = new FrontHost();
        protected readonly Order Order = new Order();
        protected readonly RemoteConfigurationService<SailPlayPluginConfig> ConfigService;
        /// <summary>
        /// Not readonly, because tests dispose or replace the server while running.
        /// </summary>
        protected StubServer Server;

        protected ServerTest()
        {
            Server = StartServer();
            WriteSettings(settings => { });
            ConfigService = new RemoteConfigurationService<SailPlayPluginConfig>(SettingsPath);
        }

        protected string Url => "http://127.0.0.1:" + Port;

        protected StubServer StartServer() =>
            new StubServer(Url + "/", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json"));

        /// <summary>
        /// Always starts from the shipped sailplay.json, so earlier changes are lost. The change
        /// runs after the URLs are set, so it can override them.
        /// </summary>
        protected void WriteSettings(Action<JObject> change)
        {
            var settings = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sailplay.json")));
            settings["SailPlay"]["Server"] = Url;
            settings["CertificatesConfig"]["Server"] = Url;
            change(settings);
            File.WriteAllText(SettingsPath, settings.ToString());
        }

        public void Dispose()
        {
            // Disposes the configuration service before deleting the file it was created from.
            ConfigService.Dispose();
            Server.Dispose();
            File.Delete(SettingsPath);
        }

        private static int FreePort()
        {
            // Port 0 lets the operating system choose a free port, and stopping the listener
            // releases it for the server.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
