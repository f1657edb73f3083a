using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace com.jallarel.dotnet.stocksrf.utils
{
    /// <summary>
    /// Turns an RTF text (X3 comments) into plain text; other text is returned unchanged.
    /// </summary>
    public static class RichTextStripper
    {
        /// <summary>
        /// Alternatives in order: control word with optional signed number and one trailing space,
        /// \'hh hex byte, control symbol, brace, raw line break, any other character; raw line
        /// breaks match but are never appended.
        /// </summary>
        private static readonly Regex Token = new Regex(@"\\([a-z]+)(-?\d+)? ?|\\'([0-9a-f]{2})|\\([^a-z])|([{}])|\r?\n|(.)", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private static readonly HashSet<string> Destinations = new HashSet<string>
        {
            "fonttbl", "colortbl", "stylesheet", "info", "pict", "header", "footer", "listtable", "listoverridetable", "generator", "themedata", "datastore", "latentstyles"
        };

        public static string StripRichTextFormat(string text)
        {
            if (text == null || !text.TrimStart().StartsWith(@"{\rtf"))
                return text;

            var result = new StringBuilder();
            // Each { saves the current skip flag and each } restores it, so a skip set inside a
            // group ends with that group; an unmatched } resets to not skipping.
            var skipped = new Stack<bool>();
            bool skip = false;
            int ucSkip = 0;
            foreach (Match m in Token.Matches(text))
            {
                string word = m.Groups[1].Value, hex = m.Groups[3].Value, symbol = m.Groups[4].Value, brace = m.Groups[5].Value;
                if (brace == "{") { skipped.Push(skip); continue; }
                if (brace == "}") { skip = skipped.Count > 0 && skipped.Pop(); continue; }
                if (symbol == "*" || Destinations.Contains(word)) { skip = true; continue; }
                if (ucSkip > 0 && word.Length == 0 && m.Value != "\n" && m.Value != "\r\n") { ucSkip--; continue; }
                if (skip) continue;
                if (word == "par" || word == "line") result.AppendLine();
                else if (word == "tab") result.Append('\t');
                else if (word == "u") { result.Append((char)(ushort)short.Parse(m.Groups[2].Value)); ucSkip = 1; }
                else if (hex.Length > 0) result.Append(Encoding.GetEncoding(1252).GetString(new[] { Convert.ToByte(hex, 16) }));
                else if (symbol.Length > 0) result.Append(symbol == "~" ? " " : symbol);
                else if (m.Groups[6].Success) result.Append(m.Value);
            }
            return result.ToString().Trim();
        }
    }
}
