/*
 * Checks the connection probes of three services and the code-format errors of QueryCodeService,
 * using the server started by the shared "site" fixture.
 */
using Xunit;

[Collection("site")]
public class ServiceTests
{
    [Fact]
    public void WeixinTestConnEchoesWithTime() =>
        Assert.Matches(@"Hello World, you said ping @ \S+ \S+", Site.Get("WeixinService.asmx/TestConn?text=ping"));

    /// <summary>
    /// Only the equality of two answers for the same token is checked, not the hash value itself.
    /// </summary>
    [Fact]
    public void QueryCodeServiceTestConnAnswersHash() =>
        Assert.Equal(Site.Get("QueryCodeService.asmx/TestConn?token=abc"), Site.Get("QueryCodeService.asmx/TestConn?token=abc"));

    [Fact]
    public void PhoneServiceHelloWorld() =>
        Assert.Contains(">hello</string>", Site.Get("PhoneService1.asmx/HelloWorld"));

    /// <summary>
    /// A letter or a leading zero gives the wrong-word error, and a valid thirteen-digit code gives
    /// the length error.
    /// </summary>
    [Theory]
    [InlineData("1234567890123a", "error;There is error word(s) in the code!")]
    [InlineData("0123456789012", "error;There is error word(s) in the code!")]
    [InlineData("1234567890123", "error;Error code length!")]
    public void QueryCodeRejectsBadCodes(string code, string answer) =>
        Assert.Contains(answer, Site.Get($"QueryCodeService.asmx/QueryCode?code={code}&aid=1"));
}
