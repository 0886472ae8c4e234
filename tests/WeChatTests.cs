/*
 * Covers the WeChat endpoint testweixin.aspx: the signature check on the GET echo and on posts,
 * the reply to each message and event type, and that log files written by the site cannot be
 * fetched over HTTP. Every signed call uses Site's fixed timestamp and nonce.
 */
using Xunit;

[Collection("site")]
public class WeChatTests
{
    [Fact]
    public void ServerCheckEchoesOnlyWhenSigned()
    {
        Assert.Equal("hello123", Site.Get("testweixin.aspx?" + Site.Signed() + "&echoStr=hello123"));
        // Changing only the nonce makes the signature wrong, so echoStr must not come back.
        Assert.DoesNotContain("hello123", Site.Get("testweixin.aspx?" + Site.Signed().Replace("nonce=42", "nonce=43") + "&echoStr=hello123"));
    }

    [Fact]
    public void UnsignedPostGetsNoReply() =>
        Assert.DoesNotContain("<xml>", Site.Post("testweixin.aspx?signature=x&timestamp=1&nonce=2",
            System.Text.Encoding.UTF8.GetBytes("<xml><MsgType>text</MsgType><Content>1</Content></xml>"), "text/xml"));

    [Fact]
    public async Task LogsAreNotServed()
    {
        // A unique user id is placed where the site may log it: as the WeChat sender and as the
        // SOAP phoneNumber with a bad code. None of the four log paths may then return it.
        var user = "user-" + Site.Fresh();
        Assert.Contains(user, Site.WeChatText(user, "1"));
        Site.Soap("PhoneService.svc", "IPhoneService", $"<code>123</code><phoneNumber>{user}</phoneNumber>");
        foreach (var log in new[] { "bugLog.txt", "log.txt", "App_Data/bugLog.txt", "App_Data/log.txt" })
            Assert.DoesNotContain(user, await (await Site.Http.GetAsync(log)).Content.ReadAsStringAsync());
    }

    /// <summary>
    /// Rows cover keyword, menu-number, unknown text, location, image, plain subscribe, subscribe
    /// with a scene key, and SCAN replies.
    /// </summary>
    [Theory]
    [InlineData("<MsgType>text</MsgType><Content>客服电话</Content>", "咨询电话")]
    [InlineData("<MsgType>text</MsgType><Content>星禾</Content>", "星禾微官网")]
    [InlineData("<MsgType>text</MsgType><Content>涂料协会</Content>", "涂料协会微官网")]
    [InlineData("<MsgType>text</MsgType><Content>2</Content>", "21.销售")]
    [InlineData("<MsgType>text</MsgType><Content>24</Content>", "您选择的是 24.管理")]
    [InlineData("<MsgType>text</MsgType><Content>hello</Content>", "我无法识别您输入的内容")]
    [InlineData("<MsgType>location</MsgType><Location_X>31</Location_X><Location_Y>121</Location_Y><Scale>15</Scale><Label>x</Label>", "附近门店")]
    [InlineData("<MsgType>image</MsgType><PicUrl>http://p/1.jpg</PicUrl>", "请保留您的联系代码")]
    [InlineData("<MsgType>event</MsgType><Event>subscribe</Event>", "感谢您关注")]
    [InlineData("<MsgType>event</MsgType><Event>subscribe</Event><EventKey>qrscene_111</EventKey>", "带参数二维码测试完成")]
    [InlineData("<MsgType>event</MsgType><Event>SCAN</Event><EventKey>5</EventKey>", "参数为：5")]
    public void MessagesGetTheirReplies(string message, string reply)
    {
        var xml = Site.WeChat("user-plain", message);
        // The reply must be addressed back to the sender's openid as well as carry the expected
        // text.
        Assert.Contains("<ToUserName><![CDATA[user-plain]]></ToUserName>", xml);
        Assert.Contains(reply, xml);
    }
}
