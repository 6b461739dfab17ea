using Avalonia.Controls;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters
{
    /// <summary>
    /// A quick filter of a filter popup's left column: a flat button across the column.
    /// </summary>
    internal static class BuildBuiltInFilterButton
    {
        internal static Button Build(string text)
        {
            Button result = BuildSavedFilterButton.Build();
            result.Content = text;
            return result;
        }
    }
}
