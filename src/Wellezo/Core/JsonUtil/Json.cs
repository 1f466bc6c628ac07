using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Wellezo.Core.JsonUtil
{
    /// <summary>
    /// JSON text to and from plain objects: objects become Dictionary&lt;string, object&gt;,
    /// arrays List&lt;object&gt;, whole numbers long, other numbers double, and true/false/null
    /// bool and null. Serialize takes those (any IDictionary / IEnumerable, any number) and writes
    /// any other object as its ToString() text.
    /// </summary>
    public static class Json
    {
        /// <summary>
        /// Returns null when the text isn't valid JSON.
        /// </summary>
        public static object Deserialize(string json)
        {
            if (json == null)
            {
                return null;
            }
            try
            {
                var parser = new Parser(json);
                object value = parser.ParseValue();
                parser.SkipWhite();
                // Text left after the first value makes the whole input invalid, so "1 2" returns
                // null.
                return parser.AtEnd ? value : null;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        public static string Serialize(object obj)
        {
            var sb = new StringBuilder();
            WriteValue(sb, obj);
            return sb.ToString();
        }

        internal static void WriteValue(StringBuilder sb, object value)
        {
            if (value == null)
            {
                sb.Append("null");
            }
            else if (value is string || value is char || value is Enum)
            {
                WriteString(sb, value.ToString());
            }
            else if (value is bool)
            {
                sb.Append((bool)value ? "true" : "false");
            }
            else if (value is float || value is double)
            {
                // "R" with the invariant culture round-trips the value and always uses '.' as the
                // decimal point.
                sb.Append(((IFormattable)value).ToString("R", CultureInfo.InvariantCulture));
            }
            else if (value is decimal || value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint || value is long || value is ulong)
            {
                sb.Append(((IFormattable)value).ToString(null, CultureInfo.InvariantCulture));
            }
            else if (value is IDictionary)
            {
                sb.Append('{');
                bool first = true;
                foreach (DictionaryEntry entry in (IDictionary)value)
                {
                    if (!first)
                    {
                        sb.Append(',');
                    }
                    first = false;
                    WriteString(sb, entry.Key.ToString());
                    sb.Append(':');
                    WriteValue(sb, entry.Value);
                }
                sb.Append('}');
            }
            else if (value is IEnumerable)
            {
                sb.Append('[');
                bool first = true;
                foreach (object item in (IEnumerable)value)
                {
                    if (!first)
                    {
                        sb.Append(',');
                    }
                    first = false;
                    WriteValue(sb, item);
                }
                sb.Append(']');
            }
            else
            {
                WriteString(sb, value.ToString());
            }
        }

        internal static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < ' ')
                        {
                            sb.Append("\\u").Append(((int)c).ToString("x4"));
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            sb.Append('"');
        }

        private class Parser
        {
            private readonly string json;
            private int pos;

            public Parser(string json)
            {
                this.json = json;
            }

            public bool AtEnd
            {
                get { return pos >= json.Length; }
            }

            public void SkipWhite()
            {
                while (pos < json.Length && char.IsWhiteSpace(json[pos]))
                {
                    pos++;
                }
            }

            public object ParseValue()
            {
                SkipWhite();
                if (AtEnd)
                {
                    throw new FormatException("Unexpected end of JSON.");
                }
                char c = json[pos];
                // Anything not starting an object, array, string or literal is tried as a number.
                switch (c)
                {
                    case '{': return ParseObject();
                    case '[': return ParseArray();
                    case '"': return ParseString();
                    // Expect matches the whole word, so "tru" fails.
                    case 't': Expect("true"); return true;
                    case 'f': Expect("false"); return false;
                    case 'n': Expect("null"); return null;
                    default: return ParseNumber();
                }
            }

            private Dictionary<string, object> ParseObject()
            {
                var dict = new Dictionary<string, object>();
                pos++;
                SkipWhite();
                // Empty objects and arrays are handled before the loop; a trailing comma such as
                // {"a":1,} fails at the key check.
                if (Peek() == '}')
                {
                    pos++;
                    return dict;
                }
                while (true)
                {
                    SkipWhite();
                    if (Peek() != '"')
                    {
                        throw new FormatException("Expected a key.");
                    }
                    string key = ParseString();
                    SkipWhite();
                    if (Next() != ':')
                    {
                        throw new FormatException("Expected ':'.");
                    }
                    // A repeated key keeps its last value.
                    dict[key] = ParseValue();
                    SkipWhite();
                    char c = Next();
                    if (c == '}')
                    {
                        return dict;
                    }
                    if (c != ',')
                    {
                        throw new FormatException("Expected ',' or '}'.");
                    }
                }
            }

            private List<object> ParseArray()
            {
                var list = new List<object>();
                pos++;
                SkipWhite();
                if (Peek() == ']')
                {
                    pos++;
                    return list;
                }
                while (true)
                {
                    list.Add(ParseValue());
                    SkipWhite();
                    char c = Next();
                    if (c == ']')
                    {
                        return list;
                    }
                    if (c != ',')
                    {
                        throw new FormatException("Expected ',' or ']'.");
                    }
                }
            }

            private string ParseString()
            {
                var sb = new StringBuilder();
                pos++;
                while (true)
                {
                    char c = Next();
                    if (c == '"')
                    {
                        return sb.ToString();
                    }
                    if (c != '\\')
                    {
                        sb.Append(c);
                        continue;
                    }
                    c = Next();
                    switch (c)
                    {
                        case 'b': sb.Append('\b'); break;
                        case 'f': sb.Append('\f'); break;
                        case 'n': sb.Append('\n'); break;
                        case 'r': sb.Append('\r'); break;
                        case 't': sb.Append('\t'); break;
                        case 'u':
                            // Needs four characters after "u", read as one hexadecimal UTF-16
                            // unit.
                            if (pos + 4 > json.Length)
                            {
                                throw new FormatException("Bad \\u escape.");
                            }
                            sb.Append((char)int.Parse(json.Substring(pos, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                            pos += 4;
                            break;
                        // Any other escape keeps the character after the backslash, so \" gives ",
                        // \\ gives \ and \/ gives /.
                        default: sb.Append(c); break;
                    }
                }
            }

            private object ParseNumber()
            {
                int start = pos;
                // Collects a run of number characters and lets the parsers judge it: "12" gives
                // long 12, "1.5" and "1e3" give doubles, and an empty run fails.
                while (pos < json.Length && "+-0123456789.eE".IndexOf(json[pos]) >= 0)
                {
                    pos++;
                }
                string text = json.Substring(start, pos - start);
                long l;
                // Integers too large for long, such as 9223372036854775808, fall through to
                // double.
                if (long.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out l))
                {
                    return l;
                }
                double d;
                if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                {
                    return d;
                }
                throw new FormatException("Bad number '" + text + "'.");
            }

            private void Expect(string word)
            {
                if (string.CompareOrdinal(json, pos, word, 0, word.Length) != 0)
                {
                    throw new FormatException("Expected '" + word + "'.");
                }
                pos += word.Length;
            }

            private char Peek()
            {
                if (AtEnd)
                {
                    throw new FormatException("Unexpected end of JSON.");
                }
                return json[pos];
            }

            private char Next()
            {
                // Running past the end raises FormatException, so unterminated strings and
                // containers are reported as invalid.
                char c = Peek();
                pos++;
                return c;
            }
        }
    }
}
