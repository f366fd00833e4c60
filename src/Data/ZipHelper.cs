using System;
using System.IO;
using System.IO.Compression;
using System.Text;

/// <summary>
/// GZip for strings stored in DB: UTF-8 text compressed and written as base64.
/// </summary>
public static class ZipHelper
{
    public static string GZipCompressString(string text)
    {
        byte[] raw = Encoding.UTF8.GetBytes(text ?? string.Empty);
        using (MemoryStream output = new MemoryStream())
        {
            using (GZipStream gzip = new GZipStream(output, CompressionMode.Compress))
            {
                gzip.Write(raw, 0, raw.Length);
            }
            return Convert.ToBase64String(output.ToArray());
        }
    }

    /// <summary>
    /// Reverses GZipCompressString; an empty input gives an empty string.
    /// </summary>
    public static string GZipDecompressString(string base64)
    {
        if (string.IsNullOrEmpty(base64))
        {
            return string.Empty;
        }
        byte[] compressed = Convert.FromBase64String(base64);
        using (MemoryStream input = new MemoryStream(compressed))
        using (GZipStream gzip = new GZipStream(input, CompressionMode.Decompress))
        using (StreamReader reader = new StreamReader(gzip, Encoding.UTF8))
        {
            return reader.ReadToEnd();
        }
    }
}
