using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace LanmeVo
{
    /// <summary>
    /// AES with the key kept here; the text is Base64 of the IV followed by the cipher text. It uses
    /// no other app class, as the service builds this same file.
    /// </summary>
    public class cl_encrypt
    {
        static readonly byte[] ib_key = Encoding.UTF8.GetBytes("LanmeVo-eNews-attachment-key-256");

        public string Encrypt(string as_text)
        {
            using (Aes l_aes = Aes.Create())
            {
                l_aes.Key = ib_key;
                l_aes.GenerateIV();
                byte[] lb_text = Encoding.UTF8.GetBytes(as_text);
                using (MemoryStream l_ms = new MemoryStream())
                {
                    l_ms.Write(l_aes.IV, 0, l_aes.IV.Length);
                    using (CryptoStream l_cs = new CryptoStream(l_ms, l_aes.CreateEncryptor(), CryptoStreamMode.Write))
                        l_cs.Write(lb_text, 0, lb_text.Length);
                    return Convert.ToBase64String(l_ms.ToArray());
                }
            }
        }

        /// <summary>
        /// Text that is not such a payload (for example with more query text after it) gives "".
        /// </summary>
        public string Decrypt(string as_text)
        {
            try
            {
                byte[] lb_all = Convert.FromBase64String(as_text);
                using (Aes l_aes = Aes.Create())
                {
                    l_aes.Key = ib_key;
                    byte[] lb_iv = new byte[16];
                    Array.Copy(lb_all, lb_iv, 16);
                    l_aes.IV = lb_iv;
                    byte[] lb_text = l_aes.CreateDecryptor().TransformFinalBlock(lb_all, 16, lb_all.Length - 16);
                    return Encoding.UTF8.GetString(lb_text);
                }
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
