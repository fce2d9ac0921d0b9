namespace AskaPhotoMod.Core;

/// <summary>
/// Reads the original value when each mutation is recorded and puts everything back in reverse order on
/// demand.
/// </summary>
internal sealed class RestoreLedger
{
    private readonly List<(string, Action)> _steps = new();

    public void Change<T>(string name, Func<T> read, Action<T> write, T value)
    {
        // The original is read before anything is written. If read throws, nothing is recorded and
        // nothing changes.
        T original = read();
        _steps.Add((name, () => write(original)));
        write(value);
    }

    /// <summary>
    /// This captures the original without writing, for changes that are made elsewhere.
    /// </summary>
    public void Record<T>(string name, Func<T> read, Action<T> write)
    {
        T original = read();
        _steps.Add((name, () => write(original)));
    }

    public IReadOnlyList<RestoreFailure> UndoAll()
    {
        List<RestoreFailure> failures = new();
        // Undoing in reverse order returns a value that was changed twice to its first original.
        for (int i = _steps.Count - 1; i >= 0; i--)
            try { _steps[ i ].Item2(); }
            catch (Exception ex) { failures.Add(new RestoreFailure(_steps[ i ].Item1, ex)); }

        // Steps are cleared even when some failed, and failures are not retried.
        _steps.Clear();
        return failures;
    }
}
