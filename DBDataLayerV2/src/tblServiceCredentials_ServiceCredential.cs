/*
 * Stored login details for a service, linked to its service name row; that row's ID is copied into
 * ServiceNameID whenever ServiceName is set.
 */
namespace DBDataLayerV2
{
    public class tblServiceCredentials_ServiceCredential
    {
        public int ServiceCredentialID { get; set; }
        private tblServiceNames_ServiceName _sn;
        public int ServiceNameID { get; set; }
        public virtual tblServiceNames_ServiceName ServiceName
        {
            get
            {
                return _sn;
            }
            set
            {
                _sn = value;
                // Assigning null throws NullReferenceException after _sn has already been set;
                // setting ServiceNameID directly leaves the linked object unchanged.
                ServiceNameID = _sn.ServiceNameID;
            }
        }
        public string Username { get; set; }
        public string Password { get; set; }
        public string EndpointURL { get; set; }
        public string CertificateString { get; set; }
    }
}
