/*
 * Drives the code-query endpoints over HTTP GET, SOAP and the SMS handler, and checks the text
 * each one returns for fresh, repeated, unknown, cancelled, malformed and over-queried codes.
 * Every test goes through the shared Site fixture, which starts the server once for the whole
 * "site" collection. Site.Fresh gives each test its own random code, so a first query normally
 * meets a code with no earlier count.
 */
using Xunit;

// Code queries that run through QueryPackage and the WCF stand-ins (stubs/data).
[Collection("site")]
public class QueryTests
{
    /// <summary>
    /// The query string is built by interpolation, so code and feature are sent unescaped; feature
    /// is "openid-1" unless a test passes another.
    /// </summary>
    static string Weixin(string code, string feature = "openid-1") => Site.Get($"WeixinService.asmx/Query?code={code}&feature={feature}");

    [Fact]
    public void WeixinQueryFirstThenRepeat()
    {
        // The first call must report an unqueried code, and the second must report exactly one
        // earlier query, with a first-query year equal to the test machine's current year.
        var code = Site.Fresh();
        Assert.Contains("恭喜！所查验的号码，已通过本平台诚信认证。您查询的是示例企业出品的正牌产品。示例涂料<", Weixin(code));
        Assert.Contains($"请注意！该数码已被查询过1次，首次查询时间是{DateTime.Now:yyyy}年", Weixin(code));
    }

    /// <summary>
    /// The "99…" and "30…" rows are well-formed codes answered as not existing and as cancelled; a
    /// code with a letter and a seven-digit code both get the same format message.
    /// </summary>
    [Theory]
    [InlineData("99000000000001", "对不起！您输入的号码不存在。谨防假冒。<")]
    [InlineData("30000000000001", "对不起！您所查验的号码，已被注销。谨防假冒！<")]
    [InlineData("1000000000000x", "您输入的防伪码格式有误")]
    [InlineData("1234567", "您输入的防伪码格式有误")]
    public void WeixinQueryVerdicts(string code, string answer) => Assert.Contains(answer, Weixin(code));

    /// <summary>
    /// Fresh("200") takes a code from batch "200", whose answer carries a label image address after
    /// the semicolon.
    /// </summary>
    [Fact]
    public void WeixinQueryAddsTheLabelImage() =>
        Assert.Contains("彩标商品;http://img.codequery.example/label2.png<", Weixin(Site.Fresh("200")));

    [Fact]
    public void WeixinQueryTooManyTimes()
    {
        var code = Site.Fresh();
        // Nine queries come first, so the tenth call is the one that must be refused as queried
        // too often.
        for (var i = 0; i < 9; i++) Weixin(code);
        Assert.Contains("您的号码已被查询过多次查询", Weixin(code));
    }

    /// <summary>
    /// The reply is XML-wrapped; the pattern wants result 0, a colon and twelve digits between
    /// '&gt;' and '&lt;'.
    /// </summary>
    [Fact]
    public void QueryCodeAnswersResultAndDate() =>
        Assert.Matches(@">0:\d{12}<", Site.Get($"QueryCodeService.asmx/QueryCode?code={Site.Fresh()}&aid=1"));

    /// <summary>
    /// A well-formed but unknown code is answered with the single letter u.
    /// </summary>
    [Fact]
    public void QueryCodeAnswersLetterForUnknown() =>
        Assert.Contains(">u<", Site.Get("QueryCodeService.asmx/QueryCode?code=99000000000001&aid=1"));

    [Fact]
    public void QueryCodeForProductChecksTokenAndAddsProduct()
    {
        // Site.Token is valid only with random=r1; the second call keeps that token but sends
        // random=r2 and must be rejected.
        Assert.Matches(@">0:\d{12};示例涂料<", Site.Get($"QueryCodeService.asmx/QueryCodeForProduct?code={Site.Fresh()}&aid=1&random=r1&token={Site.Token}"));
        Assert.Contains(">error;Error token<", Site.Get($"QueryCodeService.asmx/QueryCodeForProduct?code={Site.Fresh()}&aid=1&random=r2&token={Site.Token}"));
    }

