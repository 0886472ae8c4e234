/*
 * Builds a QueryPackage for a web lookup, with the caller's IP address as Feature and the Web
 * mode, runs Query with the given aid, and returns the filled package.
 */
using System.Collections.Generic;
using System.Web;
using QueryCilent.QueryService;
using QueryCilent.LogService;
namespace QueryCilent
{
    public class WebPackage : IWebService
    {
        public QueryPackage Query(string IpAddress, string Code, string aid)
        {
            var package = new QueryPackage
            {
                Code = Code,
                QueryMold = LogService.QueryMold.Web,
                Feature = IpAddress,
                InfoList = new List<ShowenInfo>(),
            };
            package.Query(aid);
            return package;
        }
    }
}
