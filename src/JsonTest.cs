/*
 * Holds three string properties, id, result and code, with no logic.
 */
namespace QueryCilent
{
    public class JsonTest
    {
        public string id { get; set; }
        public string result { get; set; }
        public string code { get; set; }
    }
}
