/*
 * A hand-rolled JSON reader that scans strings character by character. splitRows cuts the
 * outermost array into one string per object, and grepRawValue pulls one key's raw value out of
 * such a string. The typed grep helpers wrap grepRawValue, convert its text with TryParse or fixed
 * literals, and report failure through their bool result. No parse tree is built, and every '}'
 * outside a string ends a row, so nested objects are split apart rather than kept whole.
 */
using System;
using System.Collections.Generic;

namespace TelroLor
{
    class JSON
    {

        public static List<String> splitRows(String jsonText)
        {
            List<String> rows = new List<string>();

            // find the enclosing [] brackets
            var i0 = jsonText.IndexOf("[");
            var i1 = jsonText.LastIndexOf("]");
            // Returns null when there is no bracketed content; for example "[]" gives i1 == i0 + 1
            // and fails the check.
            if (i1 > i0 + 1 && i0 > -1 && i1 > -1)
                jsonText = jsonText.Substring(i0 + 1, i1 - i0 - 1);
            else
                return null;


            var inString = false;
            var escaping = false;
            var row = "";

            for (var i = 0; i < jsonText.Length; i++)
            {
                var c = jsonText[i];

                // The quote test uses the escape flag left by the previous character, so an
                // escaped quote inside a string does not end it.
                if (!escaping && c == '\"')
                {
                    inString = !inString;
                }


                if (inString || escaping)
                {
                    row += c;
                }
                else if (c == '}')
                {
                    rows.Add(row);
                    row = "";
                }
                else if (c != '{')
                {
                    row += c;
                }

                // Only an unescaped backslash starts an escape, so a pair of backslashes leaves
                // the flag false afterwards.
                escaping = !escaping && c == '\\';
            }

            return rows;
        }


        public static bool grepRawValue(String rowData, String key, out String stringVal)
        {
            stringVal = "";
            // The key must be quoted and directly followed by a colon, with no whitespace. The
            // first match wins, even inside nested text.
            var i0 = rowData.IndexOf("\"" + key + "\":");
            if (i0 == -1)
                return false;

            var escaping = false;
            var inString = false;

            // Skips the key, its two quotes and the colon, landing on the value's first character.
            i0 += key.Length + 3;
            for (var i = i0; i < rowData.Length; i++)
            {
                var c = rowData[i];

                if (!escaping && c == '"')
                {
                    // A quote arriving after the value already started with one closes the string,
                    // so the opening quote is dropped and the scan stops there.
                    if (stringVal.StartsWith("\""))
                    {

                        stringVal = stringVal.Substring(1);
                        break;
                    }
                    inString = !inString;
                }
                else if (!escaping && !inString && c == ',')
                {
                    break;
                }

                // The escapes \r and \n become control characters. Any other escape keeps the
                // character after the backslash, so \" becomes a quote.
                if (escaping && c == 'r')
                    stringVal += "\r";
                else if (escaping && c == 'n')
                    stringVal += "\n";
                else
                    if (!escaping && c == '\\') { }
                else
                    stringVal += c;

                escaping = !escaping && c == '\\';
            }
            // A literal null, an empty value or a quoted "" all count as not found.
            return (stringVal != "null" && stringVal != "");
        }
        public static bool grepString(String jsonRow, String key, out String val)
        {
            var res = grepRawValue(jsonRow, key, out val);
            if (!res)
                val = "";

            return res;
        }

        public static bool grepInt(String jsonRow, String key, out int i)
        {
            i = 0;
            String s;
            // Quoted numbers such as "5" parse too, because the quotes are stripped.
            return grepRawValue(jsonRow, key, out s) && int.TryParse(s, out i);
        }

        public static bool grepLong(String jsonRow, String key, out long l)
        {
            l = 0;
            String s;
            return grepRawValue(jsonRow, key, out s) && long.TryParse(s, out l);
        }

        public static bool grepBool(String jsonRow, String key, out bool b)
        {
            b = false;
            String s;
            if (grepRawValue(jsonRow, key, out s))
            {
                // Accepts true or false in any case, or 1 and 0. Any other text returns false and
                // leaves b false.
                if (s.ToUpper() == "TRUE" || s == "1")
                {
                    b = true;
                    return true;
                }
                if (s.ToUpper() == "FALSE" || s == "0")
                {
                    b = false;
                    return true;
                }
            }



            return false;
        }


        public static bool grepDateTime(String jsonRow, String key, out DateTime dt)
        {
            dt = new DateTime();
            String s;
            if (grepRawValue(jsonRow, key, out s))
            {
                // On failure, dt is left as the default DateTime.
                if (DateTime.TryParse(s, out dt))
                    return true;
            }
            return false;
        }
    }
}
