namespace ZenroMex.NASWSMaintenance {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.6.1055.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="NASWSMaintenance.SiASIServiceState")]
    public interface SiASIServiceState {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SiASIServiceState/GetMaintenanceMessage", ReplyAction="http://tempuri.org/SiASIServiceState/GetMaintenanceMessageResponse")]
        string GetMaintenanceMessage();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SiASIServiceState/GetMaintenanceMessage", ReplyAction="http://tempuri.org/SiASIServiceState/GetMaintenanceMessageResponse")]
        System.Threading.Tasks.Task<string> GetMaintenanceMessageAsync();
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class SiASIServiceStateClient : System.ServiceModel.ClientBase<SiASIServiceState>, SiASIServiceState {
        
        public SiASIServiceStateClient() {
        }
        
        public SiASIServiceStateClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public SiASIServiceStateClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public SiASIServiceStateClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public SiASIServiceStateClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public string GetMaintenanceMessage() {
            return base.Channel.GetMaintenanceMessage();
        }
        
        public System.Threading.Tasks.Task<string> GetMaintenanceMessageAsync() {
            return base.Channel.GetMaintenanceMessageAsync();
        }
    }
}
