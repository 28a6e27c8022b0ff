namespace AlviRia.Sigma.Integrations.Revit2026
{
    /// <summary>
    /// The ids of the adjacent elements that ExportConfigurationData gives every room type: 1 for its
    /// walls (by length), 2 for its floor (by area).
    /// </summary>
    public static class AdjacentElements
    {
        public const int Walls = 1;
        public const int Floor = 2;
    }
}
