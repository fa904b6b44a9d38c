// Stand-in for the kiosk's four outside servers, which cannot be had here. One program on loopback,
// each service under its own path, all state kept in one JSON file:
//   /ec2              the card-payment SOAP 1.2 service (ec2PortType in Talmemex): the
//                     operations USATCreditHandler calls
//   /ps               the loyalty SOAP 1.1 service (psPortType in KioskUI/src/USATMoreCardAPI):
//                     getUser, createUserWithMobile, registerAnotherCard
//   /middleware/      the kiosk middleware REST API that KioskWebServiceClient calls
//   /email/messages   the e-mail API that the kiosk's Emailer posts to
// The kiosk reaches each through the EndpointURL of its tblServiceCredentials row (Financial_Login,
// Loyalty_Login, Kiosk_Middleware, Email_service).
//
// Start: dotnet run --project stubs/KioskServices -- <port> [state.json]
// (state.json defaults to kiosk-services.json beside the program; a missing file is created with a
// few accounts, cards, a loyalty user, a kiosk and its products, see DefaultState).
//
// Payment rules: username/password must match an account; transaction ids must increase per device
// serial, else the reply says "... than the previous one !<last>." (what fixTransID reads); an
// authorisation holds the amount on the card, batch "S" settles it (the balance drops), "C"
// releases it; a card is a loyalty card when its number starts with one of LoyaltyPrefixes; card
// data is the hex of the ASCII track 2 the card-reader stand-in gives (plain track text works too);
// processUpdates hands out an account's pending NewUsername/NewPassword once and applies it.
// Return codes as the handler reads them: 0 failed (credentials), 1 ok, 2 approved, 3 declined,
// 5 nothing done.
//
// E-mail: POST /email/messages with basic auth (the Email_service username and password) and a
// JSON body {"From": "...", "To": "...", "Subject": "...", "Body": "..."}; 200 {"id": n} when kept,
// 401 on wrong credentials, 400 without To. Messages are kept in the state file (Email.Messages).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using static KioskServices.Reply;

