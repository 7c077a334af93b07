/*
 * Stores values in the underlying INI file in an escaped form, so line breaks, tabs, spaces,
 * backslashes and non-ASCII characters survive. The reading methods turn them back.
 */
using System;

namespace PtxUtils
{
    /// <summary>
    /// Works like an IniFile, but performs escaping on special characters so that section, key, and value
    /// strings are unaffected by into-file representation.
    /// </summary>
    public class EscapedIniFile : IniFile
    {
        public EscapedIniFile(string filename)
            : base(filename)
        {
        }

        public void Write(string section, string key, string value)
        {
            base.Write(section, key, Escape(value));
        }

        public string Read(string section, string key)
        {
            return Unescape(base.Read(section, key));
        }

        public string Read(string section, string key, string defaultValue)
        {
            string value = base.Read(section, key);
            // A missing key yields the supplied default; an empty stored value is still returned
            // as empty, not replaced.
            return value == null ? defaultValue : Unescape(value);
        }

        protected static string Escape(string value)
        {
            string result = "";

            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];

                switch (c)
                {
                    case '\n':
                        result += "\\n";
                        break;
                    case '\r':
                        result += "\\r";
                        break;
                    case '\t':
                        result += "\\t";
                        break;
                    case ' ':
                        result += "\\s";
                        break;
                    default:
                        if (c > 127 || c <= 32 || c == '\\')
                        {
                            result += "\\u" + ((int)c).ToString("x4");
                            break;
                        }
                        result += c;
                        break;
                }
            }

            return result;
        }

        public static string Unescape(string value)
        {
            // A missing key read as null stays null rather than throwing.
            if (value == null) return null;

            string result = "";

            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];

                if (c == '\\')
                {
                    string rest = value.Substring(i + 1);
                    // A backslash at the very end leaves rest empty, so rest[0] throws
                    // IndexOutOfRangeException.
                    char code = rest[0];

                    switch (code)
                    {
                        case '\\':
                            result += "\\";
                            i++;
                            break;
                        case 't':
                            result += "\t";
                            i++;
                            break;
                        case 's':
                            result += " ";
                            i++;
                            break;
                        case 'r':
                            result += "\r";
                            i++;
                            break;
                        case 'n':
                            result += "\n";
                            i++;
                            break;
                        case 'u':
                            result += (char) Convert.ToInt32(rest.Substring(1, 4), 16);
                            i += 5;
                            break;
                    }

                    continue;
                }

                result += c;
            }
            
            return result;
        }
    }

}
