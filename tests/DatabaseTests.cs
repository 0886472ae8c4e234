using Xunit;

// Calls that read the SQL Server stand-in (stubs/Tds.cs, seeded from stubs/data/seed.sql).
[Collection("site")]
public class DatabaseTests
{
    static string Phone(string code, string encode) => Site.Get($"PhoneService1.asmx/Query?code={code}&phoneNumber=021555&encode={encode}");

    static string PhoneSvc(string code) => Site.Soap("PhoneService.svc", "IPhoneService", $"<code>{code}</code><phoneNumber>021555</phoneNumber>");

    static string ByOpenid(string code) => Site.Get($"QueryCodeService.asmx/QueryCodeByOpenid?code={code}&aid=601&random=r1&token={Site.Token}&xy=31,121&openid=o9");

    [Fact]
    public void PhoneQueryAnswersTheCodesQita() =>
        Assert.Equal("{\"message\":\"正品，示例涂料，2026年批次\"}", Phone("10000000000001", Site.Md5("10000000000001YOUR_SIGN_SALT")));

    [Fact]
    public void PhoneQueryCodeNotInTable() =>
        Assert.Equal("{\"message\":\"\"}", Phone("10000000000099", Site.Md5("10000000000099YOUR_SIGN_SALT")));

    [Fact]
    public void PhoneQueryChecksSignThenLength()
    {
        // A 14-digit code whose sign was hashed without the salt gives "4"; a 13-digit code with a
        // properly salted sign gives "1".
        Assert.Equal("{\"message\":\"4\"}", Phone("10000000000001", Site.Md5("10000000000001")));
        Assert.Equal("{\"message\":\"1\"}", Phone("1000000000001", Site.Md5("1000000000001YOUR_SIGN_SALT")));
    }

    [Fact]
    public void QueryCodeByOpenidAsksTheProcedure()
    {
        var code = Site.Fresh();
        var first = ByOpenid(code);
        // Both calls use the same code; the procedure answers back the @selnum it receives, so the
        // 0 and then 1 are chosen by the site.
        Assert.Contains("\"id\": \"0\"", first);
        Assert.Contains("\"result\": \"Quality Goods\"", first);
        var again = ByOpenid(code);
        Assert.Contains("\"id\": \"1\"", again);
        Assert.Contains("\"result\": \"Take Care\"", again);
    }

    [Fact]
    public void QueryCodeByOpenidNoCode() => Assert.Contains("\"id\": \"-1\"", ByOpenid("777000000000001"));

    [Fact]
    public void FixedReplyReplacesTheSentence()
    {
        Assert.Contains("已通过本平台诚信认证。特约企业特约提示：本品已通过认证。特约商品<", Site.Get($"WeixinService.asmx/Query?code={Site.Fresh("500")}&feature=o9"));
        Assert.Contains("<QueryResult>text;特约企业特约提示：本品已通过认证。</QueryResult>", PhoneSvc(Site.Fresh("500")));
        Assert.Contains("<QueryResult>text;您查询的是 示例企业 正牌出品的 示例涂料 ，谢谢使用。", PhoneSvc(Site.Fresh()));
    }

    [Fact]
    public void VoiceRowTurnsPhoneReplyIntoOldfile()
    {
        var code = Site.Fresh("400");
        Assert.Contains("<QueryResult>oldfile;;3001</QueryResult>", PhoneSvc(code));
        Assert.Contains("<QueryResult>oldfile;该防伪码已经被查询过1次。首次查询时间是", PhoneSvc(code));
        Assert.Contains(";3001</QueryResult>", PhoneSvc(code));
    }
}
