/*
 * Answers SMS anti-counterfeit queries that arrive as posted XML. ProcessRequest reads the
 * SmsMessage document, strips an optional "700 " prefix from the message text, checks the sender
 * through the shared fliter, then checks the code's length and digits. Valid codes go to Query,
 * which reads a QueryPackage's ShowenInfo list into reply text, or, for 15-digit codes not
 * starting with "0", to QueryFromOldService, which posts a form over HTTP and logs the outcome
 * through QueryLogServiceClient. Every reply is escaped into the retMes template by
 * GetReturnString and written as GB2312 text/xml; non-POST requests skip parsing and get a reply
 * with empty fields.
 */
using QueryCilent.LogService;
using QueryCilent.QueryService;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;

namespace QueryCilent
{
    /// <summary>
    /// Holds no per-request instance state; the templates, reply texts and fliter are static and
    /// shared by every request.
    /// </summary>
    public class SMService : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            QueryResultMold resultMold = QueryResultMold.All;

            string retString = string.Empty;
            string number = string.Empty;
            string Mobile = string.Empty;
            string messageID = string.Empty;
            string serviceCode = string.Empty;
            string name = string.Empty;
            XmlDocument doc = new XmlDocument();
            // With no resolver, Load does not fetch external DTDs or entities referenced by the
            // posted XML.
            doc.XmlResolver = null;
            if (HttpContext.Current.Request.HttpMethod.ToUpper() == "POST")
            {
                using (Stream s = HttpContext.Current.Request.InputStream)
                {
                    // An empty body returns before anything is written, so the response carries no
                    // XML reply at all.
                    if (s.Length < 1) return;

                    // The whole body is copied into memory and parsed from a MemoryStream, so the
                    // buffer's size comes from the request's Length.
                    byte[] buffer = new byte[s.Length];

                    s.Read(buffer, 0, (int)s.Length);
                    doc.Load(new MemoryStream(buffer));
                }
                //取得发送的短信内容
                number = doc.SelectSingleNode("/SmsMessage/Message").InnerText.TrimEnd().TrimStart();
                // A bare "700" counts as empty and gets the usage hint; "700 123456789012" becomes
                // "123456789012" after the four-character prefix is removed.
                if (number == "700")
                    number = "";

                if (number.StartsWith("700 "))
                {
                    number = number.Substring(4);
                }
                // Each of these elements must be present under SmsMessage, since SelectSingleNode
                // returns null for a missing one and InnerText is read directly.
                messageID = doc.SelectSingleNode("/SmsMessage/MessageID").InnerText;
                //取得发送的手机号码
                Mobile = doc.SelectSingleNode("/SmsMessage/Mobile").InnerText;

                serviceCode = doc.SelectSingleNode("/SmsMessage/SmsServiceCode").InnerText;
                name = doc.SelectSingleNode("/SmsMessage/MobaddrName").InnerText;
                // The sender check runs only for non-empty codes; an empty code gets the hint
                // without consulting fliter.
                if (string.IsNullOrEmpty(number))
                {
                    retString = EmptyRetuen;
                }
                else if (fliter.Check(Mobile))
                {
                    // Length is checked before content, so "abc" gets the length error while a
                    // 12-character "12345678901a" gets the bad-character error.
                    if (codeLength.Contains<int>(number.Length))
                    {
                        Regex r1 = new Regex(@"^[0-9]*$");

                        if (r1.IsMatch(number))
                        {
                            //新增十五位验证方式 
                            if (number.Length == 15)
                            {
                                // "012345678901234" drops its leading zero and is queried as the
                                // 14-digit "12345678901234" through the new service.
                                if (number.Substring(0, 1) == "0")
                                {
                                    number = number.Substring(1);
                                    retString = Query(number, Mobile);
                                    number = "0" + number;
                                }
                                else
                                {
                                    // Every other 15-digit code goes through the HTTP form service
                                    // instead of QueryPackage.
                                    retString = QueryFromOldService(number, Mobile);
                                }
                            }
                            else
                            {
                                retString = Query(number, Mobile);
                            }

                        }
                        else
                        {
                            retString = ErrorCodeContentReturnString;
                            resultMold = QueryResultMold.格式错误;
                        }

                    }
                    else
                    {
                        retString = ErrorLengthReturnString;
                        resultMold = QueryResultMold.格式错误;
                    }
                }
                else
                { 
                    retString = FliterReturn;
                    resultMold = QueryResultMold.被拦截;
                }


            }
            // Removes this fixed greeting phrase wherever it appears in the reply text before it
            // is wrapped in XML.
            retString = retString.Replace("欢迎使用多彩防伪查询系统，","");
            // Mobile fills the template's Mobile element; MessageID, SmsServiceCode and
            // MobaddrName are echoed back from the request.
            string retmsg = GetReturnString(retString, Mobile, messageID, serviceCode, name);

