using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// implementation of MD5 hash
/// </summary>
public class MD5Hasher
{
    /// <summary>
    /// create md5 hash of the string
    /// </summary>
    /// <param name="input">string to be hashed</param>
    /// <returns> 32 character md5 hash</returns>
    public static string GetMd5Hash(string input)
    {

        // Each call creates and disposes its own MD5 instance.
        using (MD5 md5Hash = MD5.Create())
        {

            // A null input throws ArgumentNullException from the UTF-8 encoding step.
            return GetMd5Hash(md5Hash, input);

        }
    }

    //method defined with md5 instance to avoid creation of new instance again and again
    public static string GetMd5Hash(MD5 md5Hash, string input)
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
            // Two zero-padded lowercase hex digits per byte, e.g. 10 gives "0a"; 16 bytes give 32
            // characters.
            sBuilder.Append(data[i].ToString("x2"));
        }

        // Return the hexadecimal string.
        return sBuilder.ToString();
    }

    // Verify a hash against a string.
    /// <summary>
    /// verify the hash of the string
    /// </summary>
    /// <param name="input">string to be hashed</param>
    /// <param name="hash">actual hash</param>
    public static bool VerifyMd5Hash(string input, string hash)
    {
        // Hash the input.
        using (MD5 md5Hash = MD5.Create())
        {
            // Input is encoded as UTF-8, so a stored hash only matches if it was made from UTF-8
            // bytes.
            string hashOfInput = GetMd5Hash(md5Hash, input);

            // Create a StringComparer an compare the hashes.
            StringComparer comparer = StringComparer.OrdinalIgnoreCase;

            // Ordinal ignore-case compare, so "0A1F" matches "0a1f"; a null hash never matches.
            if (comparer.Compare(hashOfInput, hash) == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
