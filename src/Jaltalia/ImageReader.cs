/*
 * Loads image bytes and turns them into Unity sprites, and reads pixel dimensions without decoding
 * the whole image. With Api.drm off, images are plain files. With it on, a path is tried as a
 * plain file, then as a sibling .dat file, then through ImageFs.fsIndex as an entry inside a
 * shared .dat bundle. Encrypted data is a 4-byte little-endian length followed by AES-CBC
 * ciphertext, which DecryptRJ256 reads from a given offset. ImageFs.initCache has to have run
 * before ReadByte or getSize reaches the index lookup.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;


namespace Jaltalia
{
    // 画像を読み込んでsprite型にして返す。
    // DRMありだったらRJ-256で読み込み、
    // ついでにimageの大きさ、水平ピクセル数垂直ピクセル数も取り出す
    public class ImageReader
    {
        // path (imagePath + /item/xxx.png) を渡すと
        // imagePath + /item/xxx.png
        // imagePath + /item/xxx.dat     DRMあり
        // のどっちか、それが無いとき imagePath + /index.dat + 場所
        // フォルダ＋ファイル名からByte配列を返す
        static public byte[] ReadByte(string path)
        {
            byte[] buffer = null;
            // Assumes a four-character extension such as ".png": "item/a.png" becomes
            // "item/a.dat". A path shorter than four characters makes Substring throw.
            string datPath = path.Substring(0, path.Length - 4) + ".dat";
                         
            if (Api.drm)
            {
                if (File.Exists(path))
                {
                    buffer = File.ReadAllBytes(path);
                }
                else if (File.Exists(datPath))
                {
                    FileStream fs3 = File.OpenRead(datPath);
                    buffer = DecryptRJ256("AES_KEY_16_CHARS", "AES_IV_16_CHARS_", fs3, 0);
                    fs3.Close();
                }
                else
                {
                    // The index key is the path with the persistentDataPath prefix cut off, e.g.
                    // persistentDataPath + "/item/a.png" gives "/item/a.png". A key missing from
                    // fsIndex throws KeyNotFoundException.
                    string f2 = path.Substring(Application.persistentDataPath.Length);

                    ImageFsNode a = ImageFs.fsIndex[f2];

                    FileStream fs3 = File.OpenRead(Application.persistentDataPath + a.fsname + ".dat");
                    // Several images share one bundle file, so decryption starts at this entry's
                    // start offset instead of 0.
                    buffer = DecryptRJ256("AES_KEY_16_CHARS", "AES_IV_16_CHARS_", fs3, a.start);
                    fs3.Close();
                }
            }
            else
            {
                // Without DRM there is no .dat fallback, and a missing file makes ReadAllBytes
                // throw.
                buffer = File.ReadAllBytes(path);
            }
            return buffer;
        }

        // path (imagePath + /item/xxx.png) を渡すと
        // imagePath + /item/xxx.png
        // imagePath + /item/xxx.dat     DRMあり
        // のどっちか、それが無いとき imagePath + /index.dat + 場所
        // フォルダ＋ファイル名からspriteを返す
        static public Sprite ReadPng(string path)
        {
            return ConvertBytesToSprite(ReadByte(path));
        }

        static public Sprite ConvertBytesToSprite(byte[] data)
        {
            // LoadImage resizes the texture to the decoded image, so the 1x1 size only holds until
            // that call.
            Texture2D texture = new Texture2D(1, 1, TextureFormat.DXT1, false);
            ImageConversion.LoadImage(texture, data);
            // The sprite covers the whole texture, and Vector2.zero puts its pivot at the
            // bottom-left corner.
            Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
            texture.wrapMode = TextureWrapMode.Clamp;

            return sprite;
        }


        // 画像が読み込めるかどうかを返す
        static public bool Exists(string path)
        {
            if (Api.drm)
            {
                if (File.Exists(path))
                {
                    return true;
                }
                else if (Path.GetExtension(path) == ".png" && File.Exists(path.Substring(0, path.Length - 4) + ".dat"))
                {
                    return true;
                }
                else
                {
                    string f2 = path.Substring(Application.persistentDataPath.Length);
                    // The null check makes this return false instead of throwing when initCache
                    // has not run.
                    if (ImageFs.fsIndex != null && ImageFs.fsIndex.ContainsKey(f2))
                    {
                        return true;
                    }
                    return false;
                }
            }
            else
            {
                return File.Exists(path);
            }
        }

        // 画像解像度を取る。
        // 画像ファイルの先頭24バイトを読んで、幅と高さを取り出す。
        static public Vector2 getSize(string path)
        {
            byte[] buffer = null;
            string datPath = path.Substring(0, path.Length - 4) + ".dat";

            // Unlike ReadByte, plain and .dat files are tried whether or not Api.drm is set; only
            // the bundle lookup needs DRM.
            if (File.Exists(path))
            {
                // pngがある場合は、普通にファイルの最初の24バイトを読む
                buffer = new byte[24];
                FileStream fs = File.OpenRead(path);
                fs.Read(buffer, 0, 24);
                fs.Close();
            }
            else if (File.Exists(datPath))
            {
                // datPathのファイルを暗号化モードで開く
                FileStream fs3 = File.OpenRead(datPath);
                // Passing 24 decrypts only the first 24 bytes of the image, not the whole length
                // given by the prefix.
                buffer = DecryptRJ256("AES_KEY_16_CHARS", "AES_IV_16_CHARS_", fs3, 0, 24);
                fs3.Close();

            }
            else if (Api.drm)
            {
                string f2 = path.Substring(Application.persistentDataPath.Length);

                if (ImageFs.fsIndex.ContainsKey(f2))
                {
                    ImageFsNode a = ImageFs.fsIndex[f2];
                    FileStream fs3 = File.OpenRead(Application.persistentDataPath + a.fsname + ".dat");
                    buffer = DecryptRJ256("AES_KEY_16_CHARS", "AES_IV_16_CHARS_", fs3, a.start, 24);
                    fs3.Close();
                }
                else
                {
                    return new Vector2(0, 0);
                }
            }
            else
            {
                // A missing image gives a size of (0,0) instead of an exception.
                return new Vector2(0, 0);
            }

            // In a PNG file the IHDR chunk puts the width at bytes 16-19 and the height at bytes
            // 20-23, both big-endian. For example, width bytes 00 00 01 F4 accumulate to 1*256 +
            // 244 = 500.
            int p = 16;
            float w = 0;
            for (int i = 0; i < 4; i++)
            {
                w = w * 256 + buffer[p++];
            }
            float h = 0;
            for (int i = 0; i < 4; i++)
            {
                h = h * 256 + buffer[p++];
            }
            Debug.Log(">path2:" + path + " " + w + " " + h);

            return new Vector2((float)w, (float)h);
        }


        /// <summary>
        /// Seeks to offset, reads a 4-byte plaintext length, then decrypts what follows with AES in
        /// CBC mode. The key and IV are the UTF-8 bytes of the given strings, so the key must be
        /// 16, 24 or 32 bytes and the IV 16. With to_read at -1 the whole plaintext is returned;
        /// otherwise only its first to_read bytes. The caller opens and closes fs.
        /// </summary>
        public static byte[] DecryptRJ256(string prm_key, string prm_iv, FileStream fs, int offset, int to_read = -1)
        {
            //AESオブジェクトを作成
            System.Security.Cryptography.Aes aes = System.Security.Cryptography.Aes.Create();
            aes.Mode = System.Security.Cryptography.CipherMode.CBC;
            aes.Key = System.Text.Encoding.UTF8.GetBytes(prm_key);
            aes.IV = System.Text.Encoding.UTF8.GetBytes(prm_iv);

            //復号する
            System.Security.Cryptography.ICryptoTransform decryptor = aes.CreateDecryptor();

            fs.Seek(offset, SeekOrigin.Begin);
            byte[] size_pack = new byte[4];
            fs.Read(size_pack, 0, 4);

            // Little-endian: bytes 10 27 00 00 give 0x10 + (0x27 << 8) = 16 + 9984 = 10000.
            int size = size_pack[0] + (size_pack[1] << 8) + (size_pack[2] << 16) + (size_pack[3] << 24);

            byte[] ret = null;

            if (to_read == -1)
            {
                ret = new byte[size];
            }
            else
            {
                ret = new byte[to_read];
            }

            // The CryptoStream reads from fs's current position, just after the length prefix, so
            // the ciphertext begins at offset + 4.
            System.Security.Cryptography.CryptoStream cs =
                new System.Security.Cryptography.CryptoStream(
                    fs, decryptor,
                    System.Security.Cryptography.CryptoStreamMode.Read);

            if (to_read == -1)
            {
                cs.Read(ret, 0, size);
            }
            else
            {
                cs.Read(ret, 0, to_read);
            }

            return ret;
        }
    }
}
