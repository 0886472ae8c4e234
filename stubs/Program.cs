// Stand-ins for the outside services the site calls; not the real services. One process:
// 127.0.0.1:8090 answers the WCF services' SOAP calls (Wcf.cs) and, as the site's HTTP proxy, the
// outside HTTP hosts (Hosts.cs); 127.0.0.1:14330 stands in for SQL Server (Tds.cs).
// Data is read from data/ under the working folder; what the services are sent is logged beside it.
using System.Text;

Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
Tds.Start(Path.Combine("data", "seed.sql"));
var builder = WebApplication.CreateSlimBuilder();
builder.Logging.ClearProviders();
builder.WebHost.UseUrls("http://127.0.0.1:8090");
var app = builder.Build();
app.Run(async ctx =>
{
    var buffer = new MemoryStream();
    await ctx.Request.Body.CopyToAsync(buffer);
    var body = buffer.ToArray();
    var action = ctx.Request.Headers["SOAPAction"].ToString().Trim('"');
    var (status, type, bytes) = action.Length > 0
        ? Wcf.Answer(action, body)
        : Hosts.Answer(ctx.Request.Host.Host, ctx.Request.Path, ctx.Request.QueryString.Value, body);
    ctx.Response.StatusCode = status;
    ctx.Response.ContentType = type;
    await ctx.Response.Body.WriteAsync(bytes);
});
app.Run();
