/*
 * Serves a web-method query that returns a 14-character code's stored text as JSON of the form
 * {"message":...}. Query first checks that encode equals the 32-character lowercase MD5 of the
 * code plus the SignSalt setting, then checks the length, and only then reads the qita column of
 * the fwm row for that code. Each outcome is serialized from MessClass and written by convertJson,
 * which sets the configured charset and ends the response. DataTableJson and stringtoJson build
 * JSON text by hand.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Net.NetworkInformation;
using System.Web;
using System.Web.Services;
using System.Web.Configuration;
using System.Data.SqlClient;
using QueryCilent.LogService;
using QueryCilent.QueryService;
using QueryCilent.AdminLogService;
using System.Text;
using System.Net;
using System.Configuration;
using Newtonsoft.Json;

namespace QueryCilent
{
    /// <summary>
    /// Carries one string that Json.NET serializes as {"message":...}; Query puts a status code or
    /// the looked-up text in it.
    /// </summary>
    class MessClass
    {
        private string at;

        public string message
        {
            get { return at; }
            set { at = value; }
        }
    }
    /// <summary>
    /// PhoneService1 的摘要说明
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class PhoneService1 : System.Web.Services.WebService
    {
        SqlConnection con = null;
        /// <summary>
        /// Static settings are read from configuration once, when the class is first used, and
        /// shared by all requests.
        /// </summary>
        public static string myConn = WebConfigurationManager.ConnectionStrings["PhoneQueryConnectionString"].ConnectionString;
        public static string charset = System.Configuration.ConfigurationManager.AppSettings["Charset"];
        private static string signSalt = System.Configuration.ConfigurationManager.AppSettings["SignSalt"];

        [WebMethod]
        public string HelloWorld()
        {
            return "hello";
        }
        /// <summary>
        /// 查询服务
        /// </summary>
        /// <param name="code">火眼防伪码</param>
        /// <param name="phoneNumber">电话号码</param>
        /// <param name="encode">校验码</param>
        [WebMethod]
        public void Query(string code, string phoneNumber, string encode)
        {
            var messclass = new MessClass();
            // encode must match exactly, including case: md5 returns lowercase hex, so a caller
            // sending uppercase hex gets message "4".
            var messg = md5(code + signSalt, 32);
            if (encode != messg)
            {
                messclass.message = "4";
                convertJson(JsonConvert.SerializeObject(messclass));
                return;
            }
            string result = string.Empty;
            int[] lengths = { 14 };
            string hostName = Dns.GetHostName();   //获取本机名
            IPHostEntry localhost = Dns.GetHostByName(hostName);    //方法已过期，可以获取IPv4的地址
            string addr = localhost.AddressList[0].ToString();

            //记录查询日志
            QueryPackage package = new QueryPackage
            {
                Code = code,
                Feature = phoneNumber,
                QueryMold = LogService.QueryMold.Phone,
            };
            SelritorIntercept.WriteTxt("PhoneServer.Query:log phone2:" + phoneNumber + "\t" + package);
            // Only 14-character codes reach the database; null or any other length answers with
            // message "1".
            if (code == null || !lengths.Contains(code.Length))
            {
                messclass.message = "1";
                convertJson(JsonConvert.SerializeObject(messclass));
            }
            else
            {
                con = new SqlConnection(myConn);
                try
                {
                    con.Open();
                    // Parameterized lookup; ExecuteScalar gives the first column of the first row,
                    // and Convert.ToString turns a missing row or a database null into an empty
                    // string.
                    string sql = "select qita from fwm where code = @code";
                    SqlCommand cmd = new SqlCommand(sql, con);
                    cmd.Parameters.AddWithValue("@code", code);
                    result = Convert.ToString(cmd.ExecuteScalar());
                }
                finally
                {
                    // finally closes the connection even when Open or the query throws.
                    con.Close();
                }
                messclass.message = result;
                convertJson(JsonConvert.SerializeObject(messclass));
            }
            messclass.message = result;
            convertJson(JsonConvert.SerializeObject(messclass));
        }

        private void convertJson(string jsonstr)
        {
            Context.Response.Charset = charset;
            Context.Response.ContentEncoding = Encoding.GetEncoding(charset);
            Context.Response.Write(jsonstr);
            // Response.End ends the request after this write, so the first JSON that Query writes
            // is the reply.
            Context.Response.End();
        }
        /// <summary> 
        /// 将DataTable数据集转换成Json格式的数据集字符串并返回 
        /// </summary> 
        public string DataTableJson(DataTable dt)
        {
            StringBuilder jToken =
                new StringBuilder();
            // A table with rows gives {"TableName":[{"col":"value",...},...]}; each cell goes
            // through ToString and is quoted, so numbers and nulls appear as JSON strings.
            if (dt.Rows.Count > 0)
            {
                jToken.Append("{\"");
                jToken.Append(dt.TableName);
                jToken.Append("\":[");
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    jToken.Append("{");
                    for (int j = 0; j < dt.Columns.Count; j++)
                    {
                        jToken.Append("\"");
                        jToken.Append(dt.Columns[j].ColumnName);
                        jToken.Append("\":");
                        jToken.Append(JsonConvert.ToString(dt.Rows[i][j].ToString()));
                        jToken.Append(",");
                    }
                    // Removes the comma after the last column before closing the row object.
                    jToken.Remove(jToken.Length - 1, 1);
                    jToken.Append("},");
                }
                jToken.Remove(jToken.Length - 1, 1);
                jToken.Append("]");
                jToken.Append("}");
            }
            else
            {
                // An empty table always uses the key "Table", whatever its TableName is.
                jToken.Append("{\"Table\": []}");
            }
            return jToken.ToString();
        }
        /// <summary>
        /// 将字符串转成json格式
        /// </summary>
        /// <param name="str">需要转成json的字符串</param>
        /// <returns></returns>
        public string stringtoJson(string str)
        {
            StringBuilder jToken =
                new StringBuilder();
            jToken.Append("{");
            // Input a:b becomes {"a":"b"}: each part is quoted and followed by a colon, and
            // TrimEnd drops the last colon; text without a colon gives {}.
            if (str.Contains(":"))
            {
                string[] jsons = str.Split(':');
                for (int i = 0; i < jsons.Length; i++)
                {
                    jToken.Append("\"" + jsons[i] + "\"" + ":");
                }
            }
            string jsonstr = jToken.ToString().TrimEnd(':');
            return jsonstr + "}";
        }
        //md 5 加密
        //加密类型：16位或32位
        public string md5(string str, int length)
        {
            // The 16-character form is the 16 hex characters starting at index 8 of the lowercase
            // 32-character hash; any other length gives the full hash.
            if (length == 16) //16位MD5加密（取32位加密的9~25字符） 
            {
                return System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(str, "MD5").ToLower().Substring(8, 16);
            }
            else //32位加密
            {
                return System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(str, "MD5").ToLower();
            }
        }
    }
}
