/*
 * Holds the login details for one service: record number, service name object, username, password,
 * endpoint URL and certificate text.
 */
namespace DBDataLayerV2
{
    public class ServiceCredential
    {
        public int RecordID { get; set; }
        public ServiceName NameOfService { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string EndpointURL { get; set; }
        public string CertificateString { get; set; }

        /// <summary>
        /// Builds a fresh ServiceName instead of leaving it null, so NameOfService.Name reads as
        /// empty text and NameOfService.RecordID as zero.
        /// </summary>
        public ServiceCredential()
        {
            RecordID = 0;
            NameOfService = new ServiceName();
            Username = "";
            Password = "";
            EndpointURL = "";
            CertificateString = "";
        }

        public ServiceCredential(int ID, ServiceName serviceName, string username, string password, string endpoint, string certificate)
        {
            RecordID = ID;
            NameOfService = serviceName;
            Username = username;
            Password = password;
            EndpointURL = endpoint;
            CertificateString = certificate;
        }
    }
}
