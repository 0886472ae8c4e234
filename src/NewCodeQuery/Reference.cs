namespace QueryCilent.NewCodeQuery {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="NewCodeQuery.IService")]
    public interface IService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/Query", ReplyAction="http://tempuri.org/IService/QueryResponse")]
        string Query(QueryParameters parameters);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/Query", ReplyAction="http://tempuri.org/IService/QueryResponse")]
        System.Threading.Tasks.Task<string> QueryAsync(QueryParameters parameters);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/QueryParameters", ReplyAction="http://tempuri.org/IService/QueryParametersResponse")]
        ReturnParameters QueryParameters(QueryParameters parameters);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/QueryParameters", ReplyAction="http://tempuri.org/IService/QueryParametersResponse")]
        System.Threading.Tasks.Task<ReturnParameters> QueryParametersAsync(QueryParameters parameters);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/InactivateCode", ReplyAction="http://tempuri.org/IService/InactivateCodeResponse")]
        InactType InactivateCode(string code);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/InactivateCode", ReplyAction="http://tempuri.org/IService/InactivateCodeResponse")]
        System.Threading.Tasks.Task<InactType> InactivateCodeAsync(string code);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="QueryParameters", Namespace="http://schemas.datacontract.org/2004/07/NewCodeQuery")]
    public class QueryParameters {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Code { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Ip { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ReturnParameters", Namespace="http://schemas.datacontract.org/2004/07/NewCodeQuery")]
    public class ReturnParameters {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="InactType", Namespace="http://schemas.datacontract.org/2004/07/NewCodeQuery")]
    public enum InactType : int {
    }
}
