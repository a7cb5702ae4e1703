using System.ComponentModel.DataAnnotations;

namespace Studio.Settings;

/// <summary>
/// The archive format of a project uploaded to the master server. ZIP is the one format the
/// suite's archive writer (<c>BR.IO.Compression.ArchiveFormat</c>) writes. The settings screen
/// lists the members by their display names.
/// </summary>
public enum UploadMasterFormatArchive
{
    /// <summary>
    /// A ZIP archive.
    /// </summary>
    [Display(Name = "ZIP")]
    Zip,
}
