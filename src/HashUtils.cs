using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Digests of strings as lower-case hex of their UTF-8 bytes (level hashes in recordings,
/// request signatures).
/// </summary>
public static class HashUtils
{
    public enum HashType
    {
        MD5,
        SHA1
    }

    public static string GetHashString(string value, HashType hashType)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(value ?? string.Empty);
        byte[] digest = hashType == HashType.MD5 ? MD5.HashData(bytes) : SHA1.HashData(bytes);
        StringBuilder builder = new StringBuilder(digest.Length * 2);
        foreach (byte b in digest)
        {
            builder.Append(b.ToString("x2"));
        }
        return builder.ToString();
    }
}
