namespace Jaltalia.Toc
{
    /// <summary>
    /// Data of one row of the table of contents (BlockItem, ChapterItem, SectionItem, TermItem).
    /// The views take it in UpdateView and cast it to their own item type at once.
    /// </summary>
    public interface IItemData
    {
    }
}
