namespace Ralvavan.Windows.Forms
{
  using System.Collections;

  /// <summary>
  /// Use the PropertyTable as a dynamic data source for PropertyGrid.
  /// Subtypes must implement virtual methods OnGetValue and OnSetValue.
  /// </summary>
  public class PropertyTable : PropertyBag
  {
      /// <summary>
      /// Values keyed by property name, shared by the indexer and the grid callbacks, so a value
      /// set through the indexer shows in the grid and the reverse.
      /// </summary>
      Hashtable propValues;
      #region Properties


      public string Id { get; set; }

      #endregion
      /// <summary>
      /// Base constructor.
      /// </summary>
      public PropertyTable(string id)
      {
            this.Id = id;
            propValues = new Hashtable();
      }

      /// <summary>
      /// Return the value of a member given it's name.
      /// </summary>
      /// <param name="key">The string name of the member.</param>
      /// <returns>The value of the member.</returns>
      public object this[string key] 
      {
          get 
          {
              // A name never set yields null rather than an exception.
              return propValues[key];
          }
          set
          {
              // Adds the name or replaces its value; a null value is stored as given.
              propValues[key] = value;
          }
      }

      #region PropertyBag Members

      /// <summary>
      /// Used to get the value of a property.
      /// Overridden from PropertyBag.
      /// </summary>
      /// <param name="e">Event Args</param>
      protected override void OnGetValue(PropertySpecEventArgs e)
      {
            // Filled before the base call, so whatever the base call does sees the stored value.
            e.Value = propValues[e.Property.Name];
            base.OnGetValue(e);
      }

      /// <summary>
      /// Used to set the value of a property.
      /// Overridden from PropertyBag.
      /// </summary>
      /// <param name="e">Event Args</param>
      protected override void OnSetValue(PropertySpecEventArgs e)
        {         
            // Stored before the base call, so the base sees the new value already in place.
            propValues[e.Property.Name] = e.Value;
            base.OnSetValue(e);
        }

      #endregion
  }
}
