using QueryCilent.QueryService;
namespace QueryCilent.NewCodeQuery
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class ServiceClient : System.ServiceModel.ClientBase<QueryCilent.NewCodeQuery.IService>, QueryCilent.NewCodeQuery.IService
    {
        public ServiceClient()
        {
        }
        public ServiceClient(string endpointConfigurationName) : base(endpointConfigurationName)
        {
        }
        public ServiceClient(string endpointConfigurationName, string remoteAddress) : base(endpointConfigurationName, remoteAddress)
        {
        }
        public ServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : base(endpointConfigurationName, remoteAddress)
        {
        }
        public ServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }
        public string Query(QueryParameters parameters)
        {
            return base.Channel.Query(parameters);
        }
        public System.Threading.Tasks.Task<string> QueryAsync(QueryParameters parameters)
        {
            return base.Channel.QueryAsync(parameters);
        }
        public ReturnParameters QueryParameters(QueryParameters parameters)
        {
            return base.Channel.QueryParameters(parameters);
        }
        public System.Threading.Tasks.Task<ReturnParameters> QueryParametersAsync(QueryParameters parameters)
        {
            return base.Channel.QueryParametersAsync(parameters);
        }
        public InactType InactivateCode(string code)
        {
            return base.Channel.InactivateCode(code);
        }
        public System.Threading.Tasks.Task<InactType> InactivateCodeAsync(string code)
        {
            return base.Channel.InactivateCodeAsync(code);
        }
    }
}
