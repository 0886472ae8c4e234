/*
 * Exposes ASMX web methods that clean and check a numeric code, run it through QueryPackage.Query,
 * and turn the resulting InfoList into a reply. QueryCode and QueryCodeForProduct return plain
 * strings; QueryCodeForProduct first checks a token. QueryCodeByOpenid does the same token check
 * but writes a JSON object straight to the response. Each method strips spaces, requires digits
 * with a non-zero first digit and a length of 14 or 15, then looks up the first QueryResult entry
 * whose ReturnMold is Others. When that entry's Info contains a digit, further Text or Product
 * entries are added to the answer.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;
using QueryCilent.QueryService;
using QueryCilent.LogService;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
namespace QueryCilent
{
    /// <summary>
    /// QueryCodeService 的摘要说明
    /// </summary>
    [WebService(Namespace = "http://www.elrivia.com/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class QueryCodeService : System.Web.Services.WebService
    {
        /// <summary>
        /// Lengths this service accepts. QueryPackage also allows 12-digit codes, but those are
        /// refused here before any query runs.
        /// </summary>
        private int[] CodeLengthArr = new int[] { 14, 15 }; 
        /// <summary>
        /// Shared secret read once from the TokenKey app setting; the token methods hash it
        /// together with the caller's random value.
        /// </summary>
        private static string tokenKey = System.Configuration.ConfigurationManager.AppSettings["TokenKey"];
        #region 2016-10-26申请的服务
        /// <summary>
        /// 查询服务
        /// </summary>
        /// <param name="code">数码数据</param>
        /// <param name="aid">路径</param>
        /// <returns></returns>
        [WebMethod]
        public string QueryCode(string code, string aid)
        {
            code = code.Replace(" ", "");
            // Digits only, with a first digit of 1-9, so a leading zero is rejected. With spaces
            // removed, "1234 5678 9012 34" becomes a matching 14-digit code.
            Regex reg = new Regex("^[1-9]{1}\\d*$");
            if (reg.IsMatch(code))
            {
                if (CodeLengthArr.Contains(code.Length))
                {
                    // ChangeLogMold turns QueryMold.All into the query service's Debug mode. aid
                    // is used both as the Feature that gets logged and as the aid passed to Query.
                    var package = new QueryPackage()
                    {
                        Code = code,
                        Feature = aid,
                        QueryMold = LogService.QueryMold.All,
                    };
                    package.Query(aid);
                    // The first QueryResult entry with ReturnMold Others carries the result flag.
                    // It is null when the query added no such entry, for example when it threw and
                    // only left an Others/Others error entry.
                    var queryInfo = package.InfoList.FirstOrDefault(p => p.QueryTargetMold == FlgMold.QueryResult && p.ReturnMold == ReturnMold.Others);
                    if (queryInfo != null)
                    {
                        // Any digit anywhere in Info counts, so "0", "3" or "-1" take this branch,
                        // while a flag such as "u" or "-" is returned as it is.
                        Regex isInfoReg = new Regex("[0-9]");
                        if (isInfoReg.IsMatch(queryInfo.Info))
                        {
                            // The Text entry holds the message that follows the flag in the reply.
                            var retStr = package.InfoList.FirstOrDefault(p => p.QueryTargetMold == FlgMold.QueryResult && p.ReturnMold == ReturnMold.Text);
                            // Removes this fixed phrase from the text wherever it appears before
                            // the reply is built.
                            if (retStr.Info.Contains("未将对象引用设置到对象的实例。"))
                            {
                                retStr.Info = retStr.Info.Replace("未将对象引用设置到对象的实例。", ""); 
                            }
                            // Reply has the form "flag:text".
                            return string.Format("{0}:{1}", queryInfo.Info,retStr.Info);
                        }
                        else
                        {
                            // Flags without any digit are passed back unchanged.
                            return queryInfo.Info;
                        }                        
                    }
                    else
                    {
                        // Reached when no result entry exists, which includes a query that threw.
                        return "error";
                    }                  
                }
                else
                {
                    return "error;Error code length!";
                }
            }
            else
            {
                return "error;There is error word(s) in the code!";
            }
        }
        /// <summary>
        /// 测试数据
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        [WebMethod]
        public int TestConn(string token)
        {
            // Returns the string hash of the token so a caller can see the service answers; a null
            // token throws.
            return token.GetHashCode();
        }
        /// <summary>
        /// 查询服务
        /// </summary>
        /// <param name="code">数码数据</param>
        /// <param name="aid">路径</param>
        /// <param name="random">随机验证码</param>
        /// <param name="token">验证码</param>
        /// <returns></returns>
        [WebMethod]
        public string QueryCodeForProduct(string code, string aid, string random, string token)
        {
            // The expected token is the lowercase MD5 hex of random followed by TokenKey. The
            // comparison is case-sensitive, so an uppercase hex token does not match.
            string check = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(random + tokenKey, "MD5").ToLower();
            if (check != token)
            {
                return "error;Error token";
            }
            else
            {
                code = code.Replace(" ", "");
                Regex reg = new Regex("^[1-9]{1}\\d*$");
                if (reg.IsMatch(code))
                {
                    if (CodeLengthArr.Contains(code.Length))
                    {
                        var package = new QueryPackage()
                        {
                            Code = code,
                            Feature = aid,
                            QueryMold = LogService.QueryMold.All,
                        };
                        package.Query(aid);
                        var queryInfo = package.InfoList.FirstOrDefault(p => p.QueryTargetMold == FlgMold.QueryResult && p.ReturnMold == ReturnMold.Others);
                        if (queryInfo != null)
                        {
                            Regex isInfoReg = new Regex("[0-9]");
                            if (isInfoReg.IsMatch(queryInfo.Info))
                            {
                                var retStr = package.InfoList.FirstOrDefault(p => p.QueryTargetMold == FlgMold.QueryResult && p.ReturnMold == ReturnMold.Text);
                                var product = package.InfoList.FirstOrDefault(p => p.QueryTargetMold == FlgMold.Product);
                                // Reply has the form "flag:text;product". The Product entry comes
                                // from the static fdcode for 15-digit codes, or from the query
                                // service's list for 14-digit ones.
                                return string.Format("{0}:{1};{2}", queryInfo.Info, retStr.Info, product.Info);
                            }
                            else
                            {
                                return queryInfo.Info;
                            }
                        }
                        else
                        {
                            // Same case as QueryCode's plain "error", but with a suffix.
                            return "error;Inner error";
                        }
                    }
                    else
                    {
                        return "error;Error code length!";
                    }
                }
                else
                {
                    return "error;There is error word(s) in the code!";
                }
            }
        }
        /// <summary>
        /// 拦截微信认证数据
        /// </summary>
        /// <param name="code">微码</param>
        /// <param name="aid">标识</param>
        /// <param name="random">随机口令</param>
        /// <param name="token">验证口令</param>
        /// <param name="xy">经纬度以逗号分隔</param>
        /// <param name="openid">微信唯一标识</param>
        [WebMethod]
        public void QueryCodeByOpenid(string code, string aid, string random, string token, string xy, string openid)
        {
            //code json对象
            JsonTest jTest = new JsonTest();
            // Echoes the code exactly as sent, before its spaces are removed.
            jTest.code = code;
            //被拦截方唯一认证口令
            string check = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(random + tokenKey, "MD5").ToLower();
            // Same MD5 token rule as QueryCodeForProduct. A mismatch answers with id -3 and ends
            // the request early, so no query or log happens.
            if (check != token)
            {
                jTest.id = "-3";
                jTest.result = "Error token";
                Context.Response.Write(JsonConvert.SerializeObject(jTest, Newtonsoft.Json.Formatting.Indented));
                return;
            }
            //拦截微信认证数据
            code = code.Replace(" ", "");
            Regex reg = new Regex("^[1-9]{1}\\d*$");
            if (reg.IsMatch(code))  //如果输入合法字符 
            {
                if (CodeLengthArr.Contains(code.Length))
                {
                    var package = new QueryPackage()
                    {
                        Code = code,
                        Feature = aid,
                        QueryMold = LogService.QueryMold.All,
                    };
                    package.Query(aid);//运行+日志+返回
                    var queryInfo = package.InfoList.FirstOrDefault(p => p.QueryTargetMold == FlgMold.QueryResult && p.ReturnMold == ReturnMold.Others);
                    ShowenInfo retStr_second=null;//继续认证数据
                    ShowenInfo retStr_third=null;//做信息返回
                    if (queryInfo != null)
                    {
                        Regex isInfoReg = new Regex("[0-9]");
                        if (isInfoReg.IsMatch(queryInfo.Info))
                        {
                            retStr_second = package.InfoList.FirstOrDefault(p => p.QueryTargetMold == FlgMold.QueryResult && p.ReturnMold == ReturnMold.Text);
                            retStr_third = package.InfoList.FirstOrDefault(p => p.QueryTargetMold == FlgMold.Product);
                        }
                        // Only aid "601" reaches the flag handling below; any other aid gets id -7
                        // with the raw flag appended.
                        if (aid == "601")
                        {
                            // "-" and the full-width "？" get fixed error replies.
                            if (queryInfo.Info == "-")
                            {
                                jTest.id = "-1";
                                jTest.result = "No Code";
                            }
                            else if (queryInfo.Info == "？")
                            {
                                jTest.id = "-2";
                                jTest.result = "The Code Length Err";
                            }
                            else
                            {
                                // Any other flag, digits included, is handed over with the cleaned
                                // code, openid and xy, and the object returned becomes the reply.
                                jTest = SelritorIntercept.getClassString(queryInfo.Info, code, openid, xy, jTest);
                            }
                        }
                        else
                        {
                            jTest.id = "-7";
                            jTest.result = "The Other Err Code " + queryInfo.Info; 
                        }
                    }
                    else
                    {
                        // No result entry was found, for example because the query threw.
                        jTest.id = "-6";
                        jTest.result = "The Inner Err";
                    }
                }
                else
                {
                    // The code is numeric but its length is neither 14 nor 15.
                    jTest.id = "-4";
                    jTest.result = "The Error digit";
                }
            }
            else
            {
                jTest.id = "-5";
                jTest.result = "There is error word(s) in the code";
            }
            // Every path except the token failure ends here, writing the object as indented JSON,
            // since the method itself is void.
            Context.Response.Write(JsonConvert.SerializeObject(jTest, Newtonsoft.Json.Formatting.Indented));
        }
        #endregion
    }
}
