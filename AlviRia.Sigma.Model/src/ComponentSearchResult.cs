/*
 * Holds a search hit and the component it was found under.
 */
namespace AlviRia.Sigma.Model
{
    using AlviRia.Sigma.Data;

    public class ComponentSearchResult
    {
        public ComponentElement Component = null;
        /// <summary>
        /// Stays null when the match is the search's starting component.
        /// </summary>
        public ComponentElement ParentComponent = null;
    }
}
