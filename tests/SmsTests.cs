/*
 * Checks SMS messages answered without a code lookup: the reply starts by echoing the message id
 * and mobile, then carries a hint. An empty message and a bare "700" ask for a code, five digits
 * fail the length check, and a letter fails the character check.
 */
using Xunit;

[Collection("site")]
public class SmsTests
{
    [Theory]
    [InlineData("", "请直接回复防伪码")]
    [InlineData("700", "请直接回复防伪码")]
    [InlineData("12345", "防伪码长度不正确")]
    [InlineData("700 1234567890123a", "包含错误的字符")]
    public void RepliesWithoutLookup(string message, string reply)
    {
        var xml = Site.Sms("13900000001", message);
        Assert.StartsWith("<?xml version=\"1.0\" encoding=\"gb2312\"?><SmsMessage><MessageID>7</MessageID><Mobile>13900000001</Mobile>", xml);
        Assert.Contains(reply, xml);
    }
}
