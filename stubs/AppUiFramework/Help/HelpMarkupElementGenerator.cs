// Stand-in for the maker's AppUiFramework.Help generator: shows the links and bold parts of help
// markup in an AvaloniaEdit text view; clicking a link hands its target to the callback.
using System;
using System.Collections.Generic;

using Avalonia.Input;
using Avalonia.Media;

using AvaloniaEdit.Rendering;

using AppUiFramework.Theme;
using PlasticGui.Help;

namespace AppUiFramework.Help
{
    public class HelpMarkupElementGenerator : VisualLineElementGenerator
    {
        public HelpMarkupElementGenerator(
            List<HelpLink> links, List<HelpFormattedBlock> formattedBlocks, Action<string> onLinkClicked)
        {
            mLinks = links;
            mFormattedBlocks = formattedBlocks;
            mOnLinkClicked = onLinkClicked;
        }

        public override int GetFirstInterestedOffset(int startOffset)
        {
            int result = -1;

            foreach (HelpLink link in mLinks)
                result = First(result, startOffset, link.Offset);

            foreach (HelpFormattedBlock block in mFormattedBlocks)
                result = First(result, startOffset, block.Offset);

            return result;
        }

        public override VisualLineElement ConstructElement(int offset)
        {
            int lineEnd = CurrentContext.VisualLine.LastDocumentLine.EndOffset;

            foreach (HelpLink link in mLinks)
            {
                if (link.Offset == offset)
                    return new MarkupElement(CurrentContext.VisualLine, Clip(link.Length, offset, lineEnd), link.Link, mOnLinkClicked);
            }

            foreach (HelpFormattedBlock block in mFormattedBlocks)
            {
                if (block.Offset != offset)
                    continue;

                return new MarkupElement(CurrentContext.VisualLine, Clip(block.Length, offset, lineEnd), null, null);
            }

            return null;
        }

        static int First(int current, int startOffset, int offset)
        {
            if (offset < startOffset)
                return current;

            return current == -1 ? offset : Math.Min(current, offset);
        }

        static int Clip(int length, int offset, int lineEnd)
        {
            return Math.Max(1, Math.Min(length, lineEnd - offset));
        }

        /// <summary>
        /// A link when it has one, else a bold part.
        /// </summary>
        class MarkupElement : VisualLineText
        {
            internal MarkupElement(VisualLine line, int length, string link, Action<string> onClicked)
                : base(line, length)
            {
                mLink = link;
                mOnClicked = onClicked;
            }

            public override Avalonia.Media.TextFormatting.TextRun CreateTextRun(
                int startVisualColumn, ITextRunConstructionContext context)
            {
                if (mLink == null)
                {
                    TextRunProperties.SetTypeface(new Typeface(
                        TextRunProperties.Typeface.FontFamily, FontStyle.Normal, FontWeight.Bold));
                    return base.CreateTextRun(startVisualColumn, context);
                }

                TextRunProperties.SetForegroundBrush(ThemeBrushes.GetBrush(ThemeBrushes.Name.Link));
                TextRunProperties.SetTextDecorations(TextDecorations.Underline);
                return base.CreateTextRun(startVisualColumn, context);
            }

            protected override void OnQueryCursor(PointerEventArgs e)
            {
                if (mLink == null)
                    return;

                if (e.Source is InputElement element)
                    element.Cursor = new Cursor(StandardCursorType.Hand);
                e.Handled = true;
            }

            protected override void OnPointerPressed(PointerPressedEventArgs e)
            {
                if (mLink == null)
                    return;

                mOnClicked(mLink);
                e.Handled = true;
            }

            readonly string mLink;
            readonly Action<string> mOnClicked;
        }

        readonly List<HelpLink> mLinks;
        readonly List<HelpFormattedBlock> mFormattedBlocks;
        readonly Action<string> mOnLinkClicked;
    }
}
