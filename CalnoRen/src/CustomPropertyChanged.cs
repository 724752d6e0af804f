/*
 * Event signature and arguments that carry the name of a changed property.
 */
using System;

namespace CalnoRen
{
	public delegate void CustomPropertyChangedEventHandler(object sender, CustomPropertyChangedEventArgs e);

	public class CustomPropertyChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Without a name, PropertyName is the empty string rather than null.
		/// </summary>
		public CustomPropertyChangedEventArgs()
		{
			this.PropertyName = "";
		}
		public CustomPropertyChangedEventArgs(string propertyName)
		{
			this.PropertyName = propertyName;
		}
		public string PropertyName
		{
			get;private set;
		}
	}
}
