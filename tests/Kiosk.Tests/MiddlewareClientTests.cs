using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using KioskMiddleware.Database;
using KioskMiddleware.Webservice.Client;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace Kiosk.Tests
{
    /// <summary>
    /// The middleware job (heartbeat, products, sales, cash) through KioskWebServiceClient against
    /// the stand-in services (stubs/KioskServices) on a free loopback port.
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

        private KioskWebServiceClient Client(string password = "kiosk-pass")
        {
            return new KioskWebServiceClient(services.Url("middleware/"), "kiosk@example.com", password);
        }

        [Fact]
        public void ClientGetsProductsAndPostsSalesCashAndHeartbeat()
        {
            var client = Client();
            Assert.True(client.Ping());

            List<Product> products = client.GetProducts("KIOSK1");
            Assert.Equal(new[] { "Cola 12oz", "Chips" }, products.Select(p => p.Name));
            Assert.Equal(1.25m, products[0].Price);
            Assert.Equal("049000000443", products[0].Barcodes.Single().Barcode);

            var sale = new Sale { TransactionId = "1700000001", TransactionDate = DateTime.UtcNow, Fee = 0.5m, SaleItems = new List<SaleItem>() };
            Assert.True(client.PostSales("KIOSK1", new List<Sale> { sale }));
            var collection = new Collection { CollectionDate = DateTime.UtcNow, Denomination = 5m, Quantity = 3 };
            Assert.True(client.PostCashCollection("KIOSK1", new List<Collection> { collection }));
            Assert.True(client.Heartbeat(new KioskMiddleware.Database.Kiosk { Name = "KIOSK1", SerialNumber = "K3MT1" }));

            JsonElement middleware = services.State.GetProperty("Middleware");
            Assert.Equal("1700000001", middleware.GetProperty("Sales").GetProperty("KIOSK1")[0].GetProperty("TransactionId").GetString());
            Assert.Equal(3, middleware.GetProperty("Cash").GetProperty("KIOSK1")[0].GetProperty("Quantity").GetInt32());
            Assert.Equal("K3MT1", middleware.GetProperty("Heartbeats")[0].GetProperty("SerialNumber").GetString());
        }

        [Fact]
        public void WrongPasswordGetsNoTokenAndTheCallsFail()
        {
            var client = Client("wrong");
            Assert.Empty(client.GetProducts("KIOSK1"));
            Assert.False(client.PostSales("KIOSK1", new List<Sale> { new Sale { TransactionId = "1" } }));
            Assert.False(client.PostCashCollection("KIOSK1", new List<Collection> { new Collection() }));
            Assert.False(client.Heartbeat(new KioskMiddleware.Database.Kiosk { Name = "KIOSK1" }));

            JsonElement middleware = services.State.GetProperty("Middleware");
            Assert.Empty(middleware.GetProperty("Sales").EnumerateObject());
            Assert.Empty(middleware.GetProperty("Heartbeats").EnumerateArray());
        }

        [Fact]
        public void MissingKioskNameFailsWithoutARequest()
        {
            var client = Client();
            Assert.False(client.PostSales(string.Empty, new List<Sale>()));
            Assert.False(client.Heartbeat(new KioskMiddleware.Database.Kiosk()));
            Assert.Empty(services.State.GetProperty("Middleware").GetProperty("AccessTokens").EnumerateArray());
        }
    }
}
