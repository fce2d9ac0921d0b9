/*
 * Writes PNG and settings files into the folder held in Path, creating the folder on each write,
 * and registers a written PNG with Steam's screenshot library.
 */
using System;
using System.IO;
using System.Text;
using AskaPhotoMod.Core;
using Il2CppInterop.Runtime;
using Steamworks;

namespace AskaPhotoMod;

internal sealed class PhotoFolder : IOutputPort
{
    private static readonly Encoding Utf8NoBom = new UTF8Encoding(false);

    internal static readonly string SteamTooLarge =
        $"Steam does not keep photos wider than {(int)PhotoModeSession.LargestForSteam}x the screen";

    public string Path { get; set; } = string.Empty;

    public void WritePng(string fileName, byte[] png)
    {
        Directory.CreateDirectory(Path);
        File.WriteAllBytes(System.IO.Path.Combine(Path, fileName), png);
    }

    public void WriteSettings(string fileName, string text)
    {
        Directory.CreateDirectory(Path);
        // UTF-8 without a byte order mark.
        File.WriteAllText(System.IO.Path.Combine(Path, fileName), text, Utf8NoBom);
    }

    public void AddToSteam(string pngFile, int width, int height)
    {
        // The Steam call goes through the IL2CPP runtime, so the calling thread is attached to its
        // domain first.
        IL2CPP.il2cpp_thread_attach(IL2CPP.il2cpp_domain_get());

        string path = System.IO.Path.GetFullPath(System.IO.Path.Combine(Path, pngFile));
        ScreenshotHandle handle = SteamScreenshots.AddScreenshotToLibrary(path, null, width, height);
        // Steam's refusal is turned into an exception for the caller.
        if (handle == ScreenshotHandle.Invalid)
        {
            throw new InvalidOperationException("Steam refused " + path + " for its screenshot library.");
        }
    }
}
