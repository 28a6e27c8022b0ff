namespace Autodesk.CoordinationModelDB
{
    /// <summary>
    /// Interface for Navisworks Link information without reliance on specific UI framework implementations.
    /// Implementations will have wrapper classes that implement this interface for different UI frameworks
    /// (WPF, etc.) to expose Link Settings for Navisworks external references.
    /// </summary>
    public interface INavisworksLinkStatus
    {
        /// <summary>
        /// Gets the name of the link, which can have been changed by the user.
        /// </summary>
        string LinkName { get; set; }

        /// <summary>
        /// Gets the saved path of the link as it appears on disk (as node display name).
        /// </summary>
        string SavedPath { get; set; }

        /// <summary>
        /// Gets how the linked files are saved: absolute or relative path.
        /// </summary>
        NavisworksLinkPathType SavedPathType { get; set; }

        /// <summary>
        /// Gets the absolute path of the link as it appears on disk.
        /// </summary>
        string AbsolutePath { get; set; }

        /// <summary>
        /// Gets the file size of the link in bytes.
        /// </summary>
        long FileSizeBytes { get; set; }

        /// <summary>
        /// Gets the status of the link.
        /// </summary>
        NavisworksLinkStatusType Status { get; set; }

        /// <summary>
        /// Gets how the link is positioned: Origin to Origin or Shared.
        /// </summary>
        NavisworksLinkPositionType Positioning { get; set; }

        /// <summary>
        /// Gets the instances of the link in the current project.
        /// </summary>
        int InstancesCount { get; set; }
    }

    /// <summary>
    /// Enumeration of possible link statuses.
    /// </summary>
    public enum NavisworksLinkStatusType
    {
        /// <summary>
        /// File not found.
        /// </summary>
        NotFound = 0,

        /// <summary>
        /// File found.
        /// </summary>
        Found = 1,

        /// <summary>
        /// Link unloaded.
        /// </summary>
        Unloaded = 2,

        /// <summary>
        /// Link loaded.
        /// </summary>
        Loaded = 3,

        /// <summary>
        /// Error opening link.
        /// </summary>
        ErrorOpening = 4
    }

    /// <summary>
    /// Enumeration of possible link path types.
    /// </summary>
    public enum NavisworksLinkPathType
    {
        /// <summary>
        /// Absolute path.
        /// </summary>
        Absolute = 0,

        /// <summary>
        /// Relative path.
        /// </summary>
        Relative = 1
    }

    /// <summary>
    /// Enumeration of possible link positioning types.
    /// </summary>
    public enum NavisworksLinkPositionType
    {
        /// <summary>
        /// Origin to Origin positioning.
        /// </summary>
        OriginToOrigin = 0,

        /// <summary>
        /// Shared coordinate positioning.
        /// </summary>
        Shared = 1
    }
}
