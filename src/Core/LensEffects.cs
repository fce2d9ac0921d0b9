/*
 * Gives each lens effect its slider bounds and its display label, as extension methods on the
 * effect.
 */
namespace AskaPhotoMod.Core;

/// <summary>The slider range and label of each lens effect.</summary>
public static class LensEffects
{
    public static readonly LensEffect[] All =
        [LensEffect.Vignette, LensEffect.FilmGrain, LensEffect.LensDistortion];

    /// <summary>
    /// Only lens distortion can go negative, so it runs from -1 to 1 while the others run from 0 to
    /// 1.
    /// </summary>
    public static float Min(this LensEffect effect) =>
        effect == LensEffect.LensDistortion ? -1f : 0f;

    public static float Max(this LensEffect effect) => 1f;

    /// <summary>
    /// Any value other than vignette or film grain gets the lens distortion label.
    /// </summary>
    public static string Label(this LensEffect effect) => effect switch
    {
        LensEffect.Vignette => "Vignette",
        LensEffect.FilmGrain => "Film grain",
        _ => "Lens distortion",
    };
}
