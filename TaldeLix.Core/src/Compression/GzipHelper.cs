using System.Buffers;
using System.IO.Compression;
using System.Text;

namespace TaldeLix.Core.Compression;

/// <summary>
/// GZip helpers for the JSON payloads sent over SignalR.
/// </summary>
public static class GzipHelper
{
    /// <summary>
    /// Compresses the UTF-8 bytes of the text.
    /// </summary>
    public static byte[] Compress(string text, CompressionLevel compressionLevel)
    {
        using var output = new MemoryStream();
        using (var gzip = new GZipStream(output, compressionLevel, true))
            gzip.Write(Encoding.UTF8.GetBytes(text));

        return output.ToArray();
    }

    /// <summary>
    /// Decompresses into a buffer rented from ArrayPool&lt;byte&gt;.Shared; only the first length bytes
    /// are data. The caller returns the buffer to the pool.
    /// </summary>
    public static (byte[] buffer, int length) DecompressToRentedBuffer(ReadOnlySpan<byte> compressedData)
    {
        using var input = new MemoryStream(compressedData.ToArray());
        using var gzip = new GZipStream(input, CompressionMode.Decompress);

        var buffer = ArrayPool<byte>.Shared.Rent(Math.Max(256, compressedData.Length * 4));
        var length = 0;
        int read;

        while ((read = gzip.Read(buffer, length, buffer.Length - length)) > 0)
        {
            length += read;
            if (length < buffer.Length) continue;

            var larger = ArrayPool<byte>.Shared.Rent(buffer.Length * 2);
            Buffer.BlockCopy(buffer, 0, larger, 0, length);
            ArrayPool<byte>.Shared.Return(buffer);
            buffer = larger;
        }

        return (buffer, length);
    }
}
