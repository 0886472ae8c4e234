namespace QueryCilent.QueryService {
    [System.Runtime.Serialization.DataContractAttribute(Name="FlgMold", Namespace="http://schemas.datacontract.org/2004/07/ElriVia.Query.QueryModel")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public enum FlgMold : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Product = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Series = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Firm = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        QueryResult = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Others = 0,
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Name="QueryMold", Namespace="http://schemas.datacontract.org/2004/07/ElriVia.Query.QueryModel")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public enum QueryMold : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Weixin = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ShotMsg = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Web = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Phone = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Innner = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Debug = 5,
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Name="ReturnMold", Namespace="http://schemas.datacontract.org/2004/07/ElriVia.Query.QueryModel")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public enum ReturnMold : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Text = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Image = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Voice = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Url = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Video = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FilePath = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Error = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Others = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Core = 9,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="QueryService.IQueryService")]
    public interface IQueryService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IQueryService/Query", ReplyAction="http://tempuri.org/IQueryService/QueryResponse")]
        ShowenInfo[] Query(int productId, QueryMold mold);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IQueryService/Query", ReplyAction="http://tempuri.org/IQueryService/QueryResponse")]
        System.Threading.Tasks.Task<ShowenInfo[]> QueryAsync(int productId, QueryMold mold);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IQueryService/TestConn", ReplyAction="http://tempuri.org/IQueryService/TestConnResponse")]
        int TestConn(string token);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IQueryService/TestConn", ReplyAction="http://tempuri.org/IQueryService/TestConnResponse")]
        System.Threading.Tasks.Task<int> TestConnAsync(string token);
    }
}
