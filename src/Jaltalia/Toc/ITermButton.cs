namespace Jaltalia.Toc
{
    /// <summary>
    /// A cell of a section's term grid (TermButton or the filler EmptyTermButton), whose bottom
    /// corners Section rounds on the last row.
    /// </summary>
    public interface ITermButton
    {
        void SetBottomLeftRoundShape();
        void SetBottomRightRoundShape();
    }
}
