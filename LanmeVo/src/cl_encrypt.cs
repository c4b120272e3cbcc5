using System;
using System.Security.Cryptography;
using System.Text;

namespace LanmeVo
{
    /// <summary>
    /// AES with the key and IV kept here, so the same text always gives the same Base64 payload
    /// (PageWeb re-encrypts a loaded attachment address and must get that address back). It uses no
    /// other app class, as the service builds this same file.
    /// </summary>
    public class cl_encrypt
    {
        static readonly byte[] ib_key = Encoding.UTF8.GetBytes("LanmeVo-eNews-attachment-key-256");
        static readonly byte[] ib_iv = Encoding.UTF8.GetBytes("LanmeVo-eNews-iv");

        public string Encrypt(string as_text)
        {
            using (Aes l_aes = Aes.Create())
            {
                byte[] lb_text = Encoding.UTF8.GetBytes(as_text);
                return Convert.ToBase64String(l_aes.CreateEncryptor(ib_key, ib_iv).TransformFinalBlock(lb_text, 0, lb_text.Length));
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
                    return Encoding.UTF8.GetString(l_aes.CreateDecryptor(ib_key, ib_iv).TransformFinalBlock(lb_all, 0, lb_all.Length));
                }
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
