/*
 * Returns the MD5 of a whole file as 32 lower-case hex characters.
 */
using System.IO;
using System.Security.Cryptography;

namespace DalroRen.Script.Tools
{
    public class MD5Tool : Singleton<MD5Tool>
    {
         /// <summary>
        /// 获得MD5
        /// </summary>
        public string GetMD5(string filePath)
        {
            MD5CryptoServiceProvider get_md5 = new MD5CryptoServiceProvider();
            //获取文件流
            using (FileStream get_file = File.OpenRead(filePath))
            {
                // The whole file is read into memory in one buffer sized by the stream length.
                byte[] get_byte = new byte[get_file.Length];
                //读取文件,将文件以字节方式读取
                get_file.Read(get_byte, 0, get_byte.Length);
                //MD5计算文件流
                byte[] result = get_md5.ComputeHash(get_byte);
                //md5清除此 System.Security.Cryptography.MD5 实例的当前哈希，并准备计算另一个哈希值
                get_md5.Clear();
                //MD5hash。
                string get_md5_str = "";
                for (int i = 0; i < result.Length; i++)
                {
                    // Each byte becomes upper-case hex padded to two digits, so 10 gives 0A, and
                    // the final ToLower turns it into 0a.
                    get_md5_str += result[i].ToString("X").PadLeft(2, '0');
                }
                return get_md5_str.ToLower();
            }
        }
    }
}
