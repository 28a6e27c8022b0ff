/*
 * Named category node; SubCategories lets categories nest into a tree.
 */
namespace AlviRia.Sigma.Integrations.Revit2026;

public class RevitCategory
{
    public RevitCategoryCollection SubCategories = new RevitCategoryCollection();

    public RevitCategory(string name)
    {
        Name = name;
    }

    public string Name { get; set; }
}
