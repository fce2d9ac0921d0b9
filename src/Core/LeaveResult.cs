/*
 * Holds each restore step that failed on leaving, with its exception.
 */
namespace AskaPhotoMod.Core;

public sealed record RestoreFailure(string Step, Exception Error);

public sealed record LeaveResult(IReadOnlyList<RestoreFailure> Failures);
