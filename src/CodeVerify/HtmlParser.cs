/*
 * Strips HTML tags from text with one regex, keeping an opening or closing tag only when its name
 * matches a KeepTag name, ignoring case; text between tags stays and null becomes empty.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace QueryCilent.CodeVerify
{
    /// <summary>
    /// 去除网页中的标签，只保留指定的标签
    /// </summary>
    public class HtmlParser
    {
        private readonly string _html;
        private string[] _keepTags = new string[0];

        public HtmlParser(string html)
        {
            _html = html ?? "";
        }

        public void KeepTag(string[] tags)
        {
            _keepTags = tags;
        }

        public string Text()
        {
            return Regex.Replace(_html, @"</?([a-zA-Z][a-zA-Z0-9]*)[^>]*>", m =>
                _keepTags.Any(t => string.Equals(t, m.Groups[1].Value, StringComparison.OrdinalIgnoreCase)) ? m.Value : "");
        }
    }
}
