namespace Jaltalia.Toc
{
    /// <summary>
    /// A recycled view of the table of contents, rebound to new data by ScrollViewController.
    /// </summary>
    public interface IItemView
    {
        /// <param name="index">Position among its siblings; null leaves the order unchanged.</param>
        void UpdateView(IItemData itemData, int? index = null);
    }
}