    [Fact]
    public void QueryCodeByOpenidOtherAid()
    {
        var code = Site.Fresh();
        // With aid=5 the JSON still echoes the code but reports id -7 with "The Other Err Code 0".
        var json = Site.Get($"QueryCodeService.asmx/QueryCodeByOpenid?code={code}&aid=5&random=r1&token={Site.Token}&xy=31,121&openid=o1");
        Assert.Contains("\"id\": \"-7\"", json);
        Assert.Contains("\"result\": \"The Other Err Code 0\"", json);
        Assert.Contains($"\"code\": \"{code}\"", json);
    }

    [Fact]
    public void QueryCodeByOpenidWrongToken() =>
        Assert.Contains("\"id\": \"-3\"", Site.Get($"QueryCodeService.asmx/QueryCodeByOpenid?code=1&aid=601&random=r1&token=bad&xy=&openid=o1"));

    [Fact]
    public void PhoneServiceSvcQuery()
    {
        // The same code is sent twice over SOAP: first the full product text, then the repeat
        // notice with a count of 1.
        var code = Site.Fresh();
        Assert.Contains("<QueryResult>text;您查询的是 示例企业 正牌出品的 示例涂料 ，谢谢使用。请放心使用。</QueryResult>",
            Site.Soap("PhoneService.svc", "IPhoneService", $"<code>{code}</code><phoneNumber>021555</phoneNumber>"));
        Assert.Contains("<QueryResult>text;该防伪码已经被查询过1次。首次查询时间是",
            Site.Soap("PhoneService.svc", "IPhoneService", $"<code>{code}</code><phoneNumber>021555</phoneNumber>"));
    }

    [Fact]
    public void PhoneServiceSvcUnknownAndBadLength()
    {
        // The unknown code answers "code;u" with a semicolon, while the three-digit code answers
        // "code:e" with a colon.
        Assert.Contains("<QueryResult>code;u</QueryResult>", Site.Soap("PhoneService.svc", "IPhoneService", "<code>99000000000001</code><phoneNumber>021555</phoneNumber>"));
        Assert.Contains("<QueryResult>code:e</QueryResult>", Site.Soap("PhoneService.svc", "IPhoneService", "<code>123</code><phoneNumber>021555</phoneNumber>"));
    }

    [Fact]
    public void WebServiceSvcQueryReturnsPackage()
    {
        // The reply is a data-contract package; entries are picked by their Info, QueryTargetMold
        // and ReturnMold, and the query mold must be Web.
        var xml = Site.Soap("WebService.svc", "IWebService", $"<IpAddress>127.0.0.1</IpAddress><Code>{Site.Fresh()}</Code><aid>1</aid>");
        Assert.Matches("<d5p1:Info>0</d5p1:Info><d5p1:QueryTargetMold>QueryResult</d5p1:QueryTargetMold><d5p1:ReturnMold>Others</d5p1:ReturnMold>", xml);
        Assert.Contains("<d5p1:Info>示例企业</d5p1:Info><d5p1:QueryTargetMold>Firm</d5p1:QueryTargetMold>", xml);
        Assert.Contains("QueryMold>Web<", xml);
    }

    [Fact]
    public void SmsQueriesFourteenDigitCode()
    {
        var code = Site.Fresh();
        Assert.Contains("<Message>恭喜！您所查询的是示例企业正牌出品的示例涂料，谢谢使用。</Message>", Site.Sms("13900000001", code));
        // The second message puts "700 " before the same code and is still counted as that code's
        // second query.
        Assert.Contains("<Message>请注意！该数码已被查询过1次，首次查询时间是", Site.Sms("13900000001", "700 " + code));
    }

    [Fact]
    public void SmsQueriesFifteenDigitCodeWithLeadingZero() =>
        Assert.Contains("<Message>恭喜！您所查询的是示例企业正牌出品的示例涂料", Site.Sms("13900000001", "0" + Site.Fresh()));

    [Fact]
    public void BlacklistStopsSmsAndWeChat()
    {
        // Mobile 13900000666 and openid "openid-blacklisted" get the too-frequent reply even for a
        // code no one has queried.
        Assert.Contains("<Message>对不起，您查询的过于频繁，请稍后再试。</Message>", Site.Sms("13900000666", Site.Fresh()));
        Assert.Contains("对不起，你查询的过多或者过快了", Site.WeChatText("openid-blacklisted", "1"));
    }
}
