/*
 * Exposes an ASMX web service that runs an anti-counterfeit code lookup through QueryPackage and
 * turns the result entries into a single reply string. Query tags a package with the Weixin query
 * mold and runs it. It then takes the first QueryResult entry whose ReturnMold is Others as a
 * status token, and maps that token to a message and a QueryResultMold. For the two passing
 * statuses it appends the Product entries. An image entry, when one is present, is added after a
 * semicolon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using QueryCilent;
using QueryCilent.QueryService;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace QueryCilent
{
    [WebServiceAttribute(Namespace = "http://codequery.example/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(true)]
    public class WeixinService : System.Web.Services.WebService
    {
        [WebMethod]
        public string TestConn(string text)
        {
            return "Hello World, you said " + text + " @ " + System.DateTime.Now.ToString();
        }

        /// <summary>
        /// Template with one slot for the firm name; when a firm entry is found, Query reassigns
        /// this field from SelritorIntercept.getReString before formatting into it.
        /// </summary>
        private string retString = "您查询的是{0}出品的正牌产品。";

        [WebMethod]
        public string Query(string code, string feature)
        {
            //根据查询结果设置返回给前端的查询结果反馈
            QueryCilent.LogService.QueryResultMold queryResultsMold = QueryCilent.LogService.QueryResultMold.Ok;

            // Set only in the two branches that mean the code exists and is valid; it decides
            // whether product entries are appended.
            var queryPassed = false;
            var package = new QueryPackage()
            {
                Code = code,
                Feature = feature,
                QueryMold = QueryCilent.LogService.QueryMold.Weixin
            };

            package.Query("");

            // By this point package.Query has filled InfoList; only QueryResult entries are
            // candidates for the status token and the first-query text.
            IEnumerable<ShowenInfo> shows = package.InfoList.Where(p => p.QueryTargetMold == FlgMold.QueryResult);
            // With no Others entry the token defaults to "N", which lands in the format-error
            // branch below.
            var result = (shows.FirstOrDefault(x => x.ReturnMold == ReturnMold.Others) ?? new ShowenInfo() { Info = "N" });
            string codeQueryResponse = result.Info.Trim();

            string responseContent = "";

            if(codeQueryResponse == "0")
            {
                responseContent = "恭喜！所查验的号码，已通过本平台诚信认证。";
                var firmInfoResult = package.InfoList.FirstOrDefault(q => q.ReturnMold == ReturnMold.None && q.QueryTargetMold == FlgMold.Firm);
                if (firmInfoResult != null && !String.IsNullOrEmpty(firmInfoResult.Info))
                {
                    // Passes the third InfoList entry's ContestId; the returned string replaces
                    // the template held in retString.
                    retString = SelritorIntercept.getReString(retString, firmInfoResult.Info, package.InfoList[2].ContestId);
                    responseContent += string.Format(retString, firmInfoResult.Info);
                
                }
                queryPassed = true;
                queryResultsMold = QueryCilent.LogService.QueryResultMold.Ok;
            }
            else if (new int[] { 1, 2, 3, 4, 5, 6, 7, 8 }.Any(i => i.ToString() == codeQueryResponse))
            {
                // Tokens "1" to "8" are shown directly as the count, e.g. "3" yields 已被查询过3次.
                responseContent = string.Format("请注意！该数码已被查询过{0}次", codeQueryResponse);
                var queryResultInfoResult = shows.FirstOrDefault(x => x.ReturnMold == ReturnMold.Text);
                if (queryResultInfoResult != null)
                {
                    // Reads the Text entry positionally as four-digit year, two-digit month and
                    // two-digit day at offsets 0, 4 and 6, so it needs at least 8 characters.
                    responseContent += string.Format("，首次查询时间是{0}年{1}月{2}日,谨防假冒。",queryResultInfoResult.Info.Substring(0, 4), queryResultInfoResult.Info.Substring(4, 2),
                                            queryResultInfoResult.Info.Substring(6, 2));
                    // When the entry is longer than 14 characters, everything from index 12 on is
                    // appended and then 色; e.g. a 16-character entry contributes characters 12 to
                    // 15.
                    if (queryResultInfoResult.Info.Length > 14)
                    {
                        responseContent += queryResultInfoResult.Info.Substring(12);
                        responseContent += "色";
                    }
                }

                queryPassed = true;
                queryResultsMold = QueryCilent.LogService.QueryResultMold.已被查询;
            }
            else if (codeQueryResponse == "-" || codeQueryResponse == "u" || codeQueryResponse == "?")//防伪库中不存在的
            {
                responseContent = "对不起！您输入的号码不存在。谨防假冒。";
                queryResultsMold = QueryCilent.LogService.QueryResultMold.未找到;
            }
            else if (codeQueryResponse == "j" || codeQueryResponse == "9")
            {
                responseContent = "对不起！您的号码已被查询过多次查询,或者已被注销。谨防假冒！";
                queryResultsMold = QueryCilent.LogService.QueryResultMold.已被查询;

            }
            else if (codeQueryResponse == "E" || (codeQueryResponse == "d"))
            {
                responseContent = "对不起！您所查验的号码，已被注销。谨防假冒！";
                queryResultsMold = QueryCilent.LogService.QueryResultMold.未找到;
            }
            else if (codeQueryResponse == "N" || (codeQueryResponse == "e"))
            {
                responseContent = "您输入的防伪码格式有误，请核实后重新输入。";
                queryResultsMold = QueryCilent.LogService.QueryResultMold.格式错误;
            }
            else
            {
                // Any other token leaves responseContent empty and records the network-exception
                // result mold.
                queryResultsMold = QueryCilent.LogService.QueryResultMold.网络异常;
            }

            string attachContent = "";
            if (queryPassed)
            {
                // Product entries with ReturnMold None are concatenated in InfoList order, with no
                // separator.
                var productInfoResults =
                    package.InfoList.Where(x => x.ReturnMold == ReturnMold.None && x.QueryTargetMold == FlgMold.Product);
                foreach (var itemResult in productInfoResults)
                    attachContent += itemResult.Info;
            }

            string tempResponseContent = responseContent + attachContent;
            // The image entry is checked whatever the status. A non-blank value is joined with
            // ';', so a caller can split the reply into text and picture parts.
            var imageResult = package.InfoList.FirstOrDefault(i => i.ReturnMold == ReturnMold.Image && i.QueryTargetMold == FlgMold.QueryResult);
            if (imageResult != null)
            {
                if (!string.IsNullOrWhiteSpace(imageResult.Info))
                {
                    tempResponseContent += ";";
                    tempResponseContent += imageResult.Info;
                }
            }
            return tempResponseContent;
        }
    }
}
