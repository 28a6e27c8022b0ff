/*
 * Carries the descriptive fields of one linked model view as a plain settable record: its project,
 * item, folder chain, versions, urn, size, instance count and positioning.
 */
namespace Autodesk.CoordinationModelDB
{
    public class ViewData
    {
        /// <summary>
        /// Strings start as "" and counts as 0, so a new instance reads no null until a caller sets
        /// one.
        /// </summary>
        public ViewData()
        {
            ProjectId = "";
            ProjectRegion = "";
            ItemId = "";
            FolderChain = "";
            PathType = "";
            ModelViewUrl = "";
            ModelName = "";
            ViewName = "";
            DataSource = "";
            LatestVersion = "";
            CurrentVersion = "";
            DisplayVersion = "";
            VersionUrn = "";
            Size = "";
            InstancesCount = 0;
            Positioning = 0;
        }

        public string ProjectId { get; set; }

        public string ProjectRegion { get; set; }

        public string ItemId { get; set; }

        public string FolderChain { get; set; }

        public string PathType { get; set; }

        public string ModelViewUrl { get; set; }

        public string ModelName { get; set; }

        public string ViewName { get; set; }

        public string DataSource { get; set; }

        public string LatestVersion { get; set; }

        public string CurrentVersion { get; set; }

        public string DisplayVersion { get; set; }

        public string VersionUrn { get; set; }

        public string Size { get; set; }

        public int InstancesCount { get; set; }

        public int Positioning { get; set; }
    }
}
