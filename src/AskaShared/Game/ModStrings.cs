using System.Collections.Generic;
using System.Globalization;
using System.IO;
using BepInEx.Logging;

namespace AskaShared.Game;

/// <summary>
/// The mod's on-screen texts, read from the embedded strings.txt: one <c>key = text</c> per line, a line
/// starting with # is a comment.
/// </summary>
public static class ModStrings {
    private const string Resource = "AskaShared.Game.strings.txt";

    private static readonly Dictionary<string, string> Texts = new();
    private static readonly HashSet<string> MissingLogged = new();
    private static ManualLogSource? _log;
    private static string _prefix = "";

    /// <summary>
    /// Loads the texts. Missing keys are logged to log, each line starting with prefix.
    /// </summary>
    public static void Init(ManualLogSource log, string prefix) {
        _log = log;
        _prefix = prefix;
        Texts.Clear();
        using var stream = typeof(ModStrings).Assembly.GetManifestResourceStream(Resource);
        if (stream == null) {
            log.LogError($"{prefix} The resource {Resource} is missing; every text shows its key.");
            return;
        }
        using var reader = new StreamReader(stream);
        for (var line = reader.ReadLine(); line != null; line = reader.ReadLine()) {
            line = line.Trim();
            var eq = line.IndexOf('=');
            if (line.StartsWith("#") || eq <= 0) continue;
            Texts[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
        }
    }

    /// <summary>
    /// The key's text formatted with args in the invariant culture. Without args the text is returned as it
    /// stands, so a text that is itself a format (such as value.game_lens) keeps its {0}. A key with no text
    /// returns the key, logged once.
    /// </summary>
    public static string Get(string key, params object[] args) {
        if (!Texts.TryGetValue(key, out var text)) {
            if (MissingLogged.Add(key)) _log?.LogWarning($"{_prefix} No text for '{key}'; the key is shown instead.");
            return key;
        }
        return args.Length == 0 ? text : string.Format(CultureInfo.InvariantCulture, text, args);
    }
}
