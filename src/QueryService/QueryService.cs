using System;
namespace QueryCilent.QueryService
{
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name = "ShowenInfo", Namespace = "http://schemas.datacontract.org/2004/07/QueryService")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class ShowenInfo : System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged
    {
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int ContestIdField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string InfoField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private FlgMold QueryTargetMoldField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private ReturnMold ReturnMoldField;

        [System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData
        {
            get
            {
                return this.extensionDataField;
            }
            set
            {
                this.extensionDataField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ContestId
        {
            get
            {
                return this.ContestIdField;
            }
            set
            {
                if ((this.ContestIdField.Equals(value) != true))
                {
                    this.ContestIdField = value;
                    this.RaisePropertyChanged("ContestId");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Info
        {
            get
            {
                return this.InfoField;
            }
            set
            {
                if ((object.ReferenceEquals(this.InfoField, value) != true))
                {
                    this.InfoField = value;
                    this.RaisePropertyChanged("Info");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public FlgMold QueryTargetMold
        {
            get
            {
                return this.QueryTargetMoldField;
            }
            set
            {
                if ((this.QueryTargetMoldField.Equals(value) != true))
                {
                    this.QueryTargetMoldField = value;
                    this.RaisePropertyChanged("QueryTargetMold");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public ReturnMold ReturnMold
        {
            get
            {
                return this.ReturnMoldField;
            }
            set
            {
                if ((this.ReturnMoldField.Equals(value) != true))
                {
                    this.ReturnMoldField = value;
                    this.RaisePropertyChanged("ReturnMold");
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null))
            {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class QueryServiceClient : System.ServiceModel.ClientBase<QueryCilent.QueryService.IQueryService>, QueryCilent.QueryService.IQueryService
    {
        public QueryServiceClient()
        {
        }
        public QueryServiceClient(string endpointConfigurationName) : base(endpointConfigurationName)
        {
        }
        public QueryServiceClient(string endpointConfigurationName, string remoteAddress) : base(endpointConfigurationName, remoteAddress)
        {
        }
        public QueryServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : base(endpointConfigurationName, remoteAddress)
        {
        }
        public QueryServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }
        public ShowenInfo[] Query(int productId, QueryMold mold)
        {
            return base.Channel.Query(productId, mold);
        }
        public System.Threading.Tasks.Task<ShowenInfo[]> QueryAsync(int productId, QueryMold mold)
        {
            return base.Channel.QueryAsync(productId, mold);
        }
        public int TestConn(string token)
        {
            return base.Channel.TestConn(token);
        }
        public System.Threading.Tasks.Task<int> TestConnAsync(string token)
        {
            return base.Channel.TestConnAsync(token);
        }
    }
}
