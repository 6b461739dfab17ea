// Stand-in for the maker's PlasticGui.Help markup: a text with links written [text](target) and
// bold parts written **text**, turned into clean text plus the places of its links and bold parts.
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace PlasticGui.Help
{
    public class HelpLink
    {
        public int Offset;
        public int Length;
        public string Link;
    }

    public class HelpFormattedBlock
    {
        public int Offset;
        public int Length;
    }

    public class HelpData
    {
        public string CleanText;
        public List<HelpLink> Links = new List<HelpLink>();
        public List<HelpFormattedBlock> FormattedBlocks = new List<HelpFormattedBlock>();
    }

    public static class HelpMarkupParser
    {
        public enum Platform { Windows, Mac, Linux }

        public static Platform CurrentPlatform
        {
            get
            {
                if (Codice.Utils.PlatformIdentifier.IsWindows())
                    return Platform.Windows;
                return Codice.Utils.PlatformIdentifier.IsMac() ? Platform.Mac : Platform.Linux;
            }
        }

        /// <summary>
        /// The markup is the same on every platform, so the platform picks nothing here.
        /// </summary>
        public static HelpData GetHelpDataFromMarkup(string markup, Platform platform)
        {
            HelpData result = new HelpData();
            StringBuilder text = new StringBuilder();
            int last = 0;

            foreach (Match match in MARKUP.Matches(markup))
            {
                text.Append(markup, last, match.Index - last);
                last = match.Index + match.Length;

                if (match.Groups["bold"].Success)
                {
                    result.FormattedBlocks.Add(new HelpFormattedBlock
                    {
                        Offset = text.Length,
                        Length = match.Groups["bold"].Length
                    });
                    text.Append(match.Groups["bold"].Value);
                    continue;
                }

                result.Links.Add(new HelpLink
                {
                    Offset = text.Length,
                    Length = match.Groups["text"].Length,
                    Link = match.Groups["target"].Value
                });
                text.Append(match.Groups["text"].Value);
            }

            text.Append(markup, last, markup.Length - last);
            result.CleanText = text.ToString();
            return result;
        }

        static readonly Regex MARKUP = new Regex(
            @"\*\*(?<bold>.+?)\*\*|\[(?<text>[^\]]+)\]\((?<target>[^)]+)\)");
    }
}
