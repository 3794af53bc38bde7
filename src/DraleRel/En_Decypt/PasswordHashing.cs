using System.Security.Cryptography;
using System.Text;

namespace DraleRel.En_Decypt;

/// <summary>
/// Encrypts the passwords and values kept in the settings (AES, Base64 text).
/// </summary>
public static class PasswordHashing
{
    private static readonly byte[] Salt = Encoding.UTF8.GetBytes("DraleRel.Settings");

    public static string Encrypt(string plainText)
    {
        // Null or empty maps to empty in both directions, so an unset setting round-trips
        // unchanged.
        if (string.IsNullOrEmpty(plainText)) return string.Empty;
        using var aes = CreateAes();
        var bytes = Encoding.UTF8.GetBytes(plainText);
        return Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(bytes, 0, bytes.Length));
    }

    public static string Decrypt(string cipherText)
    {
        if (string.IsNullOrEmpty(cipherText)) return string.Empty;
        using var aes = CreateAes();
        // Text that is not valid Base64 throws FormatException here.
        var bytes = Convert.FromBase64String(cipherText);
        return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(bytes, 0, bytes.Length));
    }

    private static Aes CreateAes()
    {
        var aes = Aes.Create();
        using var derive = new Rfc2898DeriveBytes(GlobalVariables.ProductKey, Salt, 10000);
        // Key and IV are read in turn from one derived stream, first 32 bytes then 16. Changing
        // the salt, the iteration count or this order makes values already stored unreadable.
        aes.Key = derive.GetBytes(32);
        aes.IV = derive.GetBytes(16);
        return aes;
    }
}
