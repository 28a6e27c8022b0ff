/*
 * Category list whose Add returns its argument, so callers can add and use in one step.
 */
using System.Collections.Generic;

namespace AlviRia.Sigma.Integrations.Revit2026;

public class RevitCategoryCollection : List<RevitCategory>
{
    public RevitCategory Add(RevitCategory category)
    {
        base.Add(category);
        return category;
    }
}
