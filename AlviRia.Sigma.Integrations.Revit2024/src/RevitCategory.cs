/*
 * Holds a named category with a tree of subcategories.
 */
using System;
using System.Collections.Generic;

namespace AlviRia.Sigma.Integrations.Revit2024;

public class RevitCategory
{
    public RevitCategory(String name)
    {
        Name = name;
    }

    public string Name { get; set; }

    public RevitCategoryCollection SubCategories = new();
}

public class RevitCategoryCollection : List<RevitCategory>
{
    /// <summary>
    /// Hides List.Add to return the added item, so a category can be added and then used in one
    /// step.
    /// </summary>
    public new RevitCategory Add(RevitCategory category)
    {
        base.Add(category);
        return category;
    }
}
