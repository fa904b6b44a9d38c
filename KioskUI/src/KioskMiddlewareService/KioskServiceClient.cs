#pragma warning disable 1591
using DBLayerV2Utilities;
using DBLayerV2Utilities.KioskMiddlewareService;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace KioskUI.KioskMiddlewareService
{
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class KioskServiceClient : System.ServiceModel.ClientBase<IKioskService>, IKioskService
    {

        public KioskServiceClient()
        {
        }

        public KioskServiceClient(string endpointConfigurationName) :
            base(endpointConfigurationName)
        {
        }

        public KioskServiceClient(string endpointConfigurationName, string remoteAddress) :
            base(endpointConfigurationName, remoteAddress)
        {
        }

        public KioskServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) :
            base(endpointConfigurationName, remoteAddress)
        {
        }

        public KioskServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
            base(binding, remoteAddress)
        {
        }

        public DBLayerV2Utilities.KioskMiddlewareService.MiddlewareKioskProfile getMachineIDs(int clientID)
        {
            return base.Channel.getMachineIDs(clientID);
        }

        public System.Threading.Tasks.Task<DBLayerV2Utilities.KioskMiddlewareService.MiddlewareKioskProfile> getMachineIDsAsync(int clientID)
        {
            return base.Channel.getMachineIDsAsync(clientID);
        }

        public bool SetStreamwareData(int ClientID, int SourceID, DBLayerV2Utilities.KioskMiddlewareService.StreamwareMachine mach, string remoteServerID, string version, string newData)
        {
            return base.Channel.SetStreamwareData(ClientID, SourceID, mach, remoteServerID, version, newData);
        }

        public System.Threading.Tasks.Task<bool> SetStreamwareDataAsync(int ClientID, int SourceID, DBLayerV2Utilities.KioskMiddlewareService.StreamwareMachine mach, string remoteServerID, string version, string newData)
        {
            return base.Channel.SetStreamwareDataAsync(ClientID, SourceID, mach, remoteServerID, version, newData);
        }

        public int PulseCheck(int input)
        {
            return base.Channel.PulseCheck(input);
        }

        public System.Threading.Tasks.Task<int> PulseCheckAsync(int input)
        {
            return base.Channel.PulseCheckAsync(input);
        }

        public DBLayerV2Utilities.KioskMiddlewareService.MiddlewareMachineList GetMachines(string KioskID)
        {
            return base.Channel.GetMachines(KioskID);
        }

        public System.Threading.Tasks.Task<DBLayerV2Utilities.KioskMiddlewareService.MiddlewareMachineList> GetMachinesAsync(string KioskID)
        {
            return base.Channel.GetMachinesAsync(KioskID);
        }

        public string UploadVDI(string transID, VEDEXEngine.vdiDEXCollection[] dexData, string kioskID, string version)
        {
            return base.Channel.UploadVDI(transID, dexData, kioskID, version);
        }

        public System.Threading.Tasks.Task<string> UploadVDIAsync(string transID, VEDEXEngine.vdiDEXCollection[] dexData, string kioskID, string version)
        {
            return base.Channel.UploadVDIAsync(transID, dexData, kioskID, version);
        }

        public string UploadSalesData(string transID, DBLayerV2Utilities.KioskMiddlewareService.SalesRecords[] salesData, VEDEXEngine.vdiDEXCollection[] dexData, string kioskID, string version)
        {
            return base.Channel.UploadSalesData(transID, salesData, dexData, kioskID, version);
        }

        public System.Threading.Tasks.Task<string> UploadSalesDataAsync(string transID, DBLayerV2Utilities.KioskMiddlewareService.SalesRecords[] salesData, VEDEXEngine.vdiDEXCollection[] dexData, string kioskID, string version)
        {
            return base.Channel.UploadSalesDataAsync(transID, salesData, dexData, kioskID, version);
        }
    }
}
