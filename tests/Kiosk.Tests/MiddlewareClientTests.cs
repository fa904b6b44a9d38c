using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using KioskMiddleware.Database;
using KioskMiddleware.Webservice.Client;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace KioskTests
{
    /// <summary>
    /// The stand-in services (stubs/KioskServices) the tests share, and KioskWebServiceClient's
    /// refusal without a kiosk name (the middleware worker itself runs in KioskClassesTests).
    /// </summary>
    public class MiddlewareClientTests : IDisposable
    {
        /// <summary>
        /// The stand-in services on a free loopback port with their state in a new file: the
        /// stand-in's default state, changed by setup when given. Stop and Start again keep the state.
        /// </summary>
        public sealed class StandIn : IDisposable
        {
            private readonly string dir = Directory.CreateTempSubdirectory("kiosk-services").FullName;
            private WebApplication app;
            public readonly int Port;
            public readonly string StatePath;

            public StandIn(Action<KioskServices.State> setup = null)
            {
                StatePath = Path.Combine(dir, "state.json");
                var state = KioskServices.Store.DefaultState();
                setup?.Invoke(state);
                File.WriteAllText(StatePath, JsonSerializer.Serialize(state));
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                Port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                Start();
            }

            public string Url(string path) => $"http://127.0.0.1:{Port}/{path}";
            public JsonElement State => JsonDocument.Parse(File.ReadAllText(StatePath)).RootElement;
            public void Start() => app = KioskServices.Program.Start(Port, StatePath);

            public void Stop()
            {
                app?.StopAsync().Wait();
                app?.DisposeAsync().AsTask().Wait();
                app = null;
            }

            public void Dispose()
            {
                Stop();
                Directory.Delete(dir, true);
            }
        }

        private readonly StandIn services = new StandIn();

        public void Dispose()
        {
            services.Dispose();
        }

        [Fact]
        public void MissingKioskNameFailsWithoutARequest()
        {
            var client = new KioskWebServiceClient(services.Url("middleware/"), "kiosk@example.com", "kiosk-pass");
            Assert.False(client.PostSales(string.Empty, new List<Sale>()));
            Assert.False(client.Heartbeat(new KioskMiddleware.Database.Kiosk()));
            Assert.Empty(services.State.GetProperty("Middleware").GetProperty("AccessTokens").EnumerateArray());
        }
    }
}
