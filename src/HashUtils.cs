using System;
using System.Security.Cryptography;
using System.Text;

public class HashUtils
{
    public static int HashPosition(int x, int y)
    {
        // Not unique: (1, 0) and (0, 31) both give 31.
        return x * 31 + y;
    }

    /// <summary>
    /// Returns the MD5 of the UTF-8 bytes as 32 lowercase hex characters; a null source throws.
    /// </summary>
    public static string GetMD5Hash(string source)
    {
        string hash = String.Empty;

        // Create a new instance of the MD5 object.
        using (MD5 md5Hash = MD5.Create())
        {
            hash = ComputeMD5Hash(md5Hash, source);
        }

        return hash;
    }

    private static string ComputeMD5Hash(MD5 md5Hash, string input)
    {
        // Convert the input string to a byte array and compute the hash.
        byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));

        // Create a new Stringbuilder to collect the bytes
        // and create a string.
        StringBuilder sBuilder = new StringBuilder();

        // Loop through each byte of the hashed data 
        // and format each one as a hexadecimal string.
        for (int i = 0; i < data.Length; i++)
        {
            // x2 pads every byte to two lowercase digits, so 0x0A becomes 0a and the length stays
            // fixed.
            sBuilder.Append(data[i].ToString("x2"));
        }

        // Return the hexadecimal string.
        return sBuilder.ToString();
    }

    // Verify a hash against a string.
    private static bool VerifyMd5Hash(MD5 md5Hash, string input, string hash)
    {
        // Hash the input.
        string hashOfInput = ComputeMD5Hash(md5Hash, input);

        // Create a StringComparer an compare the hashes.
        StringComparer comparer = StringComparer.OrdinalIgnoreCase;

        // Ordinal and case-insensitive, so an uppercase hex string matches the lowercase output.
        if (comparer.Compare(hashOfInput, hash) == 0)
        {
            return true;
        }
        return false;
    }
}
