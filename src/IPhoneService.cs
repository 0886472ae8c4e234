/*
 * Declares a WCF service contract with one query operation taking a code and a phone number.
 */
using System.ServiceModel;

namespace QueryCilent
{
    [ServiceContract]
    public interface IPhoneService
    {
        [OperationContract]
        string Query(string code, string phoneNumber);
    }
}
