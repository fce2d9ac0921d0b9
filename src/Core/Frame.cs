namespace AskaPhotoMod.Core;

/// <summary>One finished frame: tightly packed RGBA bytes, <see cref="Width"/> by <see cref="Height"/>.</summary>
public sealed class Frame
{
    public Frame(int width, int height, byte[] rgba)
    {
        // Needs exactly four bytes per pixel, so 2x3 takes 24 bytes.
        if (rgba.Length != width * height * 4)
            throw new ArgumentException($"{rgba.Length} bytes is not a {width}x{height} RGBA frame", nameof(rgba));
        Width = width;
        Height = height;
        Rgba = rgba;
    }

    public int Width { get; }
    public int Height { get; }
    public byte[] Rgba { get; }
}
