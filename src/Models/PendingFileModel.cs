/*
 * Holds a file chosen but not yet sent, where Size comes from the caller and FormattedSize is
 * recomputed on each read.
 */
using Avalonia.Platform.Storage;
using AI.Utils;
namespace AI.Models;
public class PendingFileModel
{
    public required IStorageFile StorageFile { get; set; }
    public string Name => StorageFile?.Name ?? string.Empty;
    public long Size { get; set; }
    public string FormattedSize => FileUnit.FormatFileSize(Size);
}
