/*
 * Builds the privacy statement line: a localized sentence containing two links, one to the privacy
 * policy and one to the terms of service, with addresses supplied by a URL helper. Create
 * assembles a MultiLinkLabel and then restyles its text blocks and link buttons to a tiny font
 * with top alignment.
 */
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Layout;

using AppUiFramework.Controls;
using AppUiFramework.Theme;

using PlasticGui;

namespace PlasticAvalonia.Home.Repositories.Accounts.CreateAccount
{
    internal class PrivacyStatementLabel
    {
        public const string TERMS_OF_SERVICE_URL = "https://legal.example/terms-of-service";
        public const string PRIVACY_POLICY_URL = "https://legal.example/privacy-policy";

        internal static Control Create()
        {
            // The order matters: the MultiLinkLabel constructor below takes, in turn, the
            // localized text, its link strings, and the privacy policy and terms of service
            // addresses.
            string[] texts = new string[]
            {
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.PrivacyPolicyAndToS),
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.PrivacyPolicy),
                UnityUrl.DevOps.GetPrivacyPolicy(),
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.TermsOfService),
                UnityUrl.DevOps.GetTermsOfService()
            };

            // texts[1] and texts[3] are the link captions, and texts[2] and texts[4] are their
            // addresses. Both lists keep the same order, with the privacy policy first.
            MultiLinkLabel label = new(
                texts[0],
                new List<string> { texts[1], texts[3] },
                new List<string> { texts[2], texts[4] });

            SetLinkLabelStyle(label);

            return label;
        }

        /// <summary>
        /// Applied after construction. Every plain text block gets the theme text brush, a tiny
        /// font, top alignment and a 2-unit right gap. Every link button gets the same tiny font,
        /// top alignment for itself and its content, and a 3-unit right gap.
        /// </summary>
        static void SetLinkLabelStyle(MultiLinkLabel multiLinkLabel)
        {
            foreach (TextBlock textBlock in multiLinkLabel.TextBlocks)
            {
                textBlock.Foreground = ThemeBrushes.GetBrush(
                    ThemeBrushes.Name.Text);
                textBlock.FontSize = ThemeFontSizes.GetFontSize(
                    ThemeFontSizes.Name.Tiny);
                textBlock.VerticalAlignment = VerticalAlignment.Top;
                textBlock.Margin = new Avalonia.Thickness(0, 0, 2, 0);
            }

            foreach (Button button in multiLinkLabel.Buttons)
            {
                button.FontSize = ThemeFontSizes.GetFontSize(
                    ThemeFontSizes.Name.Tiny);
                button.VerticalAlignment = VerticalAlignment.Top;
                button.VerticalContentAlignment = VerticalAlignment.Top;
                button.Margin = new Avalonia.Thickness(0, 0, 3, 0);
            }
        }
    }
}
