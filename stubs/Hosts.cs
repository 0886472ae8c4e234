// Stand-ins for the outside HTTP hosts the site calls (reached through this process as HTTP proxy).
// Not the real hosts.
static class Hosts
{
    public static (int, string, byte[]) Answer(string host, string path, string query, byte[] body) =>
        (404, "text/plain", System.Text.Encoding.UTF8.GetBytes($"no stand-in for {host}{path}"));
}
