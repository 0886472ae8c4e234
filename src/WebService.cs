/*
 * Implements the web service contract explicitly, creating a new WebPackage for each call and
 * returning its query result.
 */
using System.ServiceModel;
using QueryCilent;
using QueryCilent.QueryService;

namespace QueryCilent
{
    public class WebService : IWebService
    {
        QueryPackage IWebService.Query(string IpAddress, string Code, string aid)
        {
            return new WebPackage().Query(IpAddress, Code, aid);
        }
    }
}
