using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;

namespace Admin.Tests
{
    /// <summary>
    /// The fields a browser would post back from a Web Forms page (inputs in any attribute order, selected options).
    /// </summary>
    public static class ConfForm
    {
        private static string Attr(string tag, string name)
        {
            Match m = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"");
            return m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value) : null;
        }

        public static Dictionary<string, string> Fields(string html)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            foreach (Match m in Regex.Matches(html, "<input[^>]*>"))
            {
                string type = Attr(m.Value, "type") ?? "text", name = Attr(m.Value, "name");
                if (name == null || m.Value.Contains("disabled=\"disabled\"") || type == "image" || type == "submit" || type == "file"
                    || ((type == "checkbox" || type == "radio") && !m.Value.Contains("checked")))
                {
                    continue;
                }
                fields[name] = Attr(m.Value, "value") ?? (type == "checkbox" ? "on" : "");
            }
            foreach (Match m in Regex.Matches(html, "<select[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
            {
                Match sel = Regex.Match(m.Groups[2].Value, "<option[^>]*selected=\"selected\"[^>]*value=\"([^\"]*)\"|<option[^>]*value=\"([^\"]*)\"[^>]*selected=\"selected\"");
                Match first = Regex.Match(m.Groups[2].Value, "<option[^>]*value=\"([^\"]*)\"");
                string v = sel.Success ? sel.Groups[1].Value + sel.Groups[2].Value : (first.Success ? first.Groups[1].Value : null);
                if (v != null)
                {
                    fields[m.Groups[1].Value] = WebUtility.HtmlDecode(v);
                }
            }
            return fields;
        }

        /// <summary>
        /// Loads the page, sets the given fields (a null value removes one) and posts it back; the HTML answered.
        /// </summary>
        public static string PostBack(HttpClient client, string url, params string[] nameValues)
        {
            return PostBackFrom(client, url, client.GetStringAsync(url).Result, nameValues);
        }

        /// <summary>As PostBack, from the page's HTML at hand (the answer of an earlier postback).</summary>
        public static string PostBackFrom(HttpClient client, string url, string html, params string[] nameValues)
        {
            Dictionary<string, string> fields = Fields(html);
            for (int i = 0; i < nameValues.Length; i += 2)
            {
                if (nameValues[i + 1] == null) fields.Remove(nameValues[i]); else fields[nameValues[i]] = nameValues[i + 1];
            }
            return client.PostAsync(url, new FormUrlEncodedContent(fields)).Result.Content.ReadAsStringAsync().Result;
        }

        /// <summary>The text of a label by the end of its id.</summary>
        public static string Label(string html, string id)
        {
            Match m = Regex.Match(html, "<span[^>]*id=\"[^\"]*" + id + "\"[^>]*>([^<]*)</span>");
            return m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value) : null;
        }
    }
}
