namespace AlviRia.Sigma.Integrations.Revit2026.SigmaTypeCoding
{
    /// <summary>
    /// The scope used to tag. Object type is by far the most common, but instance is there for model elements that turn out to be unique (i.e. images or tables).
    /// </summary>
    public enum SigmaTypeCodingScope
    {
        /// <summary>
        /// ObjectType is zero, so it is the default scope when nothing is set.
        /// </summary>
        ObjectType = 0,

        Instance = 1
    }
}
