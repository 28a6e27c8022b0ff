namespace Autodesk.CoordinationModelDB
{
    /// <summary>
    /// Result status of a query.
    /// </summary>
    public enum QueryResult
    {
        /// <summary>
        /// Status kOk.
        /// </summary>
        eOk,

        /// <summary>
        /// Status kUnauthorized.
        /// </summary>
        eUnauthorized,

        /// <summary>
        /// Status kNotFound.
        /// </summary>
        eNotFound,

        /// <summary>
        /// Status kProcessing.
        /// </summary>
        eProcessing,

        /// <summary>
        /// Status kInvalidCurrentVersion.
        /// </summary>
        eInvalidCurrentVersion,

        /// <summary>
        /// Status kInvalidPreviousVersion.
        /// </summary>
        eInvalidPreviousVersion,

        /// <summary>
        /// Status kUnsupportedFormat.
        /// </summary>
        eUnsupportedFormat,

        /// <summary>
        /// Status kNoInternet.
        /// </summary>
        eNoInternet,

        /// <summary>
        /// Status Un-documented.
        /// </summary>
        eUndefined
    }
}
