/*
 * Declares a WCF service contract with one operation that returns a QueryPackage for an IP
 * address, code and aid.
 */
using System.ServiceModel;
using QueryCilent;
using QueryCilent.QueryService;

namespace QueryCilent
{
    [ServiceContract()]
    public interface IWebService
    {
        [OperationContract]
        QueryPackage Query(string IpAddress, string Code, string aid);
    }
}
