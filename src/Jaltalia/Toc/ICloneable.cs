namespace Jaltalia.Toc
{
    /// <summary>
    /// Typed copy of an item; ShowSelectedItem fills the copy with only the chosen children.
    /// </summary>
    public interface ICloneable<T>
    {
        T Clone();
    }
}
