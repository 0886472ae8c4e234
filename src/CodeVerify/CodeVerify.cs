/*
 * Looks up a verification code against remote services and turns each reply into a string array
 * for the caller. Each public method sends its own request, whether by form POST, HTTP GET or a
 * service client, then parses the reply in its own way. The two methods that accept an old-style
 * code first call a type-check endpoint whose address comes from the CodeTypeUrl app setting. They
 * go on to the old-code lookup only when that endpoint answers exactly "false". Two methods also
 * store the record they find in the shared static QueryPackage.fdcode as a side effect.
 */
using System;
using System.Net;
using System.Text;
using System.IO;

namespace QueryCilent.CodeVerify
{
    public class CodeVerify
    {
        public static string[] GetMessageFor4D4C(string mesg)
        {
            string postData = "f=" + mesg;
            byte[] sendData = UTF8Encoding.UTF8.GetBytes(postData);
            string uri = "http://verify.example/s.php";
            WebClient webClient = new WebClient();
            webClient.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
            byte[] responseData = webClient.UploadData(uri, "POST", sendData);


            string rest = Encoding.Default.GetString(responseData);
            string[] str = new string[2];
            // The reply HTML is reduced to text with only img tags left. Example: "Genuine<img
            // src='a.png'>" gives str[0] = "Genuine" and str[1] = the fixed host prefix plus
            // "a.png".
            HtmlParser p = new HtmlParser(rest);
            p.KeepTag(new string[] { "img" });
            string txt = p.Text();
            str[0] = txt.Split('<')[0];
            string[] quoted = txt.Split('\'');
            str[1] = quoted.Length > 1 ? "http://verify.example/" + quoted[1] : "";
            return str;
        }

        public static string[] GetMessageFor4D4C_new(string mesg)
        {
            string postData = "pid=" + mesg;
            byte[] sendData = UTF8Encoding.UTF8.GetBytes(postData);
            string uri = "http://products.example/Wlser/Service.asmx/getOldProduct_12";
            WebClient webClient = new WebClient();
            webClient.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
            byte[] responseData = webClient.UploadData(uri, "POST", sendData);


            string rest = Encoding.Default.GetString(responseData);
            string[] str = new string[3] { "0", "000000000000", "0000" };

            // A match is detected only by the reply containing the code as a substring. On a match
            // the caller gets the all-zero default triple, and the details are published through
            // QueryPackage.fdcode.
            if (rest.Contains(mesg))
            {
                fwOldCode oldCode = new fwOldCode();
                fwOldCode reply = Newtonsoft.Json.JsonConvert.DeserializeObject<fwOldCode>(rest);
                oldCode.code = mesg;
                oldCode.comp = "示例企业";
                oldCode.product = "示例商品";
                oldCode.pcode = reply.pcode;
                oldCode.snum = reply.snum;
                oldCode.sdate = reply.sdate;
                QueryPackage.fdcode = oldCode;

                return str;
            }

            // A leading "-" marks a code that was not handled here, and it echoes the code back.
            str = new string[3] { "-", mesg, "" };

            return str;

        }

        public static string[] GetMessageForOld(string mesg, string feature, string aid)
        {


            string urlType = string.Format(System.Configuration.ConfigurationManager.AppSettings["CodeTypeUrl"], mesg);
            HttpWebRequest requestType = (HttpWebRequest)WebRequest.Create(urlType);
            HttpWebResponse responseType = (HttpWebResponse)requestType.GetResponse();
            Stream resStreamType = responseType.GetResponseStream();
            string responseData = new StreamReader(resStreamType).ReadToEnd();
            responseType.Close();


            if (responseData == "false")
            {
                // A feature longer than 20 characters is sent as an empty phone value.
                feature = feature.Length > 20 ? "" : feature;
                string uri = string.Format("http://oldcode.example:8000/query/querydNT.php?phone={0}&aid={1}&fwm={2}",
                   feature, aid, mesg);
                WebClient webClient = new WebClient();
                webClient.Headers.Add("Content-Type", "application/x-www-form-urlencoded");

                Stream resStream = webClient.OpenRead(uri);
                StreamReader sr = new StreamReader(resStream, System.Text.Encoding.GetEncoding("gb2312"));
                string s = sr.ReadToEnd();
                sr.Close();
                // The payload is the text between "<!-- response:" and "& -->". If the end marker
                // is missing, IndexOf returns -1 and Remove throws. Example: "<!--
                // response:1:ok:x& -->" splits into ["1", "ok", "x"].
                s = s.Remove(s.IndexOf("& -->"));
                s = s.Replace("<!-- response:", "");

                return s.Split(':');
            }

            return new string[] { "-", mesg, "" };

        }
        public static string[] GetMessageForOld2(string mesg, string feature, string aid)
        {


            string urlType = string.Format(System.Configuration.ConfigurationManager.AppSettings["CodeTypeUrl"], mesg);
            HttpWebRequest requestType = (HttpWebRequest)WebRequest.Create(urlType);
            HttpWebResponse responseType = (HttpWebResponse)requestType.GetResponse();
            Stream resStreamType = responseType.GetResponseStream();
            string responseData = new StreamReader(resStreamType).ReadToEnd();
            responseType.Close();

            string[] str = new string[3] { "0", "000000000000", "0000" };

            if (responseData == "false")
            {
                string comp = "";
                string prod = "";
                // Only a 15-character code is split, into a 3-character company part and a
                // 12-character product part. Any other length looks up empty strings.
                if (mesg.Length == 15)
                {
                    comp = mesg.Substring(0, 3);
                    prod = mesg.Substring(3, 12);
                }
                fwOldCode oldCode = SelritorIntercept.getOldCode(comp, prod);
                if (oldCode.product != null)
                {
                    str[0] = oldCode.snum;
                    try
                    {
                        str[1] = oldCode.sdate;
                        // The date is normalised to 12 digits (year, month, day, hour, minute). An
                        // unparsable or null date falls back to the current time.
                        str[1] = DateTime.Parse(str[1]).ToString("yyyyMMddHHmm");
                    }
                    catch (Exception)
                    {
                        str[1] = DateTime.Now.ToString("yyyyMMddHHmm");
                    }
                    str[2] = oldCode.pcode;
                }
                else
                {
                    // A "u" in the first slot marks an unknown code. The other slots keep their
                    // zero defaults.
                    str[0] = "u";
                }
                QueryPackage.fdcode = oldCode;


                return str;
            }

            str = new string[3] { "-", mesg, "" };

            return str;

        }
        public static string[] GetMessageForNew(string code)
        {
            // 获取本机IP
            string currentIpAddress = Dns.GetHostAddresses("")[0].ToString();
            NewCodeQuery.ServiceClient client = new NewCodeQuery.ServiceClient();
            client.Open();

            var result = client.Query(new NewCodeQuery.QueryParameters { Ip = currentIpAddress, Code = code });
            client.Close();
            // A reply starting with '9' has that character replaced by 'j'. Example: "9;a;b"
            // becomes ["j", "a", "b"]. An empty reply makes result[0] throw.
            if (result[0] == '9')
            {
                result = "j" + result.Substring(1);
            }

            return result.Split(';');
        }
    }
}
