using System.Buffers.Binary;
using System.IO.Compression;

namespace AskaPhotoMod.Core;

/// <summary>24-bit PNGs with the Sub filter; simple and dependency-free.</summary>
internal static class PngEncoder
{
    private static readonly byte[] Signature = [ 137, 80, 78, 71, 13, 10, 26, 10 ];
    private static readonly uint[] CrcTable = BuildCrcTable();

    private const int BytesPerPixel = 3;
    private const byte SubFilter = 1;

    public static byte[] Encode(Frame frame)
    {
        using MemoryStream output = new();

        output.Write(Signature);

        Span<byte> header = stackalloc byte[13];
        BinaryPrimitives.WriteInt32BigEndian(header, frame.Width);
        BinaryPrimitives.WriteInt32BigEndian(header[ 4.. ], frame.Height);
        // Bit depth 8 with colour type 2 means 8-bit truecolour RGB and no alpha. Bytes 10 to 12
        // (compression, filter and interlace) must stay zero.
        header[ 8 ] = 8;
        header[ 9 ] = 2;
        WriteChunk(output, "IHDR", header);

        MemoryStream data = Compress(frame);
        // GetBuffer returns the whole backing array, which can be longer than the written data, so
        // it is cut to Length.
        WriteChunk(output, "IDAT", data.GetBuffer().AsSpan(0, (int)data.Length));
        WriteChunk(output, "IEND", []);

        return output.ToArray();
    }

    /// <summary>
    /// Every row is passed through with the Sub filter (the matching byte of the pixel to the left subtracted,
    /// per colour plane) and then deflated. Neighbouring pixels of similar shade turn into runs of near-zero
    /// bytes, which deflate folds well.
    /// </summary>
    private static MemoryStream Compress(Frame frame)
    {
        // One filter-type byte leads each row, then 3 bytes per pixel. At a width of 1920 that is
        // 5761 bytes.
        byte[] row = new byte[ frame.Width *BytesPerPixel + 1 ];
        row[ 0 ] = SubFilter;

        MemoryStream data = new();
        // leaveOpen keeps data usable after the deflate stream is disposed. Disposing it is what
        // flushes the last block, so data is only returned once the using block ends.
        using (ZLibStream deflate = new(data, CompressionLevel.Fastest, true))
            for (int y = 0; y < frame.Height; y++)
            {
                // The source holds 4 bytes per pixel (RGBA). Alpha is skipped.
                int source = y *frame.Width *4;
                // The Sub filter treats the byte left of the first pixel as zero.
                byte pr = 0, pg = 0, pb = 0;
                for (int x = 0, i = 1; x < frame.Width; x++)
                {
                    // The byte cast wraps modulo 256, so 10 minus 250 is stored as 16.
                    row[ i++ ] = (byte)(frame.Rgba[ source ] - pr);
                    row[ i++ ] = (byte)(frame.Rgba[ source + 1 ] - pg);
                    row[ i++ ] = (byte)(frame.Rgba[ source + 2 ] - pb);
                    pr = frame.Rgba[ source ];
                    pg = frame.Rgba[ source + 1 ];
                    pb = frame.Rgba[ source + 2 ];
                    source += 4;
                }
                deflate.Write(row);
            }

        return data;
    }

    private static void WriteChunk(Stream file, string type, ReadOnlySpan<byte> data)
    {
        Span<byte> size = stackalloc byte[ 4 ];
        BinaryPrimitives.WriteInt32BigEndian(size, data.Length);
        file.Write(size);

        byte[] name = new byte[ 4 ];
        for (int i = 0; i < 4; i++) name[ i ] = (byte)type[ i ];
        file.Write(name);
        file.Write(data);

        // The CRC covers the name and the data, never the length field that precedes them.
        uint crc = Crc(uint.MaxValue, name);
        crc = Crc(crc, data) ^ uint.MaxValue;
        BinaryPrimitives.WriteUInt32BigEndian(size, crc);
        file.Write(size);
    }

    private static uint Crc(uint crc, ReadOnlySpan<byte> bytes)
    {
        foreach (byte b in bytes)
            crc = CrcTable[(int)( ( crc ^ b ) & 0xFF )] ^ (crc >> 8);

        return crc;
    }

    private static uint[] BuildCrcTable()
    {
        uint[] table = new uint[ 256 ];
        for (uint n = 0; n < 256; n++)
        {
            uint c = n;
            for (int k = 0; k < 8; k++)
                c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
            table[ n ] = c;
        }

        return table;
    }
}
