using System.Security.Cryptography;
using System.Text;

namespace Lorleza
{
    /// <summary>
    /// Encrypts text strings using SHA256 algorithm
    /// </summary>
    public class Encrypt
    {
        /// <summary>
        /// Transforms a string type text passed and returns an encrypted SHA256 string
        /// </summary>
        /// <param name="str">A string representing the text you wich to encrypt </param>
        /// <returns>Returns an encrypted text (string) </returns>
        public static string GetSHA256(string str)
        {
            SHA256 sha256 = SHA256.Create();
            // Characters outside ASCII become '?' before hashing, so changing the encoding changes
            // every stored hash.
            ASCIIEncoding encoding = new ASCIIEncoding();
            byte[] stream = null;
            StringBuilder sb = new StringBuilder();

            stream = sha256.ComputeHash(encoding.GetBytes(str));
            // Two lowercase hex digits per byte, so the 32-byte hash becomes a 64-character string
            // that is sent as the login password value.
            for (int i = 0; i < stream.Length; i++) sb.AppendFormat("{0:x2}", stream[i]);

            return sb.ToString();
        }
    }
}
