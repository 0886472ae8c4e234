/*
 * Checks the site's answers for 15-digit old codes and 12-digit codes through WeChat, SOAP, SMS
 * and query endpoints, which the site resolves through the HTTP host stubs. Those stubs count each
 * code's queries for the life of their process, so a first query answers with the product and a
 * repeat with the earlier count. Unknown codes get each route's own not-found text.
 */
using Xunit;

// 15-digit old codes and 12-digit codes, answered by the HTTP host stand-ins (stubs/Hosts.cs).
[Collection("site")]
public class OutsideHostTests
{
    static string Old() => Site.Fresh("5010", 15);
    static string Twelve() => Site.Fresh("123", 12);
    static string Weixin(string code) => Site.Get($"WeixinService.asmx/Query?code={code}&feature=openid-1");

    [Fact]
    public void WeixinQueryOldCode()
    {
        var code = Old();
        Assert.Contains("您查询的是老码企业出品的正牌产品。老码商品<", Weixin(code));
        // A second query of the same code: Wcf.Count now returns 1.
        Assert.Contains("请注意！该数码已被查询过1次", Weixin(code));
        Assert.Contains("您输入的号码不存在", Weixin("501900000000001"));
    }

    [Fact]
    public void WeixinQueryTwelveDigitCode()
    {
        Assert.Contains("您查询的是示例企业出品的正牌产品。示例商品<", Weixin(Twelve()));
        Assert.Contains("您输入的号码不存在", Weixin("999000000001"));
    }

    [Fact]
    public void QueryCodeOldAndTwelveDigit()
    {
        // A first query of an old code answers count 0 and a 12-digit time; a 12-digit code is
        // refused for its length.
        Assert.Matches(@">0:\d{12}<", Site.Get($"QueryCodeService.asmx/QueryCode?code={Old()}&aid=1"));
        Assert.Contains(">u<", Site.Get("QueryCodeService.asmx/QueryCode?code=501900000000001&aid=1"));
        Assert.Contains(">error;Error code length!<", Site.Get($"QueryCodeService.asmx/QueryCode?code={Twelve()}&aid=1"));
    }

    [Fact]
    public void WebServiceSvcQueryTwelveDigitCode()
    {
        var xml = Site.Soap("WebService.svc", "IWebService", $"<IpAddress>127.0.0.1</IpAddress><Code>{Twelve()}</Code><aid>1</aid>");
        Assert.Contains("<d5p1:Info>0</d5p1:Info><d5p1:QueryTargetMold>QueryResult</d5p1:QueryTargetMold>", xml);
        Assert.Contains("<d5p1:Info>示例商品</d5p1:Info><d5p1:QueryTargetMold>Product</d5p1:QueryTargetMold>", xml);
        Assert.Contains("<d5p1:Info>示例企业</d5p1:Info><d5p1:QueryTargetMold>Firm</d5p1:QueryTargetMold>", xml);
        Assert.DoesNotContain("QueryTargetMold>Others<", xml);
    }

    [Fact]
    public void SmsOldServiceForFifteenDigits()
    {
        var code = Old();
        Assert.Contains("<Message>您所查询的是老码企业出品的老码商品，谢谢使用。</Message>", Site.Sms("13900000002", code));
        // The same code a second time: the SMS service now finds one earlier query and answers
        // with the count and the first query time.
        Assert.Contains("<Message>该数码已被查询过1次", Site.Sms("13900000002", code));
        Assert.Contains("<Message>数据库中无此数码", Site.Sms("13900000002", "501900000000001"));
    }

    [Fact]
    public void SmsTwelveDigitCode()
    {
        Assert.Contains("<Message>恭喜！您所查询的是示例企业正牌出品的示例商品，谢谢使用。</Message>", Site.Sms("13900000002", Twelve()));
        Assert.Contains("<Message>对不起！您输入的号码不存在。谨防假冒。</Message>", Site.Sms("13900000002", "999000000001"));
    }

    [Fact]
    public void WeChatTextQueriesThroughWeixinService()
    {
        var text = Site.WeChatText("openid-2", Site.Fresh());
        Assert.Contains("<MsgType><![CDATA[text]]></MsgType><Content><![CDATA[恭喜！所查验的号码，已通过本平台诚信认证。您查询的是示例企业出品的正牌产品。示例涂料]]>", text);
        var news = Site.WeChatText("openid-2", Site.Fresh("200"));
        Assert.Contains("<Description><![CDATA[恭喜！所查验的号码，已通过本平台诚信认证。您查询的是彩标企业出品的正牌产品。彩标商品]]></Description><PicUrl><![CDATA[http://img.codequery.example/label2.png]]>", news);
        Assert.Contains("<Content><![CDATA[对不起！您输入的号码不存在。谨防假冒。]]>", Site.WeChatText("openid-2", "99000000000001"));
    }

    [Fact]
    public void WeChatTwelveDigitsGet4D4CNews()
    {
        var code = Twelve();
        var news = Site.WeChatText("openid-2", code);
        // The stub page's relative img/<code>.png comes back as an absolute 2d.4d4c.com URL, and
        // the page link carries the code as f.
        Assert.Contains($"<Title><![CDATA[4D4C]]></Title> <Description><![CDATA[正确查询，您查询的是四维企业的四维商品。]]></Description><PicUrl><![CDATA[http://2d.4d4c.com/img/{code}.png]]></PicUrl><Url><![CDATA[http://2d.4d4c.com/s.php?f={code}]]>", news);
        // The 4D4C page counts under "4d4c" plus the code, apart from the product service's count,
        // so only this second page visit shows 1.
        Assert.Contains("<Description><![CDATA[该数码已被查询过1次", Site.WeChatText("openid-2", code));
        // With no known code the page has no img, so PicUrl is empty.
        Assert.Contains("<Description><![CDATA[数据库中无此数码，是假货。]]></Description><PicUrl><![CDATA[]]></PicUrl>", Site.WeChatText("openid-2", "999000000001"));
    }
}