namespace KioskServices
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string path = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "kiosk-services.json");
            Start(int.Parse(args[0]), path).WaitForShutdown();
        }

        /// <summary>Starts the services on 127.0.0.1:port with the state in statePath.</summary>
        public static WebApplication Start(int port, string statePath)
        {
            var store = new Store(statePath);
            var builder = WebApplication.CreateBuilder();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.ConfigureKestrel(o => o.Listen(IPAddress.Loopback, port));
            var app = builder.Build();
            var payment = new Payment(store);
            var loyalty = new Loyalty(store);
            app.MapPost("/ec2", ctx => Soap.Handle(ctx, payment.Operations));
            app.MapPost("/ps", ctx => Soap.Handle(ctx, loyalty.Operations));
            new Middleware(store).Map(app);
            app.MapPost("/email/messages", ctx => Mail.Post(ctx, store));
            app.Start();
            return app;
        }
    }

    #region State
    public class State
    {
        public List<Account> Accounts { get; set; } = new List<Account>();
        public Dictionary<string, long> LastTranIds { get; set; } = new Dictionary<string, long>();
        public List<string> LoyaltyPrefixes { get; set; } = new List<string>();
        public string LoyaltyCardType { get; set; } = "MORE Prepaid";
        public List<Card> Cards { get; set; } = new List<Card>();
        public List<Tran> Transactions { get; set; } = new List<Tran>();
        public List<Token> Tokens { get; set; } = new List<Token>();
        public List<LoyaltyUser> LoyaltyUsers { get; set; } = new List<LoyaltyUser>();
        public MiddlewareState Middleware { get; set; } = new MiddlewareState();
        public MailState Email { get; set; } = new MailState();
    }

    public class Account
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string NewUsername { get; set; }
        public string NewPassword { get; set; }
    }

    public class Card
    {
        public string Number { get; set; }
        public long CardId { get; set; }
        public long ConsumerId { get; set; }
        public string Brand { get; set; }
        /// <summary>Cents: the loyalty balance, or the credit left on a credit card.</summary>
        public long Balance { get; set; }
        public string SecurityCode { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
    }

    /// <summary>An authorisation or refill: Status held, settled, cancelled, declined or replenished.</summary>
    public class Tran
    {
        public string Serial { get; set; }
        public long TranId { get; set; }
        public string CardNumber { get; set; }
        public long Amount { get; set; }
        public string Status { get; set; }
        public string Attributes { get; set; }
    }

    public class Token
    {
        public string Hex { get; set; }
        public string CardNumber { get; set; }
    }

    public class LoyaltyUser
    {
        public string Login { get; set; }
        public string Password { get; set; }
        public long ConsumerId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Mobile { get; set; }
    }

    public class MiddlewareState
    {
        public List<Account> Users { get; set; } = new List<Account>();
        public List<string> AccessTokens { get; set; } = new List<string>();
        public List<KioskEntry> Kiosks { get; set; } = new List<KioskEntry>();
        public JsonArray Products { get; set; } = new JsonArray();
        public Dictionary<string, List<JsonNode>> Sales { get; set; } = new Dictionary<string, List<JsonNode>>();
        public Dictionary<string, List<JsonNode>> Cash { get; set; } = new Dictionary<string, List<JsonNode>>();
        public List<JsonNode> Heartbeats { get; set; } = new List<JsonNode>();
    }

    public class KioskEntry
    {
        public string Name { get; set; }
        public int CatalogId { get; set; }
    }

    public class MailState
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public List<JsonNode> Messages { get; set; } = new List<JsonNode>();
    }

    /// <summary>The state and its file: every change is written at once (to a temporary file, then moved).</summary>
    public class Store
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { WriteIndented = true, PropertyNameCaseInsensitive = true };
        private readonly string path;
        public State State { get; }

        public Store(string path)
        {
            this.path = Path.GetFullPath(path);
            if (File.Exists(this.path))
            {
                State = JsonSerializer.Deserialize<State>(File.ReadAllText(this.path), Options);
            }
            else
            {
                State = DefaultState();
                Save();
            }
        }

        public T Locked<T>(Func<State, T> work)
        {
            lock (this)
            {
                T result = work(State);
                Save();
                return result;
            }
        }

        private void Save()
        {
            string temp = path + ".tmp";
            File.WriteAllText(temp, JsonSerializer.Serialize(State, Options));
            File.Move(temp, path, true);
        }

        public static State DefaultState()
        {
            var s = new State();
            s.Accounts.Add(new Account { Username = "kiosk", Password = "kiosk-pass" });
            s.LoyaltyPrefixes.Add("639621");
            s.Cards.Add(new Card { Number = "4111111111111111", CardId = 2001, Brand = "VISA", Balance = 100000 });
            s.Cards.Add(new Card { Number = "4000000000000002", CardId = 2002, Brand = "VISA", Balance = 0 });
            s.Cards.Add(new Card { Number = "6396210000000001", CardId = 1001, ConsumerId = 501, Balance = 2500, SecurityCode = "123", FirstName = "Dana", LastName = "Demo", Email = "dana@example.com" });
            s.Cards.Add(new Card { Number = "6396210000000002", CardId = 1002, Balance = 0, SecurityCode = "456" });
            s.LoyaltyUsers.Add(new LoyaltyUser { Login = "dana@example.com", Password = "secret", ConsumerId = 501, FirstName = "Dana", LastName = "Demo", Email = "dana@example.com" });
            s.Middleware.Users.Add(new Account { Username = "kiosk@example.com", Password = "kiosk-pass" });
            s.Middleware.Kiosks.Add(new KioskEntry { Name = "KIOSK1", CatalogId = 1 });
            s.Middleware.Products = JsonNode.Parse(@"[
  {""Id"":1,""Code"":""100"",""Name"":""Cola 12oz"",""Selection"":""A1"",""Price"":1.25,""Tax"":0.08,""TaxRate"":0.0725,""CatalogId"":1,""Area"":""Cooler"",""CategoryCode"":""BEV"",""Category"":""Beverages"",""Barcodes"":[{""Id"":1,""ProductId"":1,""Barcode"":""049000000443""}]},
  {""Id"":2,""Code"":""200"",""Name"":""Chips"",""Selection"":""B1"",""Price"":1.00,""Tax"":0,""TaxRate"":0,""CatalogId"":1,""Area"":""Shelf"",""CategoryCode"":""SNK"",""Category"":""Snacks"",""Barcodes"":[{""Id"":2,""ProductId"":2,""Barcode"":""028400090858""}]},
  {""Id"":3,""Code"":""300"",""Name"":""Sandwich"",""Selection"":""C1"",""Price"":4.50,""Tax"":0,""TaxRate"":0,""CatalogId"":2,""Area"":""Cooler"",""CategoryCode"":""FD"",""Category"":""Food"",""Barcodes"":[]}
]").AsArray();
            s.Email.Username = "kioskmail";
            s.Email.Password = "mail-pass";
            return s;
        }
    }
    #endregion

    #region SOAP
    /// <summary>
    /// One SOAP request: the operation element's children, found by local name.
    /// </summary>
    public class SoapCall
    {
        private readonly XElement[] args;
        public SoapCall(XElement[] args) { this.args = args; }

        public string S(string name)
        {
            XElement e = args.FirstOrDefault(a => a.Name.LocalName == name);
            return e?.Value ?? string.Empty;
        }

        public long L(string name)
        {
            return long.TryParse(S(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out long v) ? v : 0;
        }
    }

    /// <summary>Reply fields in order: they become the children of the reply's "return" element.</summary>
    public class Reply : List<KeyValuePair<string, object>>
    {
        /// <summary>A reply that starts with returnCode and returnMessage, as every operation's does.</summary>
        public static Reply Result(int code, string message)
        {
            return new Reply().Add("returnCode", code).Add("returnMessage", message);
        }

        public Reply Add(string name, object value)
        {
            Add(new KeyValuePair<string, object>(name, value));
            return this;
        }
    }

    public static class Soap
    {
        /// <summary>
        /// Answers in the request's SOAP version (1.1 or 1.2). The reply element is the operation's
        /// name + "Response" in the operation's namespace; its "return" child and the fields inside
        /// take the namespace the request's children used.
        /// </summary>
        public static async Task Handle(HttpContext ctx, Dictionary<string, Func<SoapCall, Reply>> operations)
        {
            XDocument doc = await XDocument.LoadAsync(ctx.Request.Body, LoadOptions.None, ctx.RequestAborted);
            XElement envelope = doc.Root;
            XNamespace env = envelope.Name.Namespace;
            bool soap12 = env.NamespaceName == "http://www.w3.org/2003/05/soap-envelope";
            ctx.Response.ContentType = soap12 ? "application/soap+xml; charset=utf-8" : "text/xml; charset=utf-8";
            XElement body = envelope.Elements().First(e => e.Name.LocalName == "Body");
            XElement op = body.Elements().FirstOrDefault();
            XElement reply;
            if (op == null || !operations.TryGetValue(op.Name.LocalName, out var work))
            {
                ctx.Response.StatusCode = 500;
                string reason = "Operation not supported: " + (op?.Name.LocalName ?? "(none)");
                reply = soap12
                    ? new XElement(env + "Fault",
                        new XElement(env + "Code", new XElement(env + "Value", "s:Sender")),
                        new XElement(env + "Reason", new XElement(env + "Text", new XAttribute(XNamespace.Xml + "lang", "en"), reason)))
                    : new XElement(env + "Fault", new XElement("faultcode", "s:Client"), new XElement("faultstring", reason));
            }
            else
            {
                XElement[] args = op.Elements().ToArray();
                XNamespace child = args.Length > 0 ? args[0].Name.Namespace : XNamespace.None;
                Reply fields = work(new SoapCall(args));
                reply = new XElement(op.Name.Namespace + (op.Name.LocalName + "Response"),
                    new XElement(child + "return", fields.Select(f => new XElement(child + f.Key, Format(f.Value)))));
            }
            var outEnvelope = new XElement(env + "Envelope", new XAttribute(XNamespace.Xmlns + "s", env.NamespaceName));
            outEnvelope.Add(new XElement(env + "Body", reply));
            await ctx.Response.WriteAsync(new XDocument(outEnvelope).ToString(SaveOptions.DisableFormatting));
        }

        private static string Format(object value)
        {
            return value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
        }
    }
    #endregion

    #region Payment (ec2PortType)
    public class Payment
    {
        private readonly Store store;
        public Dictionary<string, Func<SoapCall, Reply>> Operations { get; }

        public Payment(Store store)
        {
            this.store = store;
            Operations = new Dictionary<string, Func<SoapCall, Reply>>
            {
                ["authEncrypted"] = AuthEncrypted,
                ["authPlain"] = AuthPlain,
                ["batch"] = Batch,
                ["getCardInfoEncrypted"] = c => CardInfo(c, false),
                ["getCardInfoPlain"] = c => CardInfo(c, true),
                ["processUpdates"] = ProcessUpdates,
                ["replenishCash"] = ReplenishCash,
                ["replenishEncrypted"] = ReplenishEncrypted,
                ["tokenizeEncrypted"] = TokenizeEncrypted,
                ["untokenize"] = Untokenize,
            };
        }

        /// <summary>The account the call's username and password name, or null.</summary>
        private static Account FindAccount(State s, SoapCall c)
        {
            return s.Accounts.FirstOrDefault(a => a.Username == c.S("username") && a.Password == c.S("password"));
        }

        private static bool LoggedIn(State s, SoapCall c)
        {
            return FindAccount(s, c) != null;
        }

        /// <summary>Null when the id is accepted (and recorded); else the refusal that fixTransID reads.</summary>
        private static string CheckTranId(State s, string serial, long tranId)
        {
            s.LastTranIds.TryGetValue(serial, out long last);
            if (tranId <= last)
            {
                return string.Format("Transaction id {0} must be greater than the previous one !{1}.", tranId, last);
            }
            s.LastTranIds[serial] = tranId;
            return null;
        }

        /// <summary>The account number in card data: hex of the ASCII track 2, or the track itself.</summary>
        public static string Pan(string data)
        {
            string track = data ?? string.Empty;
            if (track.Length > 0 && track.Length % 2 == 0 && Regex.IsMatch(track, "^[0-9A-Fa-f]+$"))
            {
                string ascii = Encoding.ASCII.GetString(Convert.FromHexString(track));
                if (Regex.IsMatch(ascii, @"^[;%]?\d{10,19}")) track = ascii;
            }
            Match m = Regex.Match(track, @"^[;%B]?(\d{10,19})");
            return m.Success ? m.Groups[1].Value : null;
        }

        public static bool IsLoyalty(State s, Card card)
        {
            return s.LoyaltyPrefixes.Any(p => card.Number.StartsWith(p));
        }

        private static string CardType(State s, Card card)
        {
            return card == null ? "Unknown" : IsLoyalty(s, card) ? s.LoyaltyCardType : card.Brand ?? "Credit";
        }

        /// <summary>The balance less what authorisations still hold.</summary>
        private static long Available(State s, Card card)
        {
            return card.Balance - s.Transactions.Where(t => t.CardNumber == card.Number && t.Status == "held").Sum(t => t.Amount);
        }

        private static Card FindCard(State s, string pan)
        {
            return s.Cards.FirstOrDefault(k => k.Number == pan);
        }

        private static Card FindToken(State s, string plain)
        {
            string[] parts = plain.Split('|');
            Token token = parts.Length == 2 ? s.Tokens.FirstOrDefault(t => t.Hex.Equals(parts[1], StringComparison.OrdinalIgnoreCase)) : null;
            Card card = token == null ? null : FindCard(s, token.CardNumber);
            return card != null && card.CardId.ToString(CultureInfo.InvariantCulture) == parts[0] ? card : null;
        }

        /// <summary>Holds amount on the card when it is there to hold; the outcome is recorded either way.</summary>
        private static Reply Authorize(State s, SoapCall c, Card card, Func<Reply, Reply> extra)
        {
            string serial = c.S("serialNumber");
            long tranId = c.L("tranId");
            long amount = c.L("amount");
            string refusal = CheckTranId(s, serial, tranId);
            if (refusal != null) return extra(Result(3, refusal));
            if (card == null) return extra(Result(3, "Card not recognised"));
            bool approved = amount > 0 && Available(s, card) >= amount;
            s.Transactions.Add(new Tran { Serial = serial, TranId = tranId, CardNumber = card.Number, Amount = amount, Status = approved ? "held" : "declined", Attributes = c.S("attributes") });
            return extra(approved ? Result(2, "Approved") : Result(3, "Declined: insufficient funds"));
        }

        private Reply AuthEncrypted(SoapCall c)
        {
            return store.Locked(s =>
            {
                Card card = FindCard(s, Pan(c.S("encryptedCardDataHex")));
                Func<Reply, Reply> extra = r => r.Add("cardType", card == null ? "Unknown" : CardType(s, card));
                if (!LoggedIn(s, c)) return extra(Result(0, "Invalid username or password"));
                return Authorize(s, c, card, extra);
            });
        }

        private Reply AuthPlain(SoapCall c)
        {
            return store.Locked(s =>
            {
                Func<Reply, Reply> extra = r => r.Add("newTranId", c.L("tranId"));
                if (!LoggedIn(s, c)) return extra(Result(0, "Invalid username or password"));
                return Authorize(s, c, FindToken(s, c.S("cardData")), extra);
            });
        }

        private Reply Batch(SoapCall c)
        {
            return store.Locked(s =>
            {
                if (!LoggedIn(s, c)) return Result(0, "Invalid username or password");
                string serial = c.S("serialNumber");
                long tranId = c.L("tranId");
                long amount = c.L("amount");
                string result = c.S("tranResult");
                Tran tran = s.Transactions.LastOrDefault(t => t.Serial == serial && t.TranId == tranId);
                if (tran == null) return Result(5, "No transaction " + tranId);
                if (result == "C")
                {
                    if (tran.Status == "settled" || tran.Status == "replenished") return Result(3, "Transaction already settled");
                    if (tran.Status == "held") tran.Status = "cancelled";
                    return Result(1, "Transaction cancelled");
                }
                if (result != "S") return Result(3, "Unknown transaction result " + result);
                if (tran.Status == "settled") return Result(5, "Transaction already settled");
                if (tran.Status != "held") return Result(3, "Transaction is " + tran.Status);
                if (amount > tran.Amount) return Result(3, "Amount exceeds the authorised amount");
                FindCard(s, tran.CardNumber).Balance -= amount;
                tran.Amount = amount;
                tran.Status = "settled";
                return Result(1, "Transaction settled");
            });
        }

        private Reply CardInfo(SoapCall c, bool plain)
        {
            return store.Locked(s =>
            {
                if (!LoggedIn(s, c)) return Result(0, "Invalid username or password").Add("cardType", "").Add("balanceAmount", 0).Add("consumerId", 0).Add("cardId", 0).Add("attributes", "");
                Card card = plain ? FindToken(s, c.S("cardData")) : FindCard(s, Pan(c.S("encryptedCardDataHex")));
                if (card == null) return Result(3, "Card not recognised").Add("cardType", "Unknown").Add("balanceAmount", 0).Add("consumerId", 0).Add("cardId", 0).Add("attributes", "");
                string attributes = string.Format("firstname={0}\nlastname={1}\nemail={2}", card.FirstName, card.LastName, card.Email);
                return Result(1, "OK").Add("cardType", CardType(s, card)).Add("balanceAmount", Available(s, card))
                    .Add("consumerId", card.ConsumerId).Add("cardId", card.CardId).Add("attributes", attributes);
            });
        }

        private Reply ProcessUpdates(SoapCall c)
        {
            return store.Locked(s =>
            {
                Account account = FindAccount(s, c);
                if (account == null) return Result(0, "Invalid username or password").Add("newUsername", "").Add("newPassword", "");
                string newUsername = account.NewUsername ?? string.Empty;
                string newPassword = account.NewPassword ?? string.Empty;
                if (newUsername.Length > 0) account.Username = newUsername;
                if (newPassword.Length > 0) account.Password = newPassword;
                account.NewUsername = null;
                account.NewPassword = null;
                return Result(1, newUsername.Length + newPassword.Length > 0 ? "Credentials changed" : "No updates")
                    .Add("newUsername", newUsername).Add("newPassword", newPassword);
            });
        }

        /// <summary>Adds amount to the loyalty card named by card and consumer id, paid by payer (null for cash).</summary>
        private static Reply Replenish(State s, SoapCall c, Card payer, long cardId, long consumerId)
        {
            string serial = c.S("serialNumber");
            long tranId = c.L("tranId");
            long amount = c.L("amount");
            string refusal = CheckTranId(s, serial, tranId);
            if (refusal != null) return Result(3, refusal);
            Card target = s.Cards.FirstOrDefault(k => k.CardId == cardId && k.ConsumerId == consumerId && IsLoyalty(s, k));
            if (target == null) return Result(3, "Loyalty card not found");
            if (amount <= 0) return Result(3, "Invalid amount");
            if (payer != null && (IsLoyalty(s, payer) || Available(s, payer) < amount)) return Result(3, "Declined");
            if (payer != null) payer.Balance -= amount;
            target.Balance += amount;
            s.Transactions.Add(new Tran { Serial = serial, TranId = tranId, CardNumber = target.Number, Amount = amount, Status = "replenished" });
            return Result(2, "Approved");
        }

        private Reply ReplenishEncrypted(SoapCall c)
        {
            return store.Locked(s =>
            {
                if (!LoggedIn(s, c)) return Result(0, "Invalid username or password");
                Card payer = FindCard(s, Pan(c.S("encryptedCardDataHex")));
                if (payer == null) return Result(3, "Card not recognised");
                return Replenish(s, c, payer, c.L("replenishCardId"), c.L("replenishConsumerId"));
            });
        }

        private Reply ReplenishCash(SoapCall c)
        {
            return store.Locked(s =>
            {
                if (!LoggedIn(s, c)) return Result(0, "Invalid username or password");
                return Replenish(s, c, null, c.L("replenishCardId"), c.L("replenishConsumerId"));
            });
        }

        private Reply TokenizeEncrypted(SoapCall c)
        {
            return store.Locked(s =>
            {
                Func<int, string, Card, string, Reply> reply = (code, message, card, hex) => Result(code, message)
                    .Add("tokenHex", hex).Add("cardId", card?.CardId ?? 0).Add("consumerId", card?.ConsumerId ?? 0);
                if (!LoggedIn(s, c)) return reply(0, "Invalid username or password", null, "");
                string refusal = CheckTranId(s, c.S("serialNumber"), c.L("tranId"));
                if (refusal != null) return reply(3, refusal, null, "");
                Card card = FindCard(s, Pan(c.S("encryptedCardDataHex")));
                if (card == null) return reply(3, "Card not recognised", null, "");
                string hex = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
                s.Tokens.Add(new Token { Hex = hex, CardNumber = card.Number });
                return reply(1, "Token created", card, hex);
            });
        }

        private Reply Untokenize(SoapCall c)
        {
            return store.Locked(s =>
            {
                if (!LoggedIn(s, c)) return Result(0, "Invalid username or password");
                Card card = FindToken(s, c.S("cardId") + "|" + c.S("tokenHex"));
                if (card == null) return Result(3, "Token not found");
                s.Tokens.RemoveAll(t => t.Hex.Equals(c.S("tokenHex"), StringComparison.OrdinalIgnoreCase));
                return Result(1, "Token removed");
            });
        }
    }
    #endregion

    #region Loyalty (psPortType)
    public class Loyalty
    {
        private readonly Store store;
        public Dictionary<string, Func<SoapCall, Reply>> Operations { get; }

        public Loyalty(Store store)
        {
            this.store = store;
            Operations = new Dictionary<string, Func<SoapCall, Reply>>
            {
                ["getUser"] = GetUser,
                ["createUserWithMobile"] = CreateUserWithMobile,
                ["registerAnotherCard"] = RegisterAnotherCard,
            };
        }

        /// <summary>The unregistered loyalty card with this number and security code, or the reason there is none.</summary>
        private static Card FreeCard(State s, string number, string securityCode, out string error)
        {
            Card card = s.Cards.FirstOrDefault(k => k.Number == number && Payment.IsLoyalty(s, k));
            error = card == null ? "Card not found" : card.SecurityCode != securityCode ? "Invalid security code"
                : card.ConsumerId != 0 ? "Card is already registered" : null;
            return error == null ? card : null;
        }

        private Reply GetUser(SoapCall c)
        {
            return store.Locked(s =>
            {
                LoyaltyUser user = s.LoyaltyUsers.FirstOrDefault(u => u.Login == c.S("username"));
                if (user == null) return Result(0, "User not found");
                if (user.Password != c.S("password")) return Result(0, "Invalid password");
                return Result(1, "User found");
            });
        }

        private Reply CreateUserWithMobile(SoapCall c)
        {
            return store.Locked(s =>
            {
                bool byEmail = c.S("preferredCommType") == "1";
                string login = byEmail ? c.S("email") : c.S("mobile");
                string password = c.S("password");
                if (login.Length == 0) return Result(0, byEmail ? "E-mail is required" : "Mobile number is required");
                if (password.Length == 0 || password != c.S("confirmPassword")) return Result(0, "Passwords do not match");
                if (s.LoyaltyUsers.Any(u => u.Login == login)) return Result(0, "User already exists");
                Card card = FreeCard(s, c.S("cardNum"), c.S("securityCode"), out string error);
                if (card == null) return Result(0, error);
                var user = new LoyaltyUser
                {
                    Login = login, Password = password, Email = c.S("email"), Mobile = c.S("mobile"),
                    FirstName = c.S("firstname"), LastName = c.S("lastname"),
                    ConsumerId = Math.Max(1000, s.LoyaltyUsers.Select(u => u.ConsumerId).DefaultIfEmpty(0).Max()) + 1,
                };
                s.LoyaltyUsers.Add(user);
                Register(card, user);
                return Result(1, "Your account has been created");
            });
        }

        private Reply RegisterAnotherCard(SoapCall c)
        {
            return store.Locked(s =>
            {
                LoyaltyUser user = s.LoyaltyUsers.FirstOrDefault(u => u.Login == c.S("username") && u.Password == c.S("password"));
                if (user == null) return Result(0, "Invalid username or password");
                Card card = FreeCard(s, c.S("cardNum"), c.S("securityCode"), out string error);
                if (card == null) return Result(0, error);
                Register(card, user);
                return Result(1, "Your card has been registered");
            });
        }

        private static void Register(Card card, LoyaltyUser user)
        {
            card.ConsumerId = user.ConsumerId;
            card.FirstName = user.FirstName;
            card.LastName = user.LastName;
            card.Email = user.Email;
        }
    }
    #endregion

    #region Middleware REST
    public class Middleware
    {
        private readonly Store store;
        public Middleware(Store store) { this.store = store; }

        public void Map(WebApplication app)
        {
            app.MapPost("/middleware/connect/token", async ctx =>
            {
                IFormCollection form = await ctx.Request.ReadFormAsync();
                string token = store.Locked(s =>
                {
                    if (form["grant_type"] != "password" || !s.Middleware.Users.Any(u => u.Username == form["username"] && u.Password == form["password"])) return null;
                    string issued = Guid.NewGuid().ToString("N");
                    s.Middleware.AccessTokens.Add(issued);
                    return issued;
                });
                if (token == null)
                {
                    ctx.Response.StatusCode = 400;
                    await ctx.Response.WriteAsJsonAsync(new { error = "invalid_grant" });
                    return;
                }
                await ctx.Response.WriteAsJsonAsync(new { access_token = token, token_type = "Bearer", expires_in = 3600 });
            });
            app.MapGet("/middleware/api/ping", () => Results.Text("PONG"));
            app.MapGet("/middleware/api/products", (HttpContext ctx) => Authorized(ctx, s => Results.Text(s.Middleware.Products.ToJsonString(), "application/json")));
            app.MapGet("/middleware/api/products/{kiosk}", (HttpContext ctx, string kiosk) => Authorized(ctx, s =>
            {
                KioskEntry entry = s.Middleware.Kiosks.FirstOrDefault(k => k.Name == kiosk);
                if (entry == null) return Results.NotFound();
                var products = new JsonArray(s.Middleware.Products.Where(p => (int?)p["CatalogId"] == entry.CatalogId).Select(p => p.DeepClone()).ToArray());
                return Results.Text(products.ToJsonString(), "application/json");
            }));
            app.MapPost("/middleware/api/sales/{kiosk}", (HttpContext ctx, string kiosk) => Keep(ctx, kiosk, m => m.Sales));
            app.MapPost("/middleware/api/cash/{kiosk}", (HttpContext ctx, string kiosk) => Keep(ctx, kiosk, m => m.Cash));
            app.MapPost("/middleware/api/heartbeat", async ctx =>
            {
                JsonNode kiosk = await JsonNode.ParseAsync(ctx.Request.Body);
                await Authorized(ctx, s =>
                {
                    string name = (string)kiosk?["Name"];
                    if (!s.Middleware.Kiosks.Any(k => k.Name == name)) return Results.NotFound();
                    kiosk["Received"] = DateTime.UtcNow;
                    s.Middleware.Heartbeats.Add(kiosk);
                    return Results.Ok();
                }).ExecuteAsync(ctx);
            });
        }

        /// <summary>Runs work under the state lock when the request carries a token this service issued; else 401.</summary>
        private IResult Authorized(HttpContext ctx, Func<State, IResult> work)
        {
            string header = ctx.Request.Headers.Authorization.ToString();
            return store.Locked(s => header.StartsWith("Bearer ") && s.Middleware.AccessTokens.Contains(header.Substring(7)) ? work(s) : Results.Unauthorized());
        }

        /// <summary>Appends a posted JSON list to the kiosk's entries in the chosen table.</summary>
        private async Task<IResult> Keep(HttpContext ctx, string kiosk, Func<MiddlewareState, Dictionary<string, List<JsonNode>>> table)
        {
            JsonArray posted = (await JsonNode.ParseAsync(ctx.Request.Body)) as JsonArray;
            return Authorized(ctx, s =>
            {
                if (!s.Middleware.Kiosks.Any(k => k.Name == kiosk)) return Results.NotFound();
                if (posted == null) return Results.BadRequest();
                Dictionary<string, List<JsonNode>> entries = table(s.Middleware);
                if (!entries.ContainsKey(kiosk)) entries[kiosk] = new List<JsonNode>();
                entries[kiosk].AddRange(posted.Select(p => p.DeepClone()));
                return Results.Ok();
            });
        }
    }
    #endregion

    #region E-mail
    public static class Mail
    {
        public static async Task Post(HttpContext ctx, Store store)
        {
            string header = ctx.Request.Headers.Authorization.ToString();
            string user = null;
            if (header.StartsWith("Basic "))
            {
                try { user = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))); }
                catch (FormatException) { }
            }
            JsonObject message = null;
            try { message = (await JsonNode.ParseAsync(ctx.Request.Body))?.AsObject(); }
            catch (Exception) { }
            IResult result = store.Locked<IResult>(s =>
            {
                if (user != s.Email.Username + ":" + s.Email.Password) return Results.Unauthorized();
                string to = message == null ? null : (string)(message["To"] ?? message["to"]);
                if (string.IsNullOrWhiteSpace(to)) return Results.BadRequest(new { error = "To is required" });
                var kept = new JsonObject { ["Id"] = s.Email.Messages.Count + 1, ["Received"] = DateTime.UtcNow };
                foreach (var field in message) kept[field.Key] = field.Value?.DeepClone();
                s.Email.Messages.Add(kept);
                return Results.Ok(new { Id = s.Email.Messages.Count });
            });
            await result.ExecuteAsync(ctx);
        }
    }
    #endregion
}
