/*
 * Computes the MD5 digest of bytes, or of a string's UTF-8 encoding, and returns it as 32
 * lowercase hexadecimal characters.
 */
using System.Security.Cryptography;
using System.Text;

public class Md5
{
    public static string Encode(byte[] bytes)
    {
        byte[] hashbytes;
        using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
        {
            hashbytes = md5.ComputeHash(bytes);
        }

        StringBuilder sb = new StringBuilder();
        foreach (byte b in hashbytes)
        {
            // "x2" writes each byte as two lowercase hex digits, padded with a leading zero, e.g.
            // 10 gives "0a".
            sb.Append(b.ToString("x2"));
        }

        return sb.ToString();
    }

    public static string Encode(string input)
    {
        return Encode(Encoding.UTF8.GetBytes(input));
    }
}
