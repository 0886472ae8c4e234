namespace QueryCilent.FliterService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="FliterService.IQueryFliterService")]
    public interface IQueryFliterService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IQueryFliterService/TestConn", ReplyAction="http://tempuri.org/IQueryFliterService/TestConnResponse")]
        int TestConn(string token);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IQueryFliterService/TestConn", ReplyAction="http://tempuri.org/IQueryFliterService/TestConnResponse")]
        System.Threading.Tasks.Task<int> TestConnAsync(string token);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IQueryFliterService/GetWhiteNoetList", ReplyAction="http://tempuri.org/IQueryFliterService/GetWhiteNoetListResponse")]
        WhiteNote[] GetWhiteNoetList();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IQueryFliterService/GetWhiteNoetList", ReplyAction="http://tempuri.org/IQueryFliterService/GetWhiteNoetListResponse")]
        System.Threading.Tasks.Task<WhiteNote[]> GetWhiteNoetListAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IQueryFliterService/IsInWhiteNotes", ReplyAction="http://tempuri.org/IQueryFliterService/IsInWhiteNotesResponse")]
        bool IsInWhiteNotes(QueryMold mold, string feature);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IQueryFliterService/IsInWhiteNotes", ReplyAction="http://tempuri.org/IQueryFliterService/IsInWhiteNotesResponse")]
        System.Threading.Tasks.Task<bool> IsInWhiteNotesAsync(QueryMold mold, string feature);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IQueryFliterService/GetBlackNoteList", ReplyAction="http://tempuri.org/IQueryFliterService/GetBlackNoteListResponse")]
        BlackNote[] GetBlackNoteList();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IQueryFliterService/GetBlackNoteList", ReplyAction="http://tempuri.org/IQueryFliterService/GetBlackNoteListResponse")]
        System.Threading.Tasks.Task<BlackNote[]> GetBlackNoteListAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IQueryFliterService/IsInBlackNotes", ReplyAction="http://tempuri.org/IQueryFliterService/IsInBlackNotesResponse")]
        bool IsInBlackNotes(QueryMold mold, string feature);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IQueryFliterService/IsInBlackNotes", ReplyAction="http://tempuri.org/IQueryFliterService/IsInBlackNotesResponse")]
        System.Threading.Tasks.Task<bool> IsInBlackNotesAsync(QueryMold mold, string feature);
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
}
namespace QueryCilent.FliterService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="BlackNote", Namespace="http://schemas.datacontract.org/2004/07/ElriVia.Query.Log")]
    public class BlackNote {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Feature { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public QueryMold Mold { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="WhiteNote", Namespace="http://schemas.datacontract.org/2004/07/ElriVia.Query.Log")]
    public class WhiteNote {
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class QueryFliterServiceClient : System.ServiceModel.ClientBase<QueryCilent.FliterService.IQueryFliterService>, QueryCilent.FliterService.IQueryFliterService {
        
        public QueryFliterServiceClient() {
        }
        
        public int TestConn(string token) {
            return base.Channel.TestConn(token);
        }
        
        public System.Threading.Tasks.Task<int> TestConnAsync(string token) {
            return base.Channel.TestConnAsync(token);
        }
        
        public WhiteNote[] GetWhiteNoetList() {
            return base.Channel.GetWhiteNoetList();
        }
        
        public System.Threading.Tasks.Task<WhiteNote[]> GetWhiteNoetListAsync() {
            return base.Channel.GetWhiteNoetListAsync();
        }
        
        public bool IsInWhiteNotes(QueryMold mold, string feature) {
            return base.Channel.IsInWhiteNotes(mold, feature);
        }
        
        public System.Threading.Tasks.Task<bool> IsInWhiteNotesAsync(QueryMold mold, string feature) {
            return base.Channel.IsInWhiteNotesAsync(mold, feature);
        }
        
        public BlackNote[] GetBlackNoteList() {
            return base.Channel.GetBlackNoteList();
        }
        
        public System.Threading.Tasks.Task<BlackNote[]> GetBlackNoteListAsync() {
            return base.Channel.GetBlackNoteListAsync();
        }
        
        public bool IsInBlackNotes(QueryMold mold, string feature) {
            return base.Channel.IsInBlackNotes(mold, feature);
        }
        
        public System.Threading.Tasks.Task<bool> IsInBlackNotesAsync(QueryMold mold, string feature) {
            return base.Channel.IsInBlackNotesAsync(mold, feature);
        }
    }
}
