namespace KioskUI.KioskMiddlewareService {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="KioskMiddlewareService.IKioskService")]
    public interface IKioskService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IKioskService/getMachineIDs", ReplyAction="http://tempuri.org/IKioskService/getMachineIDsResponse")]
        DBLayerV2Utilities.KioskMiddlewareService.MiddlewareKioskProfile getMachineIDs(int clientID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IKioskService/getMachineIDs", ReplyAction="http://tempuri.org/IKioskService/getMachineIDsResponse")]
        System.Threading.Tasks.Task<DBLayerV2Utilities.KioskMiddlewareService.MiddlewareKioskProfile> getMachineIDsAsync(int clientID);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IKioskService/SetStreamwareData", ReplyAction="http://tempuri.org/IKioskService/SetStreamwareDataResponse")]
        bool SetStreamwareData(
                    int ClientID, 
                    int SourceID, 
                    DBLayerV2Utilities.KioskMiddlewareService.StreamwareMachine mach, 
                    string remoteServerID, 
                    string version, 
                    string newData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IKioskService/SetStreamwareData", ReplyAction="http://tempuri.org/IKioskService/SetStreamwareDataResponse")]
        System.Threading.Tasks.Task<bool> SetStreamwareDataAsync(
                    int ClientID, 
                    int SourceID, 
                    DBLayerV2Utilities.KioskMiddlewareService.StreamwareMachine mach, 
                    string remoteServerID, 
                    string version, 
                    string newData);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IKioskService/PulseCheck", ReplyAction="http://tempuri.org/IKioskService/PulseCheckResponse")]
        int PulseCheck(int input);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IKioskService/PulseCheck", ReplyAction="http://tempuri.org/IKioskService/PulseCheckResponse")]
        System.Threading.Tasks.Task<int> PulseCheckAsync(int input);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IKioskService/GetMachines", ReplyAction="http://tempuri.org/IKioskService/GetMachinesResponse")]
        DBLayerV2Utilities.KioskMiddlewareService.MiddlewareMachineList GetMachines(string KioskID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IKioskService/GetMachines", ReplyAction="http://tempuri.org/IKioskService/GetMachinesResponse")]
        System.Threading.Tasks.Task<DBLayerV2Utilities.KioskMiddlewareService.MiddlewareMachineList> GetMachinesAsync(string KioskID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IKioskService/UploadVDI", ReplyAction="http://tempuri.org/IKioskService/UploadVDIResponse")]
        string UploadVDI(string transID, VEDEXEngine.vdiDEXCollection[] dexData, string kioskID, string version);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IKioskService/UploadVDI", ReplyAction="http://tempuri.org/IKioskService/UploadVDIResponse")]
        System.Threading.Tasks.Task<string> UploadVDIAsync(string transID, VEDEXEngine.vdiDEXCollection[] dexData, string kioskID, string version);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IKioskService/UploadSalesData", ReplyAction="http://tempuri.org/IKioskService/UploadSalesDataResponse")]
        string UploadSalesData(string transID, DBLayerV2Utilities.KioskMiddlewareService.SalesRecords[] salesData, VEDEXEngine.vdiDEXCollection[] dexData, string kioskID, string version);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IKioskService/UploadSalesData", ReplyAction="http://tempuri.org/IKioskService/UploadSalesDataResponse")]
        System.Threading.Tasks.Task<string> UploadSalesDataAsync(string transID, DBLayerV2Utilities.KioskMiddlewareService.SalesRecords[] salesData, VEDEXEngine.vdiDEXCollection[] dexData, string kioskID, string version);
    }
}
