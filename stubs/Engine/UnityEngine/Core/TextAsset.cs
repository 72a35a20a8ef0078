// Stands in for Unity's engine core: TextAsset (a text or binary file under Resources/).
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset() : this("") { }
        public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text); }
        internal TextAsset(byte[] bytes) { data = bytes; }
        public string text { get { return Encoding.UTF8.GetString(data).TrimStart((char)0xFEFF); } }
        public byte[] bytes { get { return data; } }
        public override string ToString() { return text; }
    }
}
