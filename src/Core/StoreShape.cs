namespace AskaPhotoMod.Core;

/// <summary>
/// The image shapes a store screenshot is framed for.
/// </summary>
public sealed class StoreShape
{
    public static readonly StoreShape Title = new("Title", 1920, 1080);
    public static readonly StoreShape Header = new("Header", 1300, 372);
    public static readonly StoreShape Thumbnail = new("Thumbnail", 256, 256);

    public static StoreShape[] All { get; } = [ Title, Header, Thumbnail ];

    public string Name { get; }
    public int Width { get; }
    public int Height { get; }

    private StoreShape(string name, int width, int height) => ( Name, Width, Height ) = ( name, width, height );

    /// <summary>The largest rectangle of this shape that fits a screen, centred - what the safe-area guide draws.</summary>
    public GuideRect FitInside(int screenWidth, int screenHeight)
    {
        // The smaller scale is taken so that both sides fit. For Header on a 2560x1440 screen the
        // scale is 2560/1300 ≈ 1.969, giving a height of about 732.6 and y = (1440 − 732.6) / 2 ≈
        // 353.7.
        float scale = Math.Min(screenWidth / (float)Width, screenHeight / (float)Height);
        float width = Width * scale, height = Height * scale;
        return new GuideRect(( screenWidth - width ) / 2f, ( screenHeight - height ) / 2f, width, height);
    }
}
