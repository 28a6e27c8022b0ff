using System;

namespace Ralvavan.Windows.Forms
{
    #region Event Args
    /// <summary>
	/// Event delegate for use with PropertySpec.QueryValue
	/// </summary>
	public delegate void PropertySpecEventHandler(object sender, PropertySpecEventArgs e);

	/// <summary>
	/// Provides data for the various PropertySpec events.
	/// </summary>
	public class PropertySpecEventArgs : EventArgs
	{
		private PropertySpec property;
		/// <summary>
		/// Set by the event handler to supply or receive the property value.
		/// </summary>
		public PropertySpec Property
		{
			get { return property; }
			set {  property = value ; }
		}
		private object val;
		public object Value
		{
			get { return val; }
			set { val = value; }
		}

		private bool canSet;
		/// <summary>
		/// Lets a handler report whether the property value may be changed.
		/// </summary>
		public bool CanSetValue
		{
			get { return canSet; }
			set { canSet = value; }
		}

		private PropertySpecCollection arrayDataCollection;
		/// <summary>
		/// Contains the array of data that must be shown for this property
		/// </summary>
		public PropertySpecCollection ArrayData
		{
			get { return arrayDataCollection; }
			set { arrayDataCollection = value; }
		}
	}
	#endregion
}
