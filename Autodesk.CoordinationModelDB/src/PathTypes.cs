namespace Autodesk.CoordinationModelDB
{
    /// <summary>
    /// Constants for the path types used in the ModelPathType structure.
    /// </summary>
    public struct PathTypes
    {
        /// <summary>
        /// The Path Type is Relative
        /// </summary>
        public const string Relative = "Relative";

        /// <summary>
        /// The Path Type is Absolute
        /// </summary>
        public const string Absolute = "Absolute";

        /// <summary>
        /// The Path Type is Cloud
        /// </summary>
        public const string Cloud = "Cloud";
    }
}
