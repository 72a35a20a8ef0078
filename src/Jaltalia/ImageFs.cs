/*
 * Keeps an in-memory index that maps an image name to the bundle file and byte offset holding its
 * data, loaded from and saved to index.json in the image folder. initCache must run before add or
 * save, since both use the static dictionary it creates. ImageReader looks up entries in this same
 * dictionary to find packed .dat data. The index is stored as a base64 string of a BinaryFormatter
 * payload, not as JSON text. md5 returns a lowercase hex digest of a string's UTF-8 bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;


namespace Jaltalia
{
    /// <summary>
    /// One index entry: name is the lookup key, fsname the bundle file stem that ImageReader places
    /// between persistentDataPath and ".dat", start the byte offset where the entry's length prefix
    /// begins, and size the recorded byte count.
    /// </summary>
    [Serializable]
    public class ImageFsNode
    {
        public string name;
        public string fsname;
        public int start;
        public int size;
    }

    // 画像データを1ファイルにまとめて保存する実験だけど
    // あんまり速度向上に寄与しないっぽいので、後に実装したImageReaderを採用する
    public class ImageFs
    {
        /// <summary>
        /// Null until initCache runs. ImageReader looks entries up by the image path with the
        /// persistentDataPath prefix removed.
        /// </summary>
        public static Dictionary<string, ImageFsNode> fsIndex;

        // myData/image/index.json の読み込み
        static public void initCache()
        {
            string path = JaltaliaPath.ImagePath() + "index.json";
            if (File.Exists(path))
            {
                string str;
                str = File.ReadAllText(path);
                // A missing file gives an empty index; an existing file must hold base64 text as
                // written by save, or Convert.FromBase64String throws.
                fsIndex = Deserialize<Dictionary<string, ImageFsNode>>(str);
            }
            else
            {
                fsIndex = new Dictionary<string, ImageFsNode>();
            }
        }

        // 画像ファイルを追加する時に呼ばれる
        static public void add(string name, string wid, int start, int size)
        {
            ImageFsNode r = new ImageFsNode();
            r.name = name;
            r.fsname = wid;
            r.start = start;
            r.size = size;
            // Indexer assignment replaces any earlier entry with the same name instead of throwing
            // on a duplicate.
            fsIndex[name] = r;
        }

        // index.json をファイルに保存
        static public void save()
        {
            Serialize(fsIndex);
            string path = JaltaliaPath.ImagePath() + "index.json";
            File.WriteAllText(path, Serialize(fsIndex));
        }

        static private string Serialize<T>(T obj)
        {
            var binaryFormatter = new BinaryFormatter();
            var memoryStream = new MemoryStream();
            binaryFormatter.Serialize(memoryStream, obj);
            return Convert.ToBase64String(memoryStream.GetBuffer());
        }

        static private T Deserialize<T>(string str)
        {
            var binaryFormatter = new BinaryFormatter();
            var memoryStream = new MemoryStream(Convert.FromBase64String(str));
            return (T)binaryFormatter.Deserialize(memoryStream);
        }

        public static string md5(string str)
        {
            MD5 md5 = MD5.Create();
            byte[] bs = System.Text.Encoding.UTF8.GetBytes(str);
            byte[] hs = md5.ComputeHash(bs);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (byte h in hs)
            {
                // "x2" writes each hash byte as two lowercase hex digits, so the 16-byte MD5
                // digest becomes a 32-character string.
                sb.Append(h.ToString("x2"));
            }
            return sb.ToString();
        }

    }

}
