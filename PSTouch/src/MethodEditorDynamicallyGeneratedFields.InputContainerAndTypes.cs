using System;
using Android.App;
using Android.Text;
using Android.Views;
using Android.Widget;
using CalnoRen.Techniques;
using CalnoRen.Techniques.Impedance;

namespace com.calnoren.pstouch
{
	public static partial class MethodEditorDynamicallyGeneratedFields
    {
		/// <summary>
		/// Interface used by the Activity hosting the dynamically generated fields
		/// So that it can react to an event.
		/// </summary>
		public interface IInputContainer
		{
			void InputFieldOnTextChanged(object sender, TextChangedEventArgs textChangedEventArgs);
			void ValidateMethod();
			void InputFieldOnCheckedChanged(object sender, CompoundButton.CheckedChangeEventArgs checkedChangeEventArgs);
			void InputFieldOnItemSelected(object sender, AdapterView.ItemSelectedEventArgs args);
			/// <summary>
			/// Named from the host's side of method loading, presumably letting it tell
			/// programmatic field changes apart from user edits; the shown code declares only the
			/// property, so when and how it is set is up to the host.
			/// </summary>
			bool MethodLoading { get; set; }
		}

		/// <summary>
		/// Defines whether form the method to screen, or the screen to method.
		/// </summary>
		public enum Direction
		{
			/// <summary>
			/// The values are set explicitly, so changing them alters any stored or cast integer.
			/// </summary>
			ToMethod = 0,
			ToScreen = 1
		}

		/// <summary>
		/// The input type of a parameter. This defines which UI element is created, but more importantly which
		/// validation method to apply.
		/// </summary>
		public enum InputType
		{
			/// <summary>
			/// No values are set explicitly, so reordering members changes their integer values.
			/// </summary>
			String,
			Bool,
			Decimal,
			Integer,
			Enum,
			Custom,
			None
		}
	}
}
