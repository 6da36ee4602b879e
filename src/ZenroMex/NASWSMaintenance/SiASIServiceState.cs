namespace ZenroMex.NASWSMaintenance {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="NASWSMaintenance.SiASIServiceState")]
    public interface SiASIServiceState {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SiASIServiceState/GetMaintenanceMessage", ReplyAction="http://tempuri.org/SiASIServiceState/GetMaintenanceMessageResponse")]
        string GetMaintenanceMessage();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SiASIServiceState/GetMaintenanceMessage", ReplyAction="http://tempuri.org/SiASIServiceState/GetMaintenanceMessageResponse")]
        System.Threading.Tasks.Task<string> GetMaintenanceMessageAsync();
    }
}
