/*
 * Answers a phone-channel anti-counterfeit code query as one prefixed reply string. Query checks
 * the code length and cuts some 15-character codes to 14. It then has a QueryPackage run the
 * lookup, picks the entry in package.InfoList whose kinds mark it as the query result, and
 * branches on that entry's Info value. Replies begin with "code;", "text;" or "oldfile;" (or
 * "code:e" for a bad length). They are built from the firm, product and text entries plus helper
 * strings from SelritorIntercept. An exception inside the lookup becomes "code;error" and is
 * reported to the log service and a local text log.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Web.Configuration;
using Newtonsoft.Json;
using QueryCilent.AdminLogService;
using QueryCilent.LogService;
using QueryCilent.QueryService;

namespace QueryCilent
{
    /// <summary>
    /// PerCall gives every call a fresh instance, so changes Query makes to retString last only for
    /// that call.
    /// </summary>
    [System.ServiceModel.ServiceBehavior(InstanceContextMode = System.ServiceModel.InstanceContextMode.PerCall)]
    public class PhoneService : IPhoneService
    {
        /// <summary>
        /// Reply template: {0} takes the firm name and {1} the product name; Query may replace it
        /// with the string returned by SelritorIntercept.getReString before formatting.
        /// </summary>
        string retString = "您查询的是 {0} 正牌出品的 {1} ，谢谢使用。";
        public string Query(string code, string phoneNumber)
        {
            string result = string.Empty;
            // Result codes passed straight back as "code;" plus the value; they are tested before
            // the count list, so "9" is handled here.
            string[] codeOnlyResults = { "e", "u", "d", "j", "N", "E", "j", "-", "?", "9" };
            // Values 0 to 8 are read as how many times the code was queried before; "0" takes the
            // first-query branch.
            string[] queryCountResults = { "0", "1", "2", "3", "4", "5", "6", "7", "8" };
            // Only codes of 12, 14 or 15 characters are looked up; null or any other length gives
            // "code:e" without a query.
            int[] lengths = { 12, 14, 15 };
            string hostName = Dns.GetHostName();   //获取本机名
            IPHostEntry localhost = Dns.GetHostByName(hostName);    //方法已过期，可以获取IPv4的地址
            string addr = localhost.AddressList[0].ToString();

            bool isHeroCode = false;

            //记录查询日志
            QueryPackage package = new QueryPackage
            {
                Code = code,
                Feature = phoneNumber,
                QueryMold = LogService.QueryMold.Phone,
            };
            // Logged before validation, so rejected codes are recorded too; the package is written
            // through its string conversion.
            SelritorIntercept.WriteTxt("PhoneServer.Query:log phone2:" + phoneNumber + "\t" + package);
            if (code == null || !lengths.Contains(code.Length))
            {
                result = "code:e";
            }
            else
            {
                try
                {
                    // A 15-character code that SelritorIntercept.ReadTxt accepts is flagged and
                    // cut to 14 characters, both in the package and locally, so it is formatted as
                    // a 14-character code and, on a first query, its reply is also written to
                    // herolog.txt.
                    if (code.Length == 15 && SelritorIntercept.ReadTxt(code))
                    {
                        isHeroCode = true;
                        package.Code = code.Substring(0, 14);
                        code = code.Substring(0, 14);
                    }
                    // Other 15-character codes starting with "0" are cut to 14 characters locally
                    // only, so package.Code keeps all 15 characters.
                    if (code.Length == 15 && code.Substring(0, 1) == "0")
                    {
                        code = code.Substring(0, 14);
                    }
                    package.Query("");
                    // 12-character codes skip the status checks: the reply is "text;" plus the
                    // formatted firm and product sentence, or just "text;" when no firm name came
                    // back.
                    if (code.Length == 12)
                    {
                        result = package.InfoList[0].Info;
                        var firmInfo = package.InfoList.FirstOrDefault(q => q.ReturnMold == ReturnMold.None && q.QueryTargetMold == FlgMold.Firm);
                        var productInfo = package.InfoList.FirstOrDefault(q => q.ReturnMold == ReturnMold.None && q.QueryTargetMold == FlgMold.Product);
                        var strings = string.Empty;
                        if (firmInfo != null && !string.IsNullOrEmpty(firmInfo.Info))
                        {
                            retString = SelritorIntercept.getReString(retString, firmInfo.Info, package.InfoList[2].ContestId);
                            strings += string.Format(retString, firmInfo.Info, productInfo.Info);
                        }
                        result = "text;" + strings;
                    }
                    else
                    {
                        // The entry with ReturnMold.Others and FlgMold.QueryResult carries the
                        // status; if its Info matches none of the values tested below, result
                        // stays empty and an empty string is returned.
                        var qinfo = package.InfoList.FirstOrDefault(p => p.ReturnMold == ReturnMold.Others && p.QueryTargetMold == FlgMold.QueryResult);
                        if (qinfo == null)
                        {
                            result = "code;error";
                        }
                        else if (codeOnlyResults.Contains(qinfo.Info))
                        {
                            // Rewrites "9" so callers get "code;j" for both values.
                            if (qinfo.Info == "9")
                            {
                                qinfo.Info = "j";
                            }
                            result = "code;" + qinfo.Info;
                        }
                        else if (qinfo.Info == "z")
                        {
                            // For "z" the reply is a fixed congratulation text followed by the
                            // ContestId of the product entry, or nothing after the last semicolon
                            // when there is no product entry.
                            var winningInfo = package.InfoList.FirstOrDefault(p => p.QueryTargetMold == FlgMold.Product && p.ReturnMold == ReturnMold.None);
                            string winningLevel = "";
                            if (winningInfo != null)
                            {
                                winningLevel = winningInfo.ContestId.ToString();
                            }
                            result = "oldfile;恭喜您，您已经中奖!您中的是。3。等奖!请拨打电话。速和我们联系!咨询。0。 1。 0。- 5。 5。 5。 0。 1。 2。 3。 4！;" + winningLevel;
                        }
                        else if (queryCountResults.Contains(qinfo.Info))
                        {
                            if (qinfo.Info != "0")
                            {
                                // bz is the Text entry of the query result: its first 8 characters
                                // hold year, month and day digits, and from index 12 on it may
                                // hold extra text.
                                var bz = package.InfoList.FirstOrDefault(q => q.QueryTargetMold == FlgMold.QueryResult && q.ReturnMold == ReturnMold.Text).Info;
                                // Month and day lose a leading zero, so month digits 05 show as 5
                                // while 11 stays 11.
                                var strtime = string.Format("{0}年{1}月{2}日", bz.Substring(0, 4), (bz.Substring(4, 2)[0] == '0' ? bz.Substring(5, 1) : bz.Substring(4, 2)),
                                    (bz.Substring(6, 2)[0] == '0' ? bz.Substring(7, 1) : bz.Substring(6, 2)));
                                result = string.Format("该防伪码已经被查询过{0}次。首次查询时间是{1}。谨防假冒。", qinfo.Info, strtime);
                                // With other than 8 entries, any text after character 12 of bz is
                                // appended followed by 色, before the closing 。.
                                if (package.InfoList.Count != 8)
                                {
                                    if (bz.Length > 12)
                                    {
                                        result += bz.Substring(12);
                                        result += "色";
                                    }
                                }
                                result += "。";
                            }
                            else
                            {
                                // A first query whose Text result is shorter than 7 characters
                                // returns at once as "oldfile;;" plus that text, skipping the firm
                                // sentence and the length-specific formatting.
                                if (qinfo.Info == "0" && package.InfoList.FirstOrDefault(p => p.QueryTargetMold == FlgMold.QueryResult && p.ReturnMold == ReturnMold.Text).Info.Length < 7)
                                    return "oldfile;;" + package.InfoList.FirstOrDefault(p => p.QueryTargetMold == FlgMold.QueryResult && p.ReturnMold == ReturnMold.Text).Info;

                                // Here the code has 14 characters, including trimmed ones; the
                                // firm and product sentence is appended to the still empty result.
                                if (code.Length != 15)
                                {
                                    var firmInfo = package.InfoList.FirstOrDefault(q => q.ReturnMold == ReturnMold.None && q.QueryTargetMold == FlgMold.Firm);
                                    var productInfo = package.InfoList.FirstOrDefault(q => q.ReturnMold == ReturnMold.None && q.QueryTargetMold == FlgMold.Product);
                                    if (firmInfo != null && !string.IsNullOrEmpty(firmInfo.Info))
                                    {
                                        retString = SelritorIntercept.getReString(retString, firmInfo.Info, package.InfoList[2].ContestId);
                                        result += string.Format(retString, firmInfo.Info, productInfo.Info);

                                    }
                                    // The herolog.txt line records the trimmed package.Code and
                                    // the reply as built so far, before the 14-character
                                    // formatting below changes it.
                                    if (isHeroCode)
                                    {
                                        SelritorIntercept.WriteTxt(DateTime.Now + "\t查询码:" + package.Code + ":\t" + result, "herolog.txt");
                                    }
                                }
                                else
                                {
                                    // A 15-character code gets the same firm and product sentence,
                                    // without the herolog.txt entry.
                                    var firmInfo = package.InfoList.FirstOrDefault(q => q.ReturnMold == ReturnMold.None && q.QueryTargetMold == FlgMold.Firm);
                                    var productInfo = package.InfoList.FirstOrDefault(q => q.ReturnMold == ReturnMold.None && q.QueryTargetMold == FlgMold.Product);
                                    if (firmInfo != null && !string.IsNullOrEmpty(firmInfo.Info))
                                    {
                                        retString = SelritorIntercept.getReString(retString, firmInfo.Info, package.InfoList[2].ContestId);
                                        result += string.Format(retString, firmInfo.Info, productInfo.Info);
                                    }

                                }
                            }
                            // dpid is the ContestId of the third info entry and selects what
                            // SelritorIntercept.getReVoiceString returns for this reply.
                            if (code.Length == 14)
                            {
                                int dpid = package.InfoList[2].ContestId;
                                var rvr = SelritorIntercept.getReVoiceString(dpid);
                                // When rvr.bl is set the reply becomes an "oldfile" message
                                // carrying rvr.pid; on a first query the built text is dropped and
                                // only the pid is sent.
                                if (rvr.bl)
                                {
                                    if (qinfo.Info == "0")
                                        result = "oldfile;;" + rvr.pid;
                                    else
                                        result = "oldfile;" + result + ";" + rvr.pid;
                                }
                                else
                                {
                                    // With exactly 8 entries, entry 6 decides the format: text of
                                    // 40 characters or more goes through
                                    // SelritorIntercept.colorStr with the code, while shorter text
                                    // falls back to listing the non-result Text entries.
                                    if (package.InfoList.Count == 8)
                                    {
                                        string tp = package.InfoList[6].Info;


                                        if (tp.Length >= 40)
                                        {
                                            var colorStr = SelritorIntercept.colorStr(code, tp, 1);
                                            result += colorStr;
                                        }
                                        else
                                        {
                                            foreach (ShowenInfo info in package.InfoList.Where(q => (q.QueryTargetMold != FlgMold.QueryResult && q.ReturnMold == ReturnMold.Text)))
                                            {
                                                // Each extra Text entry is appended followed by 。,
                                                // so entries A and B add "A。B。".
                                                result = result + info.Info + "。";
                                            }
                                        }

                                    }
                                    else
                                    {
                                        foreach (ShowenInfo info in package.InfoList.Where(q => q.QueryTargetMold != FlgMold.QueryResult && q.ReturnMold == ReturnMold.Text))
                                        {
                                            result = result + info.Info + "。";
                                        }
                                    }
                                    result = "text;" + result;
                                }
                            }
                            else if (code.Length == 15)
                            {
                                if (code.Substring(0, 1) == "0")
                                {

                                    foreach (ShowenInfo info in package.InfoList.Where(q => (q.QueryTargetMold != FlgMold.QueryResult && q.ReturnMold == ReturnMold.Text)))
                                    {
                                        result += info.Info;
                                    }
                                    string winningLevel = "";
                                    var winningInfo = package.InfoList.FirstOrDefault(p => p.QueryTargetMold == FlgMold.Product && p.ReturnMold == ReturnMold.None);
                                    if (winningInfo != null)
                                    {
                                        winningLevel = winningInfo.ContestId.ToString();
                                    }
                                    result = "oldfile;" + result + ";" + winningLevel;
                                }
                                else
                                {
                                    // 15-character codes not starting with "0" keep the built text
                                    // and only gain the "text;" prefix.
                                    result = "text;" + result;
                                }
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    // Any exception in the lookup or formatting replaces the reply with
                    // "code;error"; the message then goes to the log service, and the message and
                    // stack trace go to the local text log.
                    result = "code;error";
                    var logClient = new LogServiceClient();
                    try
                    {
                        logClient.Open();
                        logClient.InsertSystemLog(new QueryCilent.AdminLogService.SystemLog()
                        {
                            Level = LogLevel.Error,
                            Info = "Some error occur on query phonr \r\n:\t" + ex.Message,
                            OptionDate = DateTime.Now
                        });
                        logClient.Close();
                    }
                    catch (Exception)
                    {
                        // A failure in Open, InsertSystemLog or Close ends here; Abort drops the
                        // channel, so a failed log write does not change the reply.
                        logClient.Abort();
                    }
                    SelritorIntercept.WriteTxt("PhoneServer.Query:" + ex.Message);
                    SelritorIntercept.WriteTxt("PhoneServer.Query:" + ex.StackTrace);
                }
            }
            return result;
        }
    }
}
