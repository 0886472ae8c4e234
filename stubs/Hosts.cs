// Stand-ins for the outside HTTP hosts the site calls, reached through this process as the site's
// HTTP proxy (the code-type check is called directly). Not the real hosts. Old codes: data/oldcodes.json.
//   /api/Default/Get?codeStr=                                  the code-type check: "false" for a 15-digit old code
//   www.oldcode-service.example /wlzs/wlser/Service.asmx/getOldDate  the old-code service (JSON in [ ])
//   products.example /Wlser/Service.asmx/getOldProduct_12       the 12-digit product service (JSON)
//   verify.example /sms/querydSMSapi.php                        the old SMS query service (GB2312)
//   2d.4d4c.com /s.php                                          the 4D4C page for 12-digit codes (HTML; a label image for known codes)
using System.Text;
using System.Text.Json;
using System.Web;

static class Hosts
{
    public static (int, string, byte[]) Answer(string host, string path, string query, byte[] body)
    {
        var args = HttpUtility.ParseQueryString(query ?? "");
        var form = HttpUtility.ParseQueryString(Encoding.Latin1.GetString(body), host == "verify.example" ? Encoding.GetEncoding("GB2312") : Encoding.UTF8);
        var old = Wcf.Data("oldcodes.json");
        switch (host + path)
        {
            case var p when p.EndsWith("/api/Default/Get"):
                var code = args["codeStr"] ?? "";
                return Text(code.Length == 15 && old.GetProperty("tables").EnumerateArray().Any(t => t.GetProperty("table").GetString() == code.Substring(0, 3)) ? "false" : "true");
            case "www.oldcode-service.example/wlzs/wlser/Service.asmx/getOldDate":
                var json = "";
                if (OldCode(old, args["table"], args["code"]) is { } found)
                {
                    var (count, first) = Wcf.Count(args["table"] + args["code"]);
                    json = JsonSerializer.Serialize(new { code = args["table"] + args["code"], found.comp, found.product, found.pcode, snum = Math.Min(count, 9).ToString(), sdate = first.ToString("yyyy-MM-dd HH:mm:ss") });
                }
                return Text($"<?xml version=\"1.0\" encoding=\"utf-8\"?><string xmlns=\"http://tempuri.org/\">[{json}]</string>");
            case "products.example/Wlser/Service.asmx/getOldProduct_12":
                var pid = form["pid"] ?? "";
                if (pid.Length != 12 || Find(old.GetProperty("twelve").EnumerateArray(), pid) is not { } item) return Text("{}");
                var (snum, sdate) = Wcf.Count(pid);
                return Text(JsonSerializer.Serialize(new { code = pid, item.comp, item.product, item.pcode, snum = snum.ToString(), sdate = sdate.ToString("yyyy-MM-dd HH:mm:ss") }));
            case "verify.example/sms/querydSMSapi.php":
                var message = form["Message"] ?? "";
                var verdict = "数据库中无此数码，谨防假冒。";
                if (message.Length == 15 && OldCode(old, message.Substring(0, 3), message.Substring(3)) is { } sms)
                {
                    var (times, since) = Wcf.Count(message);
                    verdict = times == 0 ? $"您所查询的是{sms.comp}出品的{sms.product}，谢谢使用。" : $"该数码已被查询过{times}次，首次查询时间是{since:yyyy年M月d日}，谨防假冒。";
                }
                return (200, "text/html; charset=gb2312", Encoding.GetEncoding("GB2312").GetBytes("!!--begin--!!" + verdict + "*!!--end--!!"));
            case "2d.4d4c.com/s.php":
                var f = form["f"] ?? "";
                var page = "数据库中无此数码，是假货。";
                var label = "";
                if (f.Length == 12 && Find(old.GetProperty("twelve").EnumerateArray(), f) is { } known)
                {
                    var (n, at) = Wcf.Count("4d4c" + f);
                    page = n == 0 ? $"正确查询，您查询的是{known.comp}的{known.product}。" : $"该数码已被查询过{n}次，首次查询时间：{at:yyyy-MM-dd HH:mm}。";
                    label = $"<img src='img/{HttpUtility.UrlEncode(f)}.png'>";
                }
                return Text($"<html><body><p>{page}</p>{label}</body></html>", "text/html; charset=utf-8");
        }
        return (404, "text/plain", Encoding.UTF8.GetBytes($"no stand-in for {host}{path}"));
    }

    static (int, string, byte[]) Text(string s, string type = "text/plain; charset=utf-8") => (200, type, Encoding.UTF8.GetBytes(s));

    static (string comp, string product, string pcode)? OldCode(JsonElement old, string table, string code) =>
        Find(old.GetProperty("tables").EnumerateArray().Where(t => t.GetProperty("table").GetString() == table), code);

    // The comp, product and pcode of the batch that holds a code, or null.
    static (string comp, string product, string pcode)? Find(IEnumerable<JsonElement> batches, string code)
    {
        var b = Wcf.Batch(batches, code ?? "");
        return b.ValueKind == JsonValueKind.Undefined ? null : (b.GetProperty("comp").GetString(), b.GetProperty("product").GetString(), b.GetProperty("pcode").GetString());
    }
}
