/*
 * Wraps one code lookup. QueryPackage holds the code, query mode and Feature, and Query fills
 * InfoList with ShowenInfo entries that callers search by QueryTargetMold and ReturnMold. Query
 * picks a CodeVerify routine by code length and turns its string list into result, text and image
 * entries. It then adds product and firm entries, either from the static fdcode or from the query
 * service, and writes one record through the log service. When logging runs, the first InfoList
 * entry is the result flag that the logging methods classify, so the flag must stay the first
 * entry added. ChangeLogMold translates the log service's mode enum into the query service's one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Web;
using System.Web.Services;
using QueryCilent.QueryService;
using QueryCilent.LogService;
using System.Security.Cryptography;

using QueryCilent.CodeVerify;
namespace QueryCilent
{
    /// <summary>
    /// Serialized as a data contract. Only Code, InfoList, QueryMold and Feature are data members,
    /// so proId is not carried.
    /// </summary>
    [DataContract]
    public class QueryPackage
    {
        /// <summary>
        /// Lengths Query accepts. Any other length yields a single "Error code length!" entry and
        /// no query or log.
        /// </summary>
        private int[] CodeLengthes = new int[]
        {
            12,15,14
        };
        [DataMember]
        public string Code { get; set; }
        [DataMember]
        public List<ShowenInfo> InfoList { get; set; }

        [DataMember]
        public LogService.QueryMold QueryMold { get; set; }
        [DataMember]
        public string Feature { get; set; }
        /// <summary>
        /// Product id parsed from the verification result in QueryProInfo. It stays null when that
        /// field is not a number and is then logged as 0.
        /// </summary>
        public int? proId { get; set; }
        /// <summary>
        /// Static, so one value is shared by every package and request. QueryProInfo reads its
        /// product and comp fields for 12- and 15-digit codes that do not start with "0".
        /// </summary>
        public static fwOldCode fdcode { get; set; }
        /// <summary>
        /// A given aid is passed on to QueryCode; for 15-digit codes, QueryCode derives an empty
        /// aid from the mode.
        /// </summary>
        internal void Query(string aid = "")
        {
            // Starts a fresh list on each call, so entries from an earlier call never remain.
            InfoList = new List<ShowenInfo>();
            if (CodeLengthes.Any(l => l == this.Code.Length))
            {
                var retList = new List<string>();
                try
                {
                    bool isChangeCoding = false;
                    // A 15-digit code with a leading "0" is queried without it. "012345678901234"
                    // is looked up as the 14-digit "12345678901234", so it takes the
                    // GetMessageForNew path and the query-service branch of QueryProInfo.
                    if (this.Code.Length == 15 && this.Code.Substring(0, 1) == "0")
                    {
                        this.Code = this.Code.Substring(1);
                        isChangeCoding = true;
                    }
                    if (string.IsNullOrEmpty(aid))
                    {
                        retList = QueryCode(retList, ChangeLogMold(QueryMold), Feature);
                    }
                    else
                    {
                        retList = QueryCode(retList, ChangeLogMold(QueryMold), Feature, aid);
                    }
                    // Restores the zero so the log records the code as it was given. This is
                    // reached only when the query did not throw.
                    if (isChangeCoding)
                    {
                        this.Code = "0" + this.Code;
                        isChangeCoding = false;
                    }
                    // 12-digit codes are logged by matching phrases in the message text; all
                    // others by matching one-character flags.
                    if (this.Code.Length == 12)
                    {
                        Add4d4cLog();
                    }
                    else
                    {
                        AddLog();
                    }
                }
                catch (Exception exp)
                {
                    // A failure becomes an entry with FlgMold.Others, so callers looking for a
                    // QueryResult entry find none. The exception message is then written as an
                    // Error log record.
                    InfoList.Add(new ShowenInfo
                    {
                        ContestId = 0,
                        Info = exp.Message,
                        QueryTargetMold = FlgMold.Others,
                        ReturnMold = ReturnMold.Others,
                    });
                    QueryLogServiceClient logClient = new QueryLogServiceClient();
                    try
                    {
                        logClient.Insert(new QueryInfo
                        {
                            OptionDate = DateTime.Now,
                            Level = LogLevel.Error,
                            remarks = exp.Message
                        });
                        logClient.Close();
                    }
                    catch (Exception)
                    {
                        // A failure while logging aborts the client and is swallowed.
                        logClient.Abort();
                    }
                }
            }
            else
            {
                // Firm/Others marks the length error; no QueryResult entry is added.
                InfoList.Add(new ShowenInfo
                {
                    ContestId = 0,
                    Info = "Error code length!",
                    QueryTargetMold = FlgMold.Firm,
                    ReturnMold = ReturnMold.Others,
                });
            }
        }
        private void Add4d4cLog()
        {
            QueryLogServiceClient logClient = new QueryLogServiceClient();
            try
            {
                QueryResultMold qResult = QueryResultMold.All;
                var info = InfoList[0].Info;
                // The phrases read "no such code in the database", then "first query time" or
                // "voided", "is counterfeit" and "correct query". The first match wins, so a text
                // containing both "首次查询时间" and "正确查询" is logged as 已被查询.
                if (info.Contains("数据库中无此数码"))
                {
                    qResult = QueryResultMold.未找到;
                }
                else if (info.Contains("首次查询时间") || info.Contains("已作废"))
                {
                    qResult = QueryResultMold.已被查询;
                }
                else if (info.Contains("是假货"))
                {
                    qResult = QueryResultMold.未找到;
                }
                else if (info.Contains("正确查询"))
                {
                    qResult = QueryResultMold.Ok;
                }
                else
                {
                    // Text matching none of the phrases is logged as 网络异常.
                    qResult = QueryResultMold.网络异常;
                }
                logClient.Open();
                logClient.Insert(new QueryInfo
                {
                    Feature = Feature,
                    Result = qResult,
                    Level = LogLevel.Info,
                    ProductId = proId ?? 0,
                    OptionDate = DateTime.Now,
                    Mold = this.QueryMold,
                    code = this.Code,
                });
                logClient.Close();
            }
            catch (Exception)
            {
                // Errors from opening the client or inserting abort it and are swallowed, so the
                // query result still reaches the caller.
                logClient.Abort();
            }

        }
        private void AddLog()
        {
            var logClient = new QueryLogServiceClient();
            try
            {
                var resultMold = QueryResultMold.All;
                var codeQueryResponse = InfoList[0].Info;
                // Only exact matches count: "0" or "z" gives Ok, "3" gives 已被查询, "N" gives 格式错误.
                // The "-1" that QueryCode stores for a "?" verifier reply matches none of the
                // lists and is logged as 网络异常.
                if (codeQueryResponse == "0" || codeQueryResponse == "z")
                {
                    resultMold = QueryResultMold.Ok;
                }
                else if (codeQueryResponse == "-" || codeQueryResponse == "u" || codeQueryResponse == "?" || codeQueryResponse == "E"
                                || codeQueryResponse == "d"
                    )
                {
                    resultMold = QueryResultMold.未找到;
                }
                else if ((new string[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "j" }).Any(i => i == codeQueryResponse))
                {
                    resultMold = QueryResultMold.已被查询;
                }
                else if (codeQueryResponse == "N" || codeQueryResponse == "e")
                {
                    resultMold = QueryResultMold.格式错误;
                }
                else
                {
                    resultMold = QueryResultMold.网络异常;
                }
                // A "z" flag is also noted in remarks as "中奖号码" (winning number); other flags
                // leave remarks empty.
                var remarks = codeQueryResponse == "z" ? "中奖号码" : "";
                logClient.Open();
                logClient.Insert(new QueryInfo
                {
                    Feature = Feature,
                    Result = resultMold,
                    Level = LogLevel.Info,
                    ProductId = proId ?? 0,
                    OptionDate = DateTime.Now,
                    Mold = this.QueryMold,
                    code = this.Code,
                    remarks = remarks,
                });
                logClient.Close();
            }
            catch (Exception)
            {
                logClient.Abort();
            }
        }
        /// <summary>
        /// 查询标签编码
        /// </summary>
        /// <param name="retList"></param>
        /// <returns></returns>
        private List<string> QueryCode(List<string> retList, QueryService.QueryMold mold, string feature,string aid = "")
        {
            // Set by the length branch below: 1 for 12- and 15-digit codes, 3 for 14-digit ones.
            // It decides how retList is read.
            int queryCode = 0;
            #region 格式验证
            if (Code.Length == 12)
            {
                // Replaces the incoming list with the verifier's result, which is what this method
                // returns to Query.
                retList = CodeVerify.CodeVerify.GetMessageFor4D4C_new(Code).ToList();
                queryCode = 1;
            }
            else if (Code.Length == 15)
            {
                // Without an aid, Phone mode uses "102" and Weixin mode uses "103". Other modes,
                // including the Debug that All maps to, keep the empty aid.
                if (string.IsNullOrEmpty(aid))
                {
                    switch (mold)
                    {
                        case QueryService.QueryMold.Phone:
                            aid = "102";
                            break;
                        case QueryService.QueryMold.Weixin:
                            aid = "103";
                            break;
                    }
                }

                retList = CodeVerify.CodeVerify.GetMessageForOld2(Code, feature, aid).ToList();
                queryCode = 1;
            }
            else if (Code.Length == 14)
            {
                retList = CodeVerify.CodeVerify.GetMessageForNew(Code).ToList();
                queryCode = 3;
            }
            #endregion
            if (queryCode == 1)
            {
                // A "?" flag from these verifiers is stored as "-1" with no text entry; any other
                // result is expanded by QueryProInfo.
                if(retList[0]=="?"){
                 InfoList.Add(new ShowenInfo
                 {
                     Info = "-1",
                     QueryTargetMold = FlgMold.QueryResult,
                     ReturnMold = ReturnMold.Others,
                 });
                }else{
                
                QueryProInfo(retList, mold);
                }
            }
            else if (queryCode == 2)
            {
                InfoList.Add(new ShowenInfo
                {
                    Info = retList[0],
                    QueryTargetMold = FlgMold.QueryResult,
                    ReturnMold = ReturnMold.Text,
                });
                InfoList.Add(new ShowenInfo
                {
                    Info = retList[1],
                    QueryTargetMold = FlgMold.QueryResult,
                    ReturnMold = ReturnMold.Image,
                });
            }
            else if (queryCode == 3)
            {
                // "u", "e" and "d" are stored as a single flag entry with no text; any other
                // result is expanded by QueryProInfo.
                if (retList[0] == "u")
                {
                    InfoList.Add(new ShowenInfo
                    {
                        Info = "u",
                        QueryTargetMold = FlgMold.QueryResult,
                        ReturnMold = ReturnMold.Others,
                    });
                }
                else if (retList[0] == "e")
                {
                    InfoList.Add(new ShowenInfo
                    {
                        Info = "e",
                        QueryTargetMold = FlgMold.QueryResult,
                        ReturnMold = ReturnMold.Others,
                    });
                }
                else if (retList[0] == "d")
                {
                    InfoList.Add(new ShowenInfo
                    {
                        Info = "d",
                        QueryTargetMold = FlgMold.QueryResult,
                        ReturnMold = ReturnMold.Others,
                    });
                }
                else
                {
                    QueryProInfo(retList, mold);
                }
            }
            return retList;
        }
        //2015/12/10
        private void QueryProInfo(List<string> retList, QueryService.QueryMold mold)
        {
            // Index 2 holds the product id. proId is set only when it parses as an integer;
            // otherwise it keeps its current value.
            int proIdx = -1;
            if (int.TryParse(retList[2], out proIdx)) this.proId = proIdx;
            // Text longer than 12 characters is cut to its first 12. This also changes the list
            // that QueryCode returns.
            if (retList[1].Length > 12)
            {
                retList[1] = retList[1].Substring(0, 12);
            }
            // Added first, so it becomes InfoList[0], the flag that the logging methods classify.
            InfoList.Add(new ShowenInfo
            {
                Info = retList[0],
                QueryTargetMold = FlgMold.QueryResult,
                ReturnMold = ReturnMold.Others,
            });
            // With more than three fields and index 4 equal to "2", index 6 is appended to the
            // text, so the list must then hold at least seven fields.
            if (retList.Count > 3)
            {
                InfoList.Add(new ShowenInfo
                {
                    Info = retList[1] + (retList[4] == "2" ? retList[6] : ""),
                    QueryTargetMold = FlgMold.QueryResult,
                    ReturnMold = ReturnMold.Text,
                });
            }
            else
            {
                InfoList.Add(new ShowenInfo
                {
                    Info = retList[1],
                    QueryTargetMold = FlgMold.QueryResult,
                    ReturnMold = ReturnMold.Text,
                });
            }
            // When index 4 is "2" and index 5 is non-empty, index 5 becomes an image entry.
            if (retList.Count > 3 && !string.IsNullOrEmpty(retList[5]) && retList[4] == "2")
            {
                InfoList.Add(new ShowenInfo
                {
                    Info = retList[5],//2016-4-21修改
                    QueryTargetMold = FlgMold.QueryResult,
                    ReturnMold = ReturnMold.Image,
                });
            }
            // 12- and 15-digit codes that do not start with "0" get an empty Series entry plus
            // product and firm from the static fdcode. 12-digit codes with a leading zero and all
            // 14-digit codes ask the query service instead.
            if (Code.Length == 12 && Code.Substring(0, 1) != "0")
            {
                InfoList.Add(new ShowenInfo
                {
                    Info = "",
                    QueryTargetMold = FlgMold.Series,
                    ReturnMold = ReturnMold.None,
                });
                InfoList.Add(new ShowenInfo
                {
                    Info = fdcode.product,
                    QueryTargetMold = FlgMold.Product,
                    ReturnMold = ReturnMold.None,
                });
                InfoList.Add(new ShowenInfo
                {
                    Info = fdcode.comp,
                    QueryTargetMold = FlgMold.Firm,
                    ReturnMold = ReturnMold.None,
                });
            }
            else if (Code.Length == 15 && Code.Substring(0, 1) != "0")
            {
                InfoList.Add(new ShowenInfo
                {
                    Info = "",
                    QueryTargetMold = FlgMold.Series,
                    ReturnMold = ReturnMold.None,
                });
                InfoList.Add(new ShowenInfo
                {
                    Info = fdcode.product,
                    QueryTargetMold = FlgMold.Product,
                    ReturnMold = ReturnMold.None,
                });
                InfoList.Add(new ShowenInfo
                {
                    Info = fdcode.comp,
                    QueryTargetMold = FlgMold.Firm,
                    ReturnMold = ReturnMold.None,
                });
            }
            else
            {
                var queryClient = new QueryServiceClient();
                try
                {
                    queryClient.Open();
                    // The query service receives the product id, sent as 0 when proId is null, and
                    // the mode, and its entries are appended.
                    InfoList.AddRange(queryClient.Query(Convert.ToInt32(proId), mold));
                    // Indices 7 and 8 are added as two image entries only when both are non-empty,
                    // so retList needs at least nine fields on this path.
                    if (retList[7].Length > 0 && retList[8].Length > 0)
                    {
                        InfoList.Add(new ShowenInfo
                        {
                            Info = retList[7],
                            QueryTargetMold = FlgMold.QueryResult,
                            ReturnMold = ReturnMold.Image,
                        });
                        InfoList.Add(new ShowenInfo
                        {
                            Info = retList[8],
                            QueryTargetMold = FlgMold.QueryResult,
                            ReturnMold = ReturnMold.Image,
                        });
                    }
                }
                catch (Exception exce)
                {
                    // Errors go back to Query, whose catch turns them into an error entry and an
                    // error log; the client is closed either way.
                    throw exce;
                }
                finally
                {
                    queryClient.Close();
                }
            }
        }

        /// <summary>
        /// Maps each LogService mode to the QueryService mode of the same name; All and any
        /// unlisted value map to Debug.
        /// </summary>
        public static QueryService.QueryMold ChangeLogMold(LogService.QueryMold mold)
        {
            switch (mold)
            {
                case LogService.QueryMold.All: return QueryService.QueryMold.Debug;
                case LogService.QueryMold.Debug: return QueryService.QueryMold.Debug;
                case LogService.QueryMold.Innner: return QueryService.QueryMold.Innner;
                case LogService.QueryMold.Phone: return QueryService.QueryMold.Phone;
                case LogService.QueryMold.ShotMsg: return QueryService.QueryMold.ShotMsg;
                case LogService.QueryMold.Web: return QueryService.QueryMold.Web;
                case LogService.QueryMold.Weixin: return QueryService.QueryMold.Weixin;
                default: return QueryService.QueryMold.Debug;
            }
        }
    }

}
