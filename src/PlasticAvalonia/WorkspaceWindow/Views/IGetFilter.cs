using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.Views
{
    /// <summary>
    /// Gives a view the text filter its table shows with, so a refill keeps the rows filtered.
    /// </summary>
    internal interface IGetFilter
    {
        Filter Get();
        void Clear();
    }
}
