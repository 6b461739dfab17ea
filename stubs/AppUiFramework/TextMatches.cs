// Stand-in for the maker's AppUiFramework.TextMatches: a text cut into the parts that match a
// search text and those that don't, to show the matches highlighted.
using System;
using System.Collections.Generic;

namespace AppUiFramework.TextMatches
{
    public class TextMatch
    {
        public string Text;
        public bool Matches;
    }

    public static class TextMatches
    {
        /// <summary>
        /// The text's parts in order; each occurrence of the filter (ignoring case) is a matching
        /// part. With an empty filter the whole text is one part that doesn't match.
        /// </summary>
        public static List<TextMatch> Get(string text, string filter)
        {
            List<TextMatch> result = new List<TextMatch>();
            text = text ?? string.Empty;
            filter = filter?.Trim();

            int start = 0;
            while (!string.IsNullOrEmpty(filter) && start < text.Length)
            {
                int index = text.IndexOf(filter, start, StringComparison.CurrentCultureIgnoreCase);
                if (index < 0)
                    break;

                if (index > start)
                    result.Add(new TextMatch { Text = text.Substring(start, index - start) });

                result.Add(new TextMatch { Text = text.Substring(index, filter.Length), Matches = true });
                start = index + filter.Length;
            }

            if (start < text.Length || result.Count == 0)
                result.Add(new TextMatch { Text = text.Substring(start) });

            return result;
        }
    }
}
