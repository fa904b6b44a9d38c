using DBDataLayerV2;
using RestSharp;
using RestSharp.Authenticators;

namespace KioskUI.Types
{
    /// <summary>
    /// An e-mail the kiosk sends: receipts and alert reports. Body is HTML.
    /// </summary>
    public class EmailMessage
    {
        public string From { get; set; }
        public string To { get; set; }
        public string Bcc { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
    }

    /// <summary>
    /// Sends e-mail through the HTTP e-mail service of the "Email_service" credential: the
    /// message is posted as JSON to its endpoint, signed in with its user name and password.
    /// </summary>
    public static class Emailer
    {
        public static IRestResponse SendEmail(EmailMessage message)
        {
            ServiceCredential credential;

            using (DatabaseDataAccessV2 databaseAccess = new DatabaseDataAccessV2())
            {
                credential = databaseAccess.GetServiceCredential("Email_service");
            }

            var client = new RestClient();
            client.Authenticator = new HttpBasicAuthenticator(credential.Username, credential.Password);

            var request = new RestRequest(credential.EndpointURL, Method.POST);
            request.AddJsonBody(message);

            return client.Execute(request);
        }
    }
}