            context.Response.ContentType = "text/xml";
            // GB2312 matches the encoding declared in the retMes XML header.
            context.Response.ContentEncoding = Encoding.GetEncoding("GB2312");
            context.Response.Write(retmsg);
        }

        /// <summary>
        /// 定义可查询代码的长度（15位的需要单独处理）
        /// </summary>
        private static int[] codeLength = new int[]{12, 14,15};

        /// <summary>
        /// 15位防伪码通过旧的查询接口查询，并记录查询日志
        /// </summary>
        private string QueryFromOldService(string code, string number) {


            // Starts as All, becomes 网络异常 only if the request throws, and is then reclassified
            // from the reply text in the finally block.
            QueryResultMold resultMold = QueryResultMold.All;
            // The code fills the form's Message field and the mobile its Mobile field.
            string postData = string.Format(reqMsg, code, number);

            string result = string.Empty;
            Encoding encoding = Encoding.GetEncoding("GB2312");


            string url = "http://verify.example:8000/sms/querydSMSapi.php";
            string contentType = "application/x-www-form-urlencoded";


            try
            {
                HttpWebRequest reqObj = WebRequest.Create(url) as HttpWebRequest;
                reqObj.Method = "POST";
                reqObj.Accept = "*/*";
                // No keep-alive and no caching, so each query opens a fresh connection and gets a
                // fresh answer.
                reqObj.KeepAlive = false;
                reqObj.CachePolicy = new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.NoCacheNoStore);

                // ContentLength is the byte count of the GB2312-encoded body, not its character
                // count.
                byte[] bytesToPost = encoding.GetBytes(postData);

                reqObj.ContentType = contentType;
                reqObj.ContentLength = bytesToPost.Length;

                using (Stream requestStream = reqObj.GetRequestStream())
                {
                    requestStream.Write(bytesToPost, 0, bytesToPost.Length);
                }

                HttpWebResponse rspObj = reqObj.GetResponse() as HttpWebResponse;
                try
                {
                    using (Stream stream = rspObj.GetResponseStream())
                    {
                        using (StreamReader sr = new StreamReader(stream, encoding))
                        {
                            result = sr.ReadToEnd();
                        }
                    }
                    // Strips the begin marker and the end marker, including the asterisk before
                    // it, leaving only the text between them.
                    result = result.Replace("!!--begin--!!", "");
                    result = result.Replace("*!!--end--!!", "");
                }
                finally
                {
                    rspObj.Close();
                }
            }
            catch (Exception)
            {
                // The exception is swallowed; result keeps whatever was read, usually empty, and
                // the method still returns normally.
                resultMold = QueryResultMold.网络异常;
            }
            finally
            {
                #region Log
                // Order matters: not found, then already queried or voided, then the success
                // phrase; any other text counts as not found unless the request threw, so an
                // exception with empty result is logged as 网络异常.
                if (result.Contains("数据库中无此数码"))
                {
                    resultMold= QueryResultMold.未找到;
                }
                else if (result.Contains("该数码已被查询过") || result.Contains("已作废"))
                {
                    resultMold=QueryResultMold.已被查询;
                }
                else if (result.Contains("您所查询的是"))
                {
                    resultMold= QueryResultMold.Ok;
                }
                else if (resultMold != QueryResultMold.网络异常)
                {
                    resultMold= QueryResultMold.未找到;
                }

                // The local host name ends up in the log remarks as "From <host>".
                string dnsHost = Dns.GetHostName();

                // Open, Insert and Close run in order; any failure aborts the client, so logging
                // errors never reach the caller or change the returned text.
                QueryLogServiceClient logClient = new QueryLogServiceClient();
                try
                {
                    logClient.Open();

                    logClient.Insert(new QueryCilent.LogService.QueryInfo()
                    {
                        code = code,
                        Feature = number,
                        Result = resultMold,
                        FirmId = 0,
                        SeriesId = 0,
                        Level = LogLevel.Info,
                        Mold = QueryCilent.LogService.QueryMold.ShotMsg,
                        OptionDate = DateTime.Now,
                        remarks = "From " + dnsHost
                    });

                    logClient.Close();
                }
                catch (Exception)
                {
                    logClient.Abort();
                }
                #endregion

            }
            // Returns the raw service text, which is empty when the request failed before reading.
            return result;
        }

        private static string ErrorLengthReturnString = "对不起，您所查询的防伪码长度不正确！请核实后重新输入。";

        private static string ErrorCodeContentReturnString = "对不起，您所查询的防伪码中包含错误的字符。请核实后重新输入。";

        /// <summary>
        /// Sent when fliter.Check rejects the mobile.
        /// </summary>
        private static string FliterReturn = "对不起，您查询的过于频繁，请稍后再试。";

        private static string EmptyRetuen = "请直接回复防伪码或者编辑700加空格加防伪码，发送至12114查询产品真伪信息。如需帮助请在工作时间致电021-55550100。";

        /// <summary>
        /// Placeholder order differs from element order: {3} is the service code and {4} the
        /// MobaddrName, matching GetReturnString's argument order.
        /// </summary>
        private static string retMes = "<?xml version=\"1.0\" encoding=\"gb2312\"?><SmsMessage><MessageID>{0}</MessageID><Mobile>{1}</Mobile><Message>{2}</Message><MobaddrName>{4}</MobaddrName><ServiceType></ServiceType><ServiceLevel></ServiceLevel><ServiceRequireType></ServiceRequireType><ServiceRequireinfo></ServiceRequireinfo><ServiceAccessType>SMS</ServiceAccessType><ServiceAccessInfo></ServiceAccessInfo><MessageFmt>15</MessageFmt><ServiceCode>{3}</ServiceCode><SmsSubServiceCode></SmsSubServiceCode><WAPPUSHURL></WAPPUSHURL><LinkID></LinkID></SmsMessage>";

        private static string retMsg = "<?xml version=\"1.0\" encoding=\"gb2312\"?><SmsMessage><MessageID>{0}</MessageID><Mobile>{1}</Mobile><Message>{2}</Message><MobaddrName></MobaddrName><MobaddrCode></MobaddrCode><ReceiveDate></ReceiveDate><ServiceRequireType>SMS</ServiceRequireType><ServiceRequireinfo></ServiceRequireinfo><SmsServiceCode>{3}</SmsServiceCode><SmsSubServiceCode></SmsSubServiceCode><Telcom>中国移动</Telcom><Protocolname>CMPP</Protocolname><MobileAttachId></MobileAttachId><MobileAttach></MobileAttach><LinkID></LinkID></SmsMessage>";

        private static string reqMsg = "SPSessionId=&SmsName=700&PlugNo=3&Message={0}&Mobile={1}&Password=&Province=&City=&Protocolname=&MO=&ServiceRequireType=SMS&ServiceRequireinfo=&LinkID= ";

        /// <summary>
        /// One Fliter built with the ShotMsg mold is shared by all requests to this handler.
        /// </summary>
        private static Fliter fliter = new Fliter(QueryCilent.FliterService.QueryMold.ShotMsg);

        /// <summary>
        /// SecurityElement.Escape turns &amp;, &lt;, &gt;, " and ' into entities, so request values
        /// and reply text cannot break the XML structure.
        /// </summary>
        private string GetReturnString(string retString, string number, string msgId,string serviceCode,string name)
        {
            return string.Format(retMes,
                System.Security.SecurityElement.Escape(msgId),
                System.Security.SecurityElement.Escape(number),
                System.Security.SecurityElement.Escape(retString),
                System.Security.SecurityElement.Escape(serviceCode),
                System.Security.SecurityElement.Escape(name));
        }

        private string Query(string code, string number)
        {
            QueryResultMold resultMold = QueryResultMold.Ok;
            bool IsAuth = false;
            // Feature carries the mobile; the lines below read package.InfoList after its Query
            // call.
            QueryPackage package = new QueryPackage()
            {
                Code = code,
                Feature = number,
                QueryMold = QueryCilent.LogService.QueryMold.ShotMsg
            };

            package.Query("");

            {
                // The status comes from the first QueryResult entry with ReturnMold.Others; with
                // none it becomes "?" and takes the not-found branch.
                IEnumerable<ShowenInfo> queryInfo = package.InfoList.Where(p => p.QueryTargetMold == FlgMold.QueryResult);
                string codeQueryResponse = (queryInfo.FirstOrDefault(x => x.ReturnMold == ReturnMold.Others) ?? new ShowenInfo() { Info = "?" }).Info.Trim();
                // Firm and product names fall back to generic words when no matching None entry
                // exists.
                ShowenInfo firmInfo = package.InfoList.FirstOrDefault(p => p.ReturnMold == ReturnMold.None && p.QueryTargetMold == FlgMold.Firm);
                string firmName = (firmInfo == null) ? "认证商家" : firmInfo.Info;
                ShowenInfo prodInfo = package.InfoList.FirstOrDefault(p => p.ReturnMold == ReturnMold.None && p.QueryTargetMold == FlgMold.Product);
                string prodName = (prodInfo == null) ? "产品" : prodInfo.Info;

                string replyInfo = "";

                // Only "0" counts as genuine and sets IsAuth, which alone enables the product
                // message below.
                if (codeQueryResponse == "0")
                {
                    replyInfo = "恭喜！";
                    IsAuth = true;
                    resultMold = QueryResultMold.Ok;
                }
                else if (new[] { 1, 2, 3, 4, 5, 6, 7, 8 }.Any(i => i.ToString() == codeQueryResponse))
                {
                    // Digits "1" to "8" are the query count, so "3" yields "already queried 3
                    // times".
                    replyInfo = string.Format("请注意！该数码已被查询过{0}次", codeQueryResponse);
                    ShowenInfo Time = queryInfo.FirstOrDefault(x => x.ReturnMold == ReturnMold.Text);
                    if (Time != null)
                    {
                        // The Text entry's first four, next two and next two characters become
                        // year, month and day, so its Info must hold at least eight characters.
                        replyInfo += string.Format("，首次查询时间是{0}年{1}月{2}日，谨防假冒。", Time.Info.Substring(0, 4), Time.Info.Substring(4, 2), Time.Info.Substring(6, 2));
                        // For Info longer than 14 characters, everything from index 12 on is
                        // appended, followed by "色".
                        if (Time.Info.Length > 14)
                        {
                            replyInfo += Time.Info.Substring(12);
                            replyInfo += "色";
                        }
                    }
                    IsAuth = false;
                    resultMold = QueryResultMold.已被查询;
                }
                else if (codeQueryResponse == "-" || codeQueryResponse == "u" || codeQueryResponse == "?")
                {
                    replyInfo = @"对不起！您输入的号码不存在。谨防假冒。";
                    resultMold = QueryResultMold.未找到;
                }
                else if (codeQueryResponse == "j" || codeQueryResponse == "9")
                {
                    replyInfo = @"对不起！您的号码已被查询过多次查询,或者已被注销。谨防假冒！";

                    resultMold = QueryResultMold.已被查询;
                }
                else if (codeQueryResponse == "E" || codeQueryResponse == "d")
                {
                    replyInfo = @"对不起！您所查验的号码，已被注销。谨防假冒！";
                    resultMold = QueryResultMold.未找到;
                }
                else if (codeQueryResponse == "N" || codeQueryResponse == "e")
                {
                    replyInfo = @"您输入的防伪码格式有误，请核实后重新输入。";
                    resultMold = QueryResultMold.格式错误;
                }
                else
                {
                    // Any unrecognised status leaves replyInfo empty, and with IsAuth false the
                    // method returns an empty string.
                    resultMold = QueryResultMold.网络异常;
                }

                string productMessage = "";
                if (IsAuth)
                {
                    productMessage = "您所查询的是{0}正牌出品的{1}，谢谢使用。";
                    productMessage = string.Format(productMessage, firmName, prodName);
                    // Appends the Info of every Core entry that targets the product, in list
                    // order, after the firm and product sentence.
                    IEnumerable<ShowenInfo> productInfo = package.InfoList.Where(x => x.ReturnMold == ReturnMold.Core);

                    foreach (ShowenInfo info in productInfo.Where(x => x.QueryTargetMold == FlgMold.Product))
                        productMessage += info.Info;
                }

                return replyInfo + productMessage;
            }


        }
        /// <summary>
        /// 处理程序实例不可重用
        /// </summary>
        public bool IsReusable
        {
            // ASP.NET will not pool this instance, yet static fields such as fliter stay shared
            // across requests.
            get
            {
                return false;
            }
        }

    }
}
