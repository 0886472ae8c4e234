/*
 * Serves a WeChat callback page. GET requests are verified by echoing echoStr after a signature
 * check, and signed POST requests are parsed into a RequestXML and answered with reply XML.
 * ResponseMsg gates each sender's openid through a shared static Fliter, then picks a reply by
 * message type and, for text, by keyword or input length. It queries a configured code service for
 * 14- or 15-character input and an external page for 12-character input. The reply builders swap
 * sender and receiver, and WriteTxt appends inputs, replies and errors to an App_Data log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using System.IO;
using System.Text;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QueryCilent.CodeVerify;
namespace QueryCilent
{
    public class testweixin : System.Web.UI.Page
    {
        /// <summary>
        /// Shared secret that CheckSignature combines with the timestamp and nonce; it has to equal
        /// the token configured for the WeChat account or every signature check fails.
        /// </summary>
        private const string Token = "YOUR_WECHAT_TOKEN";
        /// <summary>
        /// Static, so one Fliter instance built for the Weixin query mold is shared by every
        /// request this page handles.
        /// </summary>
        private static Fliter fliter = new Fliter(QueryCilent.FliterService.QueryMold.Weixin);

        protected void Page_Load(object sender, EventArgs e)
        {
            // szTemp starts as the token but is overwritten by the POST body before any use; GET
            // requests never read it.
            string szTemp = Token;
            // The method name is lower-cased, so only POST is treated as a message push; every
            // other verb goes to server verification.
            string type = Request.HttpMethod.ToLower();
            if (type == "post")
            {
                Stream s = System.Web.HttpContext.Current.Request.InputStream;
                // The buffer is sized from the stream length and filled by a single Read, then
                // decoded as UTF-8.
                byte[] b = new byte[s.Length];
                s.Read(b, 0, (int)s.Length);
                szTemp = System.Text.Encoding.UTF8.GetString(b);

                // An empty body or a failed signature produces no response content at all.
                if (!String.IsNullOrEmpty(szTemp) && CheckSignature())
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    // A null XmlResolver stops the parser from fetching external DTDs or entities
                    // referenced by the posted XML.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.LoadXml(szTemp);
                    XmlElement rootElement = xmlDoc.DocumentElement;
                    // SelectSingleNode returns null for a missing element, so a message lacking
                    // any header field throws here, outside ResponseMsg's try block.
                    XmlNode MsgType = rootElement.SelectSingleNode("MsgType");

                    RequestXML requestXML = new RequestXML();
                    requestXML.ToUserName = rootElement.SelectSingleNode("ToUserName").InnerText;
                    requestXML.FromUserName = rootElement.SelectSingleNode("FromUserName").InnerText;
                    requestXML.CreateTime = rootElement.SelectSingleNode("CreateTime").InnerText;
                    requestXML.MsgType = MsgType.InnerText;
                    //根据消息类型获取对应的消息内容
                    if (requestXML.MsgType == "text")//文本消息
                    {
                        requestXML.Content = rootElement.SelectSingleNode("Content").InnerText;
                    }
                    else if (requestXML.MsgType == "location")//地理位置消息
                    {
                        requestXML.Location_X = rootElement.SelectSingleNode("Location_X").InnerText;
                        requestXML.Location_Y = rootElement.SelectSingleNode("Location_Y").InnerText;
                        requestXML.Scale = rootElement.SelectSingleNode("Scale").InnerText;
                        requestXML.Label = rootElement.SelectSingleNode("Label").InnerText;
                    }
                    else if (requestXML.MsgType == "image")//图片消息
                    {
                        requestXML.PicUrl = rootElement.SelectSingleNode("PicUrl").InnerText;
                    }
                    else if (requestXML.MsgType == "event")//事件推送
                    {
                        requestXML.Event = rootElement.SelectSingleNode("Event").InnerText;
                        XmlNode EventKeyXN = rootElement.SelectSingleNode("EventKey");
                        // EventKey is optional in event pushes; mapping a missing node to "" keeps
                        // the Replace calls in ResponseMsg from hitting null.
                        requestXML.EventKey = EventKeyXN == null ? "" : EventKeyXN.InnerText;
                    }
                     // Called for every message type, including ones not parsed above; those match
                     // no case in ResponseMsg and get an empty reply.
                     ResponseMsg(requestXML);
                }
            }
            else
            {
                //首次验证服务器
                Valid();
            }
        }

        /// <summary>
        /// Applies the WeChat signature rule: token, timestamp and nonce are sorted, concatenated,
        /// SHA-1 hashed, lower-cased and compared with the signature query value.
        /// </summary>
        private bool CheckSignature()
        {
            string signature = Request.QueryString["signature"];
            string timestamp = Request.QueryString["timestamp"];
            string nonce = Request.QueryString["nonce"];
            // Sorting makes the order independent of parameter roles; e.g. timestamp "200" and
            // nonce "15" sort before a token that starts with a letter, giving "15" + "200" +
            // token.
            string[] ArrTmp = { Token, timestamp, nonce };
            Array.Sort(ArrTmp);     //字典排序
            string tmpStr = string.Join("", ArrTmp);
            // HashPasswordForStoringInConfigFile returns upper-case hex, which is why the hash is
            // lower-cased before comparing.
            tmpStr = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(tmpStr, "SHA1");
            tmpStr = tmpStr.ToLower();
            // Exact, case-sensitive comparison; a missing signature parameter is null and never
            // equals the hash.
            if (tmpStr == signature)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private void Valid()
        {
            // echoStr is written only after the signature matches and only if non-empty;
            // Response.End then stops the page so nothing else is appended.
            string echoStr = Request.QueryString["echoStr"];
            if (CheckSignature())
            {
                if (!string.IsNullOrEmpty(echoStr))
                {
                    Response.Write(echoStr);
                    Response.End();
                }
            }
        }

        private void ResponseMsg(RequestXML requestXML)
        {
            string replyMsg = "";
            // Everything, including the remote lookups, runs inside this try; an exception is only
            // logged, and nothing is written to the response.
            try
            {
                string openId = requestXML.FromUserName;
                string resultMsg = "";
                // When Fliter rejects this openid, the message is not processed and a "too many or
                // too fast" text reply is sent instead.
                if (fliter.Check(openId))
                {
                    switch (requestXML.MsgType)
                    {
                        case "text":
                            {
                                string repMsg = requestXML.Content;
                                // The content is logged before branching; the contact-phone branch
                                // logs it a second time.
                                WriteTxt(repMsg);
                                // Keyword checks come before the length checks, so a 14-character
                                // message containing one of these words gets the keyword reply
                                // rather than a code query.
                                if (repMsg.Contains("公司") || repMsg.Contains("电话") || repMsg.Contains("服务"))
                                {
                                    resultMsg = checkXML(requestXML, "咨询电话：\n021-55501234 \n4000000000" + replyMsg);
                                    WriteTxt(repMsg);
                                }
                                else if (repMsg.Contains("星禾"))
                                {
                                    resultMsg = checkPicXmlFornjr(requestXML);
                                }
                                else if (repMsg.Contains("涂料协会"))
                                {
                                    resultMsg = checkPicXml(requestXML, "涂料协会微官网", "点击进入涂料协会微官网", "http://assoc.portal.example/tlxh/qm/images/logo.png", "http://assoc.portal.example/tlxh/wx/");
                                }
                                else if (repMsg.Length == 15 || repMsg.Length == 14)
                                {
                                    // Input of 14 or 15 characters is treated as a code and
                                    // queried with the sender's openid passed as the feature
                                    // parameter.
                                    String queryResult = getMessage(repMsg,openId);
                                    // Exactly two non-empty ';' parts, text then image URL, become
                                    // a picture card; one part or more than two is sent as plain
                                    // text with the semicolons kept.
                                    string[] Msg = queryResult.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                                    if (Msg.Length == 2)
                                    {
                                        // An empty code selects the card variant without a link.
                                        resultMsg = checkPicSayXml(requestXML, Msg, "");
                                    }
                                    else
                                    {
                                        resultMsg = checkXML(requestXML, queryResult + replyMsg);
                                    }
                                }
                                else if (repMsg.Length == 12)
                                {
                                    // Input of 12 characters goes to the external page lookup; the
                                    // returned pair and the input code build a linked picture
                                    // card.
                                    string[] Msg = get4d4cMessage(repMsg);
                                    resultMsg = checkPicSayXml(requestXML, Msg,repMsg);
                                }
                                else
                                {
                                    // Other input is matched against a fixed two-level numeric
                                    // menu; e.g. "2" lists 21 to 24, and "23" confirms that
                                    // choice.
                                    switch (repMsg)
                                    {
                                        case "1":
                                            resultMsg = checkXML(requestXML, "请选择下级菜单：\n11.主动推送\n12.被动响应\n");
                                            break;
                                        case "2":
                                            resultMsg = checkXML(requestXML, "请选择下级菜单：\n21.销售\n22.推广\n23.CRM\n24.管理");
                                            break;
                                        case "11":
                                            resultMsg = checkXML(requestXML, "您选择的是 11.主动推送");
                                            break;
                                        case "12":
                                            resultMsg = checkXML(requestXML, "您选择的是 12.被动响应");
                                            break;
                                        case "21":
                                            resultMsg = checkXML(requestXML, "您选择的是 21.销售");
                                            break;
                                        case "22":
                                            resultMsg = checkXML(requestXML, "您选择的是 22.推广");
                                            break;
                                        case "23":
                                            resultMsg = checkXML(requestXML, "您选择的是 23.CRM");
                                            break;
                                        case "24":
                                            resultMsg = checkXML(requestXML, "您选择的是 24.管理");
                                            break;
                                        default:
                                            resultMsg = checkXML(requestXML, "亲，对不起！我无法识别您输入的内容。" + replyMsg);
                                            break;
                                    }
                                }
                            }
                            break;
                        case "location":
                            resultMsg = checkXML(requestXML, "附近门店：\n\t黄浦店\n\t地址：示例路1号底层\n\t电话：55501235\n\n\t康健店\n\t地址：示例路2号\n\t电话：55501235\n\n\t长宁店\n\t地址：示例路3号\n\t电话：55501235\n\n星禾期待您的光临。");
                            break;
                        case "image":
                            Random myRandom = new Random();
                            // Next(999999) gives 0 to 999998, padded to six digits; e.g. 42
                            // becomes 000042.
                            int number = myRandom.Next(999999);
                            resultMsg = checkXML(requestXML, "感谢您的反馈，我们将尽快核实，并与您取得联系。请保留您的联系代码："
                                    + number.ToString().PadLeft(6, '0'));

                            break;
                        case "event":
                            if (requestXML.Event == "subscribe")
                            {
                                // A subscribe that came from a parameterised QR code carries
                                // EventKey "qrscene_" plus the scene value; stripping the prefix
                                // leaves the scene, and a plain subscribe leaves it empty.
                                string ticket = requestXML.EventKey.Replace("qrscene_", "");
                                if (string.IsNullOrEmpty(ticket))
                                {
                                    resultMsg = checkXML(requestXML,
                                        "感谢您关注“诚信物联”信息验证云平台的官方微信平台，请直接输入正确的防伪码然后发送，立刻验证您的产品信息。祝您购买到心怡的产品。人工客服电话：55501236");
                                }
                                else
                                {
                                    // Only scene "111" is recognised; any other value is echoed
                                    // back in the reply.
                                    switch (ticket)
                                    {
                                        case "111":
                                            resultMsg =
                                                checkXML(requestXML, "感谢您的关注！\r\n\t感谢您使用“测试产品”，带参数二维码测试完成！");
                                            break;
                                        default:
                                            resultMsg =
                                                checkXML(requestXML, "感谢您的关注！\r\n\t我们监测到了参数，但是参数不是预期值.\r\n参数为：" + ticket);
                                            break;
                                    }
                                }
                            }
                            else if (requestXML.Event == "SCAN")
                            {
                                // SCAN events from users who already follow the account carry the
                                // scene value without the prefix, so the Replace usually changes
                                // nothing here.
                                string ticket = requestXML.EventKey.Replace("qrscene_", "");
                                switch (ticket)
                                {
                                    case "111":
                                        resultMsg = checkXML(requestXML, "感谢您使用“测试产品”，带参数二维码测试完成！");
                                        break;
                                    default:
                                        resultMsg = checkXML(requestXML, "我们监测到了参数，但是参数不是预期值.\r\n参数为：" + ticket);
                                        break;
                                }
                            }
                            break;
                    }
                }
                else
                {
                    resultMsg=checkXML(requestXML, "对不起，你查询的过多或者过快了，休息一下再试试吧~");
                }
                // The final XML, or an empty string for unhandled types and events, is logged and
                // written as the whole response.
                WriteTxt(resultMsg);
                Response.Write(resultMsg);              
            }
            catch (Exception ex)
            {
                WriteTxt("异常：" + ex.Message + "Struck:" + ex.StackTrace);
            }
        }

        public string checkXML(RequestXML requestXML, string mesg)
        {
            // ToUserName and FromUserName are swapped from the incoming message, CreateTime is
            // local Unix seconds, and mesg is placed inside CDATA as given.
            return "<xml><ToUserName><![CDATA[" + requestXML.FromUserName + "]]></ToUserName><FromUserName><![CDATA[" + requestXML.ToUserName + "]]></FromUserName><CreateTime>" + ConvertDateTimeInt(System.DateTime.Now) + "</CreateTime><MsgType><![CDATA[text]]></MsgType><Content><![CDATA[" + mesg + "]]></Content><FuncFlag>0</FuncFlag></xml>";
        }

        public string getMessage(string mesg,string feature)
        {
            // WeixinServiceUrl is a format string whose {0} and {1} receive the URL-encoded code
            // and feature; a missing setting makes string.Format throw.
            string url =  string.Format(System.Configuration.ConfigurationManager.AppSettings["WeixinServiceUrl"], HttpUtility.UrlEncode(mesg), HttpUtility.UrlEncode(feature));
            WebClient wc = new WebClient();

            wc.Headers.Add("Content-Type", "application/x-www-form-urlencoded");

              // OpenRead issues a GET to the formatted URL; the whole body is read as UTF-8.
              Stream myResponseStream = wc.OpenRead(url);
              StreamReader myStreamReader = new StreamReader(myResponseStream, System.Text.Encoding.UTF8);
              string retString = myStreamReader.ReadToEnd();
              myStreamReader.Close();
       
              // Expects an XML string element in the codequery namespace. Everything before the
              // namespace marker is cut, then the marker and "</string>" are removed, leaving only
              // the inner text. If the marker is absent, IndexOf returns -1 and Remove throws.
              string temp = retString.Remove(0, retString.IndexOf("http://codequery.example/\">"));
              string queryResult = temp.Replace("</string>", "").Replace("http://codequery.example/\">", "");
            return queryResult;
        }
        //将时间戳转换为日期格式
        private DateTime UnixTimeToTime(string timeStamp)
        {
            // The epoch is converted to local time, so the result is local. Appending seven zeros
            // turns seconds into ticks, e.g. "60" becomes 600000000 ticks, one minute.
            DateTime dateTimeStart = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            long lTime = long.Parse(timeStamp + "0000000");
            TimeSpan toNow = new TimeSpan(lTime);
            return dateTimeStart.Add(toNow);
        }
        /// <summary>
        ///将c# DateTime时间格式转换为Unix时间戳格式
        /// </summary>
        /// <param name="time"> 时间</param>
        /// <returns>int</returns>
        private int ConvertDateTimeInt(System.DateTime time)
        {
            // Uses the same local epoch, so subtracting it from a local DateTime.Now yields Unix
            // seconds, truncated by the int cast.
            DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
            return (int)(time - startTime).TotalSeconds;
        }

        public bool WriteTxt(string str)
        {
            try
            {
                // Opens the log in append mode on each call, creating it if absent; any I/O
                // failure is swallowed and reported as false.
                FileStream fs = new FileStream(Server.MapPath("~/App_Data/bugLog.txt"), FileMode.Append);
                StreamWriter m_streamWriter = new StreamWriter(fs);
                m_streamWriter.WriteLine(str);
                m_streamWriter.Flush();
                m_streamWriter.Close();
                fs.Close();
                return true;
            }
            catch (Exception)
            {
                return false;
            }

        }

        public string GetMapInfo(string x, string y)
        {
            try
            {
                string result = string.Empty;
                string postString = string.Empty;
                string url = "http://maps.googleapis.com/maps/api/geocode/xml";
                // x goes first in latlng, so callers pass latitude as x and longitude as y.
                postString = "latlng=" + x + "," + y + "&language=zh-CN&sensor=false";
                result = webRequestPost(url, postString);
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(result);
                XmlElement root = doc.DocumentElement;
                // Any status other than OK, or an OK response with nothing but a status child,
                // falls through to "0".
                string status = root.SelectSingleNode("status").InnerText;
                if (status == "OK")
                {
                    // Only the first non-status child, the first result, is scanned; the method
                    // returns from inside it.
                    XmlNodeList RNodeList = root.SelectSingleNode("/GeocodeResponse").ChildNodes;
                    for (int i = 0; i < RNodeList.Count; i++)
                    {
                        XmlNode RNode = RNodeList[i];
                        if (RNode.Name != "status")
                        {
                            // "0" marks that no long_name has been seen yet; it is cleared at the
                            // first one. Names are then prepended, so long_names A then B give
                            // "BA".
                            string retstr = "0";
                            for (int z = 0; z < RNode.ChildNodes.Count; z++)
                            {
                                for (int h = 0; h < RNode.ChildNodes[z].ChildNodes.Count; h++)
                                {
                                    XmlNode RNode2 = RNode.ChildNodes[z].ChildNodes[h];
                                    if (RNode2.Name == "long_name")
                                    {
                                        if (retstr == "0")
                                        {
                                            retstr = "";
                                        }

                                        retstr = RNode2.InnerText + retstr;
                                    }
                                    else
                                    {
                                        // A non-long_name child whose text is "locality", such as
                                        // a type node, ends the scan. The locality's own long_name
                                        // is already included, and later components are dropped.
                                        if (RNode2.InnerText == "locality")
                                        {
                                            return retstr;
                                        }
                                    }
                                }
                            }
                            return retstr;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Network and XML parse failures are logged and reported as "0", the same value as
                // an empty result.
                WriteTxt("map异常:" + ex.Message + "Struck:" + ex.StackTrace);
                return "0";
            }
            return "0";
        }

        public string webRequestPost(string url, string param)
        {
            byte[] bs = Encoding.UTF8.GetBytes(param);
            // The parameters are sent twice, in the query string and as the UTF-8 form body.
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url + "?" + param);

            req.Method = "Post";
            // Timeout is 120000 ms, two minutes, for obtaining the request stream and the
            // response.
            req.Timeout = 120000;
            req.ContentType = "application/x-www-form-urlencoded;";
            req.ContentLength = bs.Length;

            using (Stream reqStream = req.GetRequestStream())
            {
                reqStream.Write(bs, 0, bs.Length);
                reqStream.Flush();
            }
            using (WebResponse wr = req.GetResponse())
            {
                //在这里对接收到的页面内容进行处理
                Stream strm = wr.GetResponseStream();
                StreamReader sr = new StreamReader(strm, System.Text.Encoding.UTF8);
                string line;
                StringBuilder sb = new StringBuilder();
                while ((line = sr.ReadLine()) != null)
                {

                    // Lines are re-joined with Environment.NewLine, so a newline follows every
                    // line read, including the last.
                    sb.Append(line + System.Environment.NewLine);

                }
                sr.Close();
                strm.Close();
                return sb.ToString();
            }
        }
        public string checkPicSayXml(RequestXML requestXML, string[] url, string code)
        {
            string result = "";
            if (code.Length > 0)
            {
                // url[0] is the description and url[1] the picture URL, so at least two entries
                // are needed. A non-empty code gives a titled card whose link passes f=code to the
                // external lookup page.
                result = "<xml><ToUserName><![CDATA[" + requestXML.FromUserName + "]]></ToUserName><FromUserName><![CDATA[" + requestXML.ToUserName + "]]></FromUserName><CreateTime>" + this.ConvertDateTimeInt(System.DateTime.Now) + "</CreateTime><MsgType><![CDATA[news]]></MsgType><ArticleCount>1</ArticleCount><Articles><item><Title><![CDATA[4D4C]]></Title> <Description><![CDATA[" + url[0] + "]]></Description><PicUrl><![CDATA[" + url[1] + "]]></PicUrl><Url><![CDATA[http://2d.4d4c.com/s.php?f=" + code + "]]></Url></item></Articles><FuncFlag>1</FuncFlag></xml>";
            }
            else
            {
                // An empty code gives a differently titled card with no Url element.
                result = "<xml><ToUserName><![CDATA[" + requestXML.FromUserName + "]]></ToUserName><FromUserName><![CDATA[" + requestXML.ToUserName + "]]></FromUserName><CreateTime>" + this.ConvertDateTimeInt(System.DateTime.Now) + "</CreateTime><MsgType><![CDATA[news]]></MsgType><ArticleCount>1</ArticleCount><Articles><item><Title><![CDATA[多彩防伪码查询结果]]></Title> <Description><![CDATA[" + url[0] + "]]></Description><PicUrl><![CDATA[" + url[1] + "]]></PicUrl></item></Articles><FuncFlag>1</FuncFlag></xml>";
            }
            return result;
        }
        public string checkPicXmlFornjr(RequestXML requestXML)
        {
            // A fixed one-article news reply; title, picture and link are all hard-coded.
            return "<xml><ToUserName><![CDATA[" + requestXML.FromUserName + "]]></ToUserName><FromUserName><![CDATA[" + requestXML.ToUserName + "]]></FromUserName><CreateTime>" + ConvertDateTimeInt(System.DateTime.Now) + "</CreateTime><MsgType><![CDATA[news]]></MsgType><ArticleCount>1</ArticleCount><Articles><item><Title><![CDATA[星禾微官网]]></Title> <Description><![CDATA[点击进入星禾微官网]]></Description><PicUrl><![CDATA[http://www.codequery.example/images/brandlogo2.jpg]]></PicUrl><Url><![CDATA[http://assoc.portal.example/demo/brand/brandwxpm/]]></Url></item></Articles><FuncFlag>1</FuncFlag></xml>";
        }

        public string checkPicXml(RequestXML requestXML, string title, string desc, string picPath, string url)
        {
            // A one-article news reply; title, desc, picPath and url are placed in CDATA as given.
            return "<xml><ToUserName><![CDATA[" + requestXML.FromUserName + "]]></ToUserName><FromUserName><![CDATA[" + requestXML.ToUserName + "]]></FromUserName><CreateTime>" + ConvertDateTimeInt(System.DateTime.Now) + "</CreateTime><MsgType><![CDATA[news]]></MsgType><ArticleCount>1</ArticleCount><Articles><item><Title><![CDATA[" + title + "]]></Title> <Description><![CDATA[" + desc + "]]></Description><PicUrl><![CDATA[" + picPath + "]]></PicUrl><Url><![CDATA[" + url + "]]></Url></item></Articles><FuncFlag>1</FuncFlag></xml>";
        }

        public string checkPicSayXml(RequestXML requestXML, string[] url)
        {
            // Same card shape with a fixed title and an empty Url element; url needs at least two
            // entries.
            return "<xml><ToUserName><![CDATA[" + requestXML.FromUserName + "]]></ToUserName><FromUserName><![CDATA[" + requestXML.ToUserName + "]]></FromUserName><CreateTime>" + ConvertDateTimeInt(System.DateTime.Now) + "</CreateTime><MsgType><![CDATA[news]]></MsgType><ArticleCount>1</ArticleCount><Articles><item><Title><![CDATA[防伪码]]></Title> <Description><![CDATA[" + url[0] + "]]></Description><PicUrl><![CDATA[" + url[1] + "]]></PicUrl><Url><![CDATA[]]></Url></item></Articles><FuncFlag>1</FuncFlag></xml>";
        }

        public string[] get4d4cMessage(string mesg)
        {
            // The code is posted as the single form field f.
            string postdata = "f=" + mesg;
            byte[] bytes = Encoding.UTF8.GetBytes(postdata);

            string url = "http://2d.4d4c.com/s.php";
            WebClient wc = new WebClient();

            wc.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
            byte[] responseBytes = wc.UploadData(url, "POST", bytes);

            // The response bytes are decoded with the system default code page, not UTF-8.
            string queryResult = System.Text.Encoding.Default.GetString(responseBytes);

            string[] queryMessage = new string[2];
            HtmlParser parser = new HtmlParser(queryResult);
            // Only img tags are asked to be kept, so the text returned by the parser can still
            // hold an img tag for the split below.
            parser.KeepTag(new string[] { "img" });
            string ret = parser.Text();
            // [0] is the text before the first '<'. [1] is the first single-quoted value with the
            // lookup host prepended, e.g. src='a.png' gives host + a.png, or empty when there is
            // no quote. The array always has two entries.
            queryMessage[0] = ret.Split(new char[] { '<' })[0];
            string[] quoted = ret.Split(new char[] { '\'' });
            queryMessage[1] = quoted.Length > 1 ? "http://2d.4d4c.com/" + quoted[1] : "";

            return queryMessage;
        }
    }
}
