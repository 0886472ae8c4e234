/*
 * Site is the xUnit collection fixture shared by every test class in the "site" collection. Its
 * constructor runs the serve script when nothing answers on port 8080, then polls until the site
 * replies, and Dispose kills only a process it started itself. The static helpers send the HTTP,
 * SOAP, signed WeChat and GB2312 SMS requests the tests use, and compute the md5 token and sha1
 * signature the site checks.
 */
using System.Diagnostics;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Xunit;

// Starts ./serve when nothing answers on 8080, and stops it after the last test.
public sealed class Site : IDisposable
{
    public static readonly HttpClient Http = new() { BaseAddress = new Uri("http://127.0.0.1:8080/"), Timeout = TimeSpan.FromSeconds(100) };
    /// <summary>
    /// Stays null when a server was already answering, so Dispose then stops nothing.
    /// </summary>
    Process serve;

    /// <summary>
    /// Registers the code-page encodings so that Encoding.GetEncoding("GB2312") in Sms works;
    /// without it only the built-in encodings are available.
    /// </summary>
    static Site() => Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

    public Site()
    {
        // Four folders up from the test binaries is taken as the root that holds serve and run/.
        var root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
        if (!Answers()) serve = Process.Start(new ProcessStartInfo("bash", Path.Combine(root, "serve")) { WorkingDirectory = root });
        // Polls once a second for up to 600 tries. With serve null the pattern is still true, so
        // polling continues; it stops early only once a started process has exited.
        for (var i = 0; i < 600 && serve is not { HasExited: true }; i++)
        {
            if (Ready()) return;
            Thread.Sleep(1000);
        }
        // Reached on timeout or exit, and shows the server log to explain why.
        var log = Path.Combine(root, "run/mono.log");
        throw new Exception("./serve did not start; run/mono.log: " + (File.Exists(log) ? File.ReadAllText(log) : "none"));
    }

    // nginx answers 502 until fastcgi-mono-server4 has loaded the site.
    static bool Ready()
    {
        // Errors from GetStringAsync(...).Result arrive wrapped in AggregateException, for example
        // the 502 noted above, and count as not ready yet.
        try { return Answers() && Get("WeixinService.asmx/TestConn?text=up").Contains("up"); } catch (AggregateException) { return false; }
    }

    static bool Answers()
    {
        // Only a TCP connect is tried, and the socket is closed again at once.
        try { using var c = new TcpClient("127.0.0.1", 8080); return true; } catch (SocketException) { return false; }
    }

    public void Dispose()
    {
        // Kill(true) ends the whole process tree started through bash, not just bash.
        if (serve is { HasExited: false }) serve.Kill(true);
    }

    public static string Get(string path) => Http.GetStringAsync(path).Result;

    public static string Post(string path, byte[] body, string contentType, Encoding reply = null, string soapAction = null)
    {
        var content = new ByteArrayContent(body);
        content.Headers.TryAddWithoutValidation("Content-Type", contentType);
        if (soapAction != null) content.Headers.Add("SOAPAction", soapAction);
        var bytes = Http.PostAsync(path, content).Result.Content.ReadAsByteArrayAsync().Result;
        // Decodes the reply with the given encoding, UTF-8 by default, so Sms can read GB2312
        // replies.
        return (reply ?? Encoding.UTF8).GetString(bytes);
    }

    // A code of the stand-ins' batch from..to that no earlier run has queried.
    public static string Fresh(string batch = "100", int length = 14) =>
        batch + string.Concat(Enumerable.Range(0, length - batch.Length).Select(_ => Random.Shared.Next(10)));

    // QueryCodeService's token for random "r1": md5(random + the appSetting TokenKey, "elrivia").
    public static readonly string Token = Md5("r1elrivia");

    /// <summary>
    /// Lowercase hex of the md5 of the UTF-8 bytes, the form the service compares against.
    /// </summary>
    public static string Md5(string s) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(s))).ToLowerInvariant();

    // WeChat signs a call with sha1 over the sorted token, timestamp and nonce.
    public static string Signed(string timestamp = "1700000000", string nonce = "42")
    {
        var parts = new[] { "YOUR_WECHAT_TOKEN", timestamp, nonce };
        // Ordinal sort puts digits before letters: "1700000000", "42", then the token, so the
        // hashed text is "170000000042" followed by the token.
        Array.Sort(parts, string.CompareOrdinal);
        var sig = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(string.Concat(parts)))).ToLowerInvariant();
        return $"signature={sig}&timestamp={timestamp}&nonce={nonce}";
    }

    /// <summary>
    /// The openid goes in as FromUserName, which the replies echo back as ToUserName; every post
    /// uses the default timestamp and nonce.
    /// </summary>
    public static string WeChat(string openid, string inner) =>
        Post("testweixin.aspx?" + Signed(), Encoding.UTF8.GetBytes(
            $"<xml><ToUserName>svc</ToUserName><FromUserName>{openid}</FromUserName><CreateTime>1700000000</CreateTime>{inner}</xml>"), "text/xml");

    public static string WeChatText(string openid, string text) => WeChat(openid, $"<MsgType>text</MsgType><Content>{text}</Content>");

    /// <summary>
    /// The quoted SOAPAction names the contract and the Query operation in the tempuri.org
    /// namespace.
    /// </summary>
    public static string Soap(string service, string contract, string body) =>
        Post(service, Encoding.UTF8.GetBytes($"<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><Query xmlns=\"http://tempuri.org/\">{body}</Query></s:Body></s:Envelope>"),
            "text/xml; charset=utf-8", null, $"\"http://tempuri.org/{contract}/Query\"");

    public static string Sms(string mobile, string message)
    {
        var gb = Encoding.GetEncoding("GB2312");
        var xml = $"<?xml version=\"1.0\" encoding=\"gb2312\"?><SmsMessage><MessageID>7</MessageID><Mobile>{mobile}</Mobile><Message>{message}</Message><SmsServiceCode>12114</SmsServiceCode><MobaddrName>m</MobaddrName></SmsMessage>";
        // The body is encoded in GB2312 to match its XML declaration, and the reply is decoded
        // with the same encoding.
        return Post("SMService.ashx", gb.GetBytes(xml), "text/xml", gb);
    }
}

/// <summary>
/// xUnit creates one Site for all classes in this collection and disposes it after their last test.
/// </summary>
[CollectionDefinition("site")]
public class SiteCollection : ICollectionFixture<Site> { }
