namespace QueryCilent.LogService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="LogService.IQueryLogService")]
    public interface IQueryLogService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IQueryLogService/Insert", ReplyAction="http://tempuri.org/IQueryLogService/InsertResponse")]
        bool Insert(QueryInfo info);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IQueryLogService/Insert", ReplyAction="http://tempuri.org/IQueryLogService/InsertResponse")]
        System.Threading.Tasks.Task<bool> InsertAsync(QueryInfo info);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IQueryLogService/TestConn", ReplyAction="http://tempuri.org/IQueryLogService/TestConnResponse")]
        int TestConn(string token);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IQueryLogService/TestConn", ReplyAction="http://tempuri.org/IQueryLogService/TestConnResponse")]
        System.Threading.Tasks.Task<int> TestConnAsync(string token);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="QueryMold", Namespace="http://schemas.datacontract.org/2004/07/ElriVia.Query.Log")]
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
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        All = 6,
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Name="QueryResultMold", Namespace="http://schemas.datacontract.org/2004/07/ElriVia.Query.Log")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public enum QueryResultMold : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        All = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Ok = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        已被查询 = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        未找到 = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        被拦截 = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        网络异常 = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        格式错误 = 6,
    }
}
namespace QueryCilent.LogService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="LogLevel", Namespace="http://schemas.datacontract.org/2004/07/ElriVia.Query.Log")]
    public enum LogLevel : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Info = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Error = 1,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="QueryInfo", Namespace="http://schemas.datacontract.org/2004/07/ElriVia.Query.Log")]
    public class QueryInfo {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Feature { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int FirmId { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public LogLevel Level { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public QueryMold Mold { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime OptionDate { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ProductId { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public QueryResultMold Result { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int SeriesId { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string code { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string remarks { get; set; }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class QueryLogServiceClient : System.ServiceModel.ClientBase<QueryCilent.LogService.IQueryLogService>, QueryCilent.LogService.IQueryLogService {
        
        public QueryLogServiceClient() {
        }
        
        public bool Insert(QueryInfo info) {
            return base.Channel.Insert(info);
        }
        
        public System.Threading.Tasks.Task<bool> InsertAsync(QueryInfo info) {
            return base.Channel.InsertAsync(info);
        }
        
        public int TestConn(string token) {
            return base.Channel.TestConn(token);
        }
        
        public System.Threading.Tasks.Task<int> TestConnAsync(string token) {
            return base.Channel.TestConnAsync(token);
        }
    }
}
