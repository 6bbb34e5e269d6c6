using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace Sollavo.Util.Web
{
    /// <summary>
    /// Edits the query part of a URL.
    /// </summary>
    public static class URLPath
    {
        /// <summary>
        /// The URL without the query parameters of those names.
        /// </summary>
        public static string RemoveParametersFromUrl(string url, List<string> parameterNames)
        {
            int queryStart = url.IndexOf('?');
            if (queryStart < 0) return url;
            string[] kept = url.Substring(queryStart + 1).Split('&')
                .Where(pair => pair.Length > 0 && !parameterNames.Contains(HttpUtility.UrlDecode(pair.Split('=')[0])))
                .ToArray();
            return url.Substring(0, queryStart) + (kept.Length > 0 ? "?" + string.Join("&", kept) : "");
        }

        /// <summary>
        /// The URL with the parameters added to its query, their values URL-encoded (a null value
        /// as empty). A null URL stays null.
        /// </summary>
        public static string AppendQueryToUrl(string url, Dictionary<string, string> query)
        {
            if (url == null || query.Count == 0) return url;
            string added = string.Join("&", query.Select(pair => HttpUtility.UrlEncode(pair.Key) + "=" + HttpUtility.UrlEncode(pair.Value ?? "")));
            string separator = url.Contains("?") ? (url.EndsWith("?") || url.EndsWith("&") ? "" : "&") : "?";
            return url + separator + added;
        }
    }
}
