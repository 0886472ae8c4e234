/*
 * Holds the fields of one incoming WeChat XML message; the page always fills the header fields and
 * fills the others only for the matching message type.
 */
namespace QueryCilent
{
    public class RequestXML
    {
        public string ToUserName;
        public string FromUserName;
        public string CreateTime;
        public string MsgType;
        public string Location_X;
        public string Location_Y;
        public string Scale;
        public string Label;
        public string Content;
        public string PicUrl;
        public string EventKey;
        public string Event;
    }
}
