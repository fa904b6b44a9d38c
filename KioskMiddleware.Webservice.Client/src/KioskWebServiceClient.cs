/*
 * Wraps a token-protected kiosk web service in blocking calls that fetch products, post sales,
 * cash collections and heartbeats, and ping the server. Each call first asks GetClientRequest for
 * a request, which also creates the shared HttpClient on first use. It then gets a fresh
 * password-grant bearer token through GetToken, except for Ping, which sends no token. Each call
 * sends and waits on the task synchronously. Any exception is logged as a warning and turned into
 * false or an empty product list, so callers never see it.
 */
using KioskMiddleware.Database;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace KioskMiddleware.Webservice.Client
{
    public class KioskWebServiceClient
    {
        /// <summary>
        /// Sent with every token request; the parameterless constructor leaves these null, so
        /// tokens are requested with no credentials.
        /// </summary>
        private string username;
        private string password;
        /// <summary>
        /// Created lazily by GetClientRequest and reused by every later call; methods read this
        /// field only after calling GetClientRequest.
        /// </summary>
        private HttpClient client;
        private string uri = "https://localhost:44301/";

        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        public KioskWebServiceClient(){}

        public KioskWebServiceClient(string uri, string username, string password)
        {
            this.uri = uri;
            this.username = username;
            this.password = password;
        }

        /// <summary>
        /// Besides building the request, this makes sure the client field exists, which is why
        /// callers call it before passing client to GetToken or SendAsync.
        /// </summary>
        public HttpRequestMessage GetClientRequest(HttpMethod method, string action) 
        {
            if (client == null)
            {
                client = new HttpClient(new HttpClientHandler() 
                {
                    AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
                });
            }

            return new HttpRequestMessage(method, new Uri(uri + action));
        }

        /// <summary>
        /// Posts a form-encoded password grant to connect/token and returns the access_token field
        /// of the JSON reply.
        /// </summary>
        public string GetToken(HttpClient client, string username, string password) 
        {
            var requestMessage = new HttpRequestMessage(HttpMethod.Post, uri + "connect/token");
            requestMessage.Content = new FormUrlEncodedContent(new Dictionary<string, string> 
            {
                ["grant_type"] = "password",
                ["username"] = username,
                ["password"] = password
            });

            Task<HttpResponseMessage> task;
            task = client.SendAsync(requestMessage, HttpCompletionOption.ResponseContentRead);
            task.Wait();
            var response =  task.Result;
            // A non-success status throws here, before the body is parsed.
            response.EnsureSuccessStatusCode();

            var tokenTask = response.Content.ReadAsStringAsync();
            tokenTask.Wait();
            JObject token = JObject.Parse(tokenTask.Result);

            // A success status can still carry an error field in the body, which is turned into an
            // exception.
            if (token["error"] != null)
            {
                throw new InvalidOperationException("An error occurred while retrieving an access token.");
            }

            return (string)token["access_token"];
        }

        /// <summary>
        /// Asks for all products when kioskName is null or empty, or for one kiosk's products
        /// otherwise. For example, "K1" gives api/products/K1.
        /// </summary>
        public List<Product> GetProducts(string kioskName = null)
        {
            // Set before the try so that a failed token, request or parse returns this empty list
            // instead of throwing.
            List<Product> products = new List<Product>();
            try
            {
                string action = string.IsNullOrEmpty(kioskName) ? "api/products" : "api/products/" + kioskName;
                HttpRequestMessage requestMessage = GetClientRequest(HttpMethod.Get, action);
                // A new token is requested for every call, so each product fetch makes two round
                // trips.
                requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", GetToken(client, username, password));

                Task<HttpResponseMessage> task;
                task = client.SendAsync(requestMessage, HttpCompletionOption.ResponseContentRead);
                task.Wait();
                var response = task.Result;
                response.EnsureSuccessStatusCode();

                var productsTask = response.Content.ReadAsStringAsync();
                productsTask.Wait();
                products = JsonConvert.DeserializeObject<List<Product>>(productsTask.Result);
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "An unhandled exception has occurred");
            }
            return products;
        }

        /// <summary>
        /// Reports whether the service answers api/ping without a token.
        /// </summary>
        public bool Ping()
        {
            try
            {
                HttpRequestMessage requestMessage = GetClientRequest(HttpMethod.Get, "api/ping");

                Task<HttpResponseMessage> task;
                task = client.SendAsync(requestMessage, HttpCompletionOption.ResponseContentRead);
                task.Wait();
                var response =  task.Result;
                response.EnsureSuccessStatusCode();

                var responseTask = response.Content.ReadAsStringAsync();
                responseTask.Wait();
                // The body must be exactly PONG, ignoring case. Surrounding quotes or whitespace
                // give false.
                if (string.Equals(responseTask.Result, "PONG", StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "An unhandled exception has occurred");
            }
            return false;
        }

        /// <summary>
        /// Posts the sales as a JSON array to api/sales/{kioskName}. It returns true only when the
        /// server answers with a success status.
        /// </summary>
        public bool PostSales(string kioskName, List<Sale> sales)
        {
            try
            {
                // A null or empty kiosk name returns false without touching the network.
                if (string.IsNullOrEmpty(kioskName))
                {
                    return false;
                }
                HttpRequestMessage requestMessage = GetClientRequest(HttpMethod.Post, "api/sales/" + kioskName);
                requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", GetToken(client, username, password));

                string salesJson = JsonConvert.SerializeObject(sales);

                requestMessage.Content = new StringContent(salesJson, Encoding.UTF8, "application/json");

                Task<HttpResponseMessage> task;
                task = client.SendAsync(requestMessage, HttpCompletionOption.ResponseContentRead);
                task.Wait();
                // Only the status is checked; the response body is never read.
                task.Result.EnsureSuccessStatusCode();

                return true;
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "An unhandled exception has occurred");
            }
            return false;
        }

        /// <summary>
        /// Works the same way as PostSales, but sends the collections to api/cash/{kioskName}.
        /// </summary>
        public bool PostCashCollection(string kioskName, List<Collection> collections)
        {
            try
            {
                if (string.IsNullOrEmpty(kioskName))
                {
                    return false;
                }

                HttpRequestMessage requestMessage = GetClientRequest(HttpMethod.Post, "api/cash/" + kioskName);
                requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", GetToken(client, username, password));

                string cashJson = JsonConvert.SerializeObject(collections);

                requestMessage.Content = new StringContent(cashJson, Encoding.UTF8, "application/json");

                Task<HttpResponseMessage> task;
                task = client.SendAsync(requestMessage, HttpCompletionOption.ResponseContentRead);
                task.Wait();
                task.Result.EnsureSuccessStatusCode();

                return true;
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "An unhandled exception has occurred");
            }
            return false;
        }

        /// <summary>
        /// Posts the whole serialized kiosk to api/heartbeat. The kiosk name is only checked, not
        /// put in the path.
        /// </summary>
        public bool Heartbeat(Kiosk kiosk)
        {
            try
            {
                // A null kiosk throws here. The catch logs it and the method returns false.
                if (string.IsNullOrEmpty(kiosk.Name))
                {
                    return false;
                }

                HttpRequestMessage requestMessage = GetClientRequest(HttpMethod.Post, "api/heartbeat");
                requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", GetToken(client, username, password));

                string kioskJson = JsonConvert.SerializeObject(kiosk);

                requestMessage.Content = new StringContent(kioskJson, Encoding.UTF8, "application/json");

                Task<HttpResponseMessage> task;
                task = client.SendAsync(requestMessage, HttpCompletionOption.ResponseContentRead);
                task.Wait();
                task.Result.EnsureSuccessStatusCode();

                return true;
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "An unhandled exception has occurred");
            }
            // Reached only when the try block threw, since every path through it returns.
            return false;
        }
    }
}
