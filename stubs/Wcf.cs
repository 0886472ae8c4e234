// Stand-ins for the five outside WCF services (basicHttpBinding, SOAP 1.1), chosen by SOAPAction:
// NewCodeQuery IService.Query (14-digit codes, data/codes.json, queries counted per code),
// QueryService IQueryService.Query (product details, data/products.json),
// LogService IQueryLogService.Insert and AdminLogService ILogService.InsertSystemLog (kept in
// querylog.log and systemlog.log), and FliterService IQueryFliterService.GetBlackNoteList
// (data/blacklist.json). Not the real services.
using System.Security;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;

static class Wcf
{
    const string Contracts = "http://schemas.datacontract.org/2004/07/";
    static readonly Dictionary<string, (int Count, DateTime First)> queried = new();

    public static (int, string, byte[]) Answer(string action, byte[] request)
    {
        var body = XDocument.Parse(Encoding.UTF8.GetString(request)).Descendants().First(e => e.Name.LocalName == "Body").Elements().First();
        string Arg(string name) => body.Descendants().FirstOrDefault(e => e.Name.LocalName == name)?.Value;
        var operation = action.Substring(action.LastIndexOf('/') + 1);
        string result;
        switch (action)
        {
            case "http://tempuri.org/IService/Query":
                result = Escape(QueryCode(Arg("Code")));
                break;
            case "http://tempuri.org/IQueryService/Query":
                result = Products(int.Parse(Arg("productId")));
                break;
            case "http://tempuri.org/IQueryLogService/Insert":
                Log("querylog.log", body);
                result = "true";
                break;
            case "http://tempuri.org/ILogService/InsertSystemLog":
                Log("systemlog.log", body);
                result = null;
                break;
            case "http://tempuri.org/IQueryFliterService/GetBlackNoteList":
                result = $"<{operation}Result xmlns:a=\"{Contracts}ElriVia.Query.Log\">" + string.Concat(
                    Data("blacklist.json").EnumerateArray().Select(n =>
                        $"<a:BlackNote><a:Feature>{Escape(n.GetProperty("feature").GetString())}</a:Feature><a:Mold>{n.GetProperty("mold").GetString()}</a:Mold></a:BlackNote>"))
                    + $"</{operation}Result>";
                return Envelope(operation, result, true);
            default:
                return (500, "text/xml", Encoding.UTF8.GetBytes($"<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><s:Fault><faultcode>s:Client</faultcode><faultstring>no operation {Escape(action)}</faultstring></s:Fault></s:Body></s:Envelope>"));
        }
        return Envelope(operation, result, false);
    }

    static (int, string, byte[]) Envelope(string operation, string result, bool whole)
    {
        var inner = whole ? result : result == null ? "" : $"<{operation}Result>{result}</{operation}Result>";
        var xml = "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>"
            + $"<{operation}Response xmlns=\"http://tempuri.org/\">{inner}</{operation}Response></s:Body></s:Envelope>";
        return (200, "text/xml; charset=utf-8", Encoding.UTF8.GetBytes(xml));
    }

    public static JsonElement Data(string file) => JsonDocument.Parse(File.ReadAllText(Path.Combine("data", file))).RootElement;

    static string Escape(string s) => SecurityElement.Escape(s ?? "");

    static void Log(string file, XElement body)
    {
        lock (queried) File.AppendAllText(file, DateTime.Now.ToString("s") + " " + body.ToString(SaveOptions.DisableFormatting) + "\n");
    }

    // The reply fields: result; first query time; product id; batch; "2" when the label has a colour
    // image, else "1"; that image; the colour; two more images.
    static string QueryCode(string code)
    {
        if (code == null || code.Length != 14 || !code.All(char.IsAsciiDigit)) return "e";
        var batch = Batch(Data("codes.json").EnumerateArray(), code);
        if (batch.ValueKind == JsonValueKind.Undefined) return "u";
        if (batch.TryGetProperty("cancelled", out var cancelled) && cancelled.GetBoolean()) return "d";
        var seen = Count(code);
        string Field(string name) => batch.TryGetProperty(name, out var v) ? v.GetString() : "";
        var image = Field("image");
        return string.Join(";", Math.Min(seen.Count, 9).ToString(), seen.First.ToString("yyyyMMddHHmm"),
            batch.GetProperty("product").GetInt32().ToString(), batch.GetProperty("from").GetString(), image.Length > 0 ? "2" : "1",
            image, Field("colour"), Field("image2"), Field("image3"));
    }

    // The batch (from..to) of a list that holds a code, or an Undefined element.
    public static JsonElement Batch(IEnumerable<JsonElement> batches, string code) => batches.FirstOrDefault(b =>
        string.CompareOrdinal(code, b.GetProperty("from").GetString()) >= 0 && string.CompareOrdinal(code, b.GetProperty("to").GetString()) <= 0);

    // How often a code was queried before, and when first; each call counts one more.
    public static (int Count, DateTime First) Count(string key)
    {
        lock (queried)
        {
            var seen = queried.TryGetValue(key, out var s) ? s : (Count: 0, First: DateTime.Now);
            queried[key] = (seen.Count + 1, seen.First);
            return seen;
        }
    }

    static string Products(int productId)
    {
        var a = $"{Contracts}QueryService";
        var items = new List<(string Info, string Target, string Return)>();
        var contestId = 0;
        if (Data("products.json").TryGetProperty(productId.ToString(), out var p))
        {
            contestId = p.GetProperty("contestId").GetInt32();
            items.Add((p.GetProperty("firm").GetString(), "Firm", "None"));
            items.Add((p.GetProperty("product").GetString(), "Product", "None"));
            items.Add((p.GetProperty("series").GetString(), "Series", "None"));
            items.AddRange(p.GetProperty("lines").EnumerateArray().Select(l => (l.GetString(), "Others", "Text")));
        }
        return string.Concat(items.Select(i =>
            $"<a:ShowenInfo xmlns:a=\"{a}\"><a:ContestId>{contestId}</a:ContestId><a:Info>{Escape(i.Info)}</a:Info><a:QueryTargetMold>{i.Target}</a:QueryTargetMold><a:ReturnMold>{i.Return}</a:ReturnMold></a:ShowenInfo>"));
    }
}
