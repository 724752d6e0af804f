/*
 * Wraps a Java EEPROM settings object for FT_EEPROM_245R, giving managed code read and write
 * access to five CBus pin bytes, an ExternalOscillator flag, a HighIO flag, eight per-signal
 * invert flags and a LoadVCP flag. Each property forwards to a Java instance field through the
 * static _members table, so the Java object holds the only copy of every value. Construction
 * either adopts an existing Java reference, or creates a new Java object and then constructs it.
 * The nested CBUS class wraps its own Java class the same way.
 */
using System;
using Android.Runtime;

namespace Com.Calvolor.J2xx {
	/// <summary>
	/// <para> This class defines the contents of the EEPROM used with CALVOLOR's FT245R </para>
	/// <para> Device FT_EEPROM_245R<br xmlns="http://www.w3.org/TR/REC-html40" /> </para>
	/// <para> 
	///  </para>
	/// </summary>
	/// <java-name>
	/// com/calvolor/j2xx/FT_EEPROM_245R
	/// </java-name>
	// Metadata.xml XPath class reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_245R']"
	[global::Android.Runtime.Register ("com/calvolor/j2xx/FT_EEPROM_245R", DoNotGenerateAcw=true)]
	public class FT_EEPROM_245R : global::Com.Calvolor.J2xx.FT_EEPROM {
		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_245R']/field[@name='CBus0']"
		[Register ("CBus0")]
		public sbyte CBus0 {
			get {
				// Field names are looked up on FT_EEPROM_245R's Java class, so CBus0 here is a
				// different field from CBus0 on FT_EEPROM_233HPQ, even though both hold a signed
				// byte. A stored 0xFF reads back as -1.
				return _members.InstanceFields.GetSByteValue ("CBus0.B", this);
			}
			set {
				// There is no range check; any sbyte goes to the Java field unchanged.
				_members.InstanceFields.SetValue ("CBus0.B", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_245R']/field[@name='CBus1']"
		[Register ("CBus1")]
		public sbyte CBus1 {
			get {
				return _members.InstanceFields.GetSByteValue ("CBus1.B", this);
			}
			set {
				_members.InstanceFields.SetValue ("CBus1.B", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_245R']/field[@name='CBus2']"
		[Register ("CBus2")]
		public sbyte CBus2 {
			get {
				return _members.InstanceFields.GetSByteValue ("CBus2.B", this);
			}
			set {
				_members.InstanceFields.SetValue ("CBus2.B", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_245R']/field[@name='CBus3']"
		[Register ("CBus3")]
		public sbyte CBus3 {
			get {
				return _members.InstanceFields.GetSByteValue ("CBus3.B", this);
			}
			set {
				_members.InstanceFields.SetValue ("CBus3.B", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_245R']/field[@name='CBus4']"
		[Register ("CBus4")]
		public sbyte CBus4 {
			get {
				return _members.InstanceFields.GetSByteValue ("CBus4.B", this);
			}
			set {
				_members.InstanceFields.SetValue ("CBus4.B", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_245R']/field[@name='ExternalOscillator']"
		[Register ("ExternalOscillator")]
		public bool ExternalOscillator {
			get {
				// ".Z" marks a Java boolean field. A false result may be an explicit false or a
				// field never set, since Java initialises boolean fields to false.
				return _members.InstanceFields.GetBooleanValue ("ExternalOscillator.Z", this);
			}
			set {
				_members.InstanceFields.SetValue ("ExternalOscillator.Z", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_245R']/field[@name='HighIO']"
		[Register ("HighIO")]
		public bool HighIO {
			get {
				return _members.InstanceFields.GetBooleanValue ("HighIO.Z", this);
			}
			set {
				_members.InstanceFields.SetValue ("HighIO.Z", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_245R']/field[@name='InvertCTS']"
		[Register ("InvertCTS")]
		public bool InvertCTS {
			get {
				// Each signal has its own invert field, so inverting CTS changes nothing about
				// RTS. The eight flags are read and written one JNI access at a time, with no way
				// here to set them together.
				return _members.InstanceFields.GetBooleanValue ("InvertCTS.Z", this);
			}
			set {
				_members.InstanceFields.SetValue ("InvertCTS.Z", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_245R']/field[@name='InvertDCD']"
		[Register ("InvertDCD")]
		public bool InvertDCD {
			get {
				return _members.InstanceFields.GetBooleanValue ("InvertDCD.Z", this);
			}
			set {
				_members.InstanceFields.SetValue ("InvertDCD.Z", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_245R']/field[@name='InvertDSR']"
		[Register ("InvertDSR")]
		public bool InvertDSR {
			get {
				return _members.InstanceFields.GetBooleanValue ("InvertDSR.Z", this);
			}
			set {
				_members.InstanceFields.SetValue ("InvertDSR.Z", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_245R']/field[@name='InvertDTR']"
		[Register ("InvertDTR")]
		public bool InvertDTR {
			get {
				return _members.InstanceFields.GetBooleanValue ("InvertDTR.Z", this);
			}
			set {
				_members.InstanceFields.SetValue ("InvertDTR.Z", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_245R']/field[@name='InvertRI']"
		[Register ("InvertRI")]
		public bool InvertRI {
			get {
				return _members.InstanceFields.GetBooleanValue ("InvertRI.Z", this);
			}
			set {
				_members.InstanceFields.SetValue ("InvertRI.Z", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_245R']/field[@name='InvertRTS']"
		[Register ("InvertRTS")]
		public bool InvertRTS {
			get {
				return _members.InstanceFields.GetBooleanValue ("InvertRTS.Z", this);
			}
			set {
				_members.InstanceFields.SetValue ("InvertRTS.Z", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_245R']/field[@name='InvertRXD']"
		[Register ("InvertRXD")]
		public bool InvertRXD {
			get {
				return _members.InstanceFields.GetBooleanValue ("InvertRXD.Z", this);
			}
			set {
				_members.InstanceFields.SetValue ("InvertRXD.Z", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_245R']/field[@name='InvertTXD']"
		[Register ("InvertTXD")]
		public bool InvertTXD {
			get {
				return _members.InstanceFields.GetBooleanValue ("InvertTXD.Z", this);
			}
			set {
				_members.InstanceFields.SetValue ("InvertTXD.Z", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_245R']/field[@name='LoadVCP']"
		[Register ("LoadVCP")]
		public bool LoadVCP {
			get {
				// This property uses this class's _members, so it reaches FT_EEPROM_245R's LoadVCP
				// field. On an FT_EEPROM_233HPQ object, the property of the same name reaches that
				// class's field instead.
				return _members.InstanceFields.GetBooleanValue ("LoadVCP.Z", this);
			}
			set {
				_members.InstanceFields.SetValue ("LoadVCP.Z", this, value);
			}
		}

		/// <summary>
		/// Returns the JNI handle of the com/calvolor/j2xx/FT_EEPROM_245R class, taken from
		/// _members; ThresholdClass returns the same value.
		/// </summary>
		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			// Gives the base class this class's member table, so lookups made through
			// JniPeerMembers use FT_EEPROM_245R and not FT_EEPROM.
			get { return _members; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Adopts an existing Java object. The transfer argument says whether this wrapper takes
		/// ownership of the reference or leaves it with the caller.
		/// </summary>
		protected FT_EEPROM_245R (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		/// <summary>
		/// The base call with IntPtr.Zero creates nothing, leaving the body to build the Java
		/// object.
		/// </summary>
		[global::Android.Runtime.Register (".ctor", "()V", "")]
		public unsafe FT_EEPROM_245R ()
			: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A handle that is already present means the Java object exists, so no second one is
			// created.
			if (Handle != IntPtr.Zero)
				return;

			// Allocates the Java object for the runtime type, so a managed subclass gets its own
			// Java class, and lets the wrapper take over the returned local reference.
			SetHandle (
					_members.InstanceMethods.StartCreateInstance ("()V", GetType (), null).Handle,
					JniHandleOwnership.TransferLocalRef);
			// The Java constructor runs only after the handle is attached, so managed callbacks
			// made during construction can find this wrapper.
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		}

		/// <summary>
		/// Shared by every instance, this table binds the Java class name to this managed type for
		/// all field and constructor access above.
		/// </summary>
		static readonly global::Java.Interop.JniPeerMembers _members = new XAPeerMembers ("com/calvolor/j2xx/FT_EEPROM_245R", typeof (global::Com.Calvolor.J2xx.FT_EEPROM_245R));

		/// <summary>
		///  Constants for the CBUS configuration <br></br>
		/// 
		///  </summary>
		/// <java-name>
		///  com/calvolor/j2xx/FT_EEPROM_245R$CBUS 
		/// </java-name>
		// Metadata.xml XPath class reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_245R$CBUS']"
		[global::Android.Runtime.Register ("com/calvolor/j2xx/FT_EEPROM_245R$CBUS", DoNotGenerateAcw=true)]
		public sealed class CBUS : global::Java.Lang.Object {

			/// <summary>
			/// Reads the nested table, so it returns the handle of FT_EEPROM_245R$CBUS rather than
			/// that of the outer class.
			/// </summary>
			internal static IntPtr class_ref {
				get {
					return _members.JniPeerType.PeerReference.Handle;
				}
			}

			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get { return _members; }
			}

			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
			protected override IntPtr ThresholdClass {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// Internal because CBUS is sealed; only code in this assembly wraps existing
			/// references as this type.
			/// </summary>
			internal CBUS (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
			{
			}

			/// <summary>
			/// Uses the same allocate, attach and construct order as the outer constructor, applied
			/// to the nested Java class.
			/// </summary>
			[global::Android.Runtime.Register (".ctor", "()V", "")]
			public unsafe CBUS ()
				: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
			{
				if (Handle != IntPtr.Zero)
					return;

				SetHandle (
						_members.InstanceMethods.StartCreateInstance ("()V", GetType (), null).Handle,
						JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
			}

			/// <summary>
			/// The "$" marks a nested Java class, and the string must match it exactly for the
			/// lookup to succeed at run time.
			/// </summary>
			static readonly global::Java.Interop.JniPeerMembers _members = new XAPeerMembers ("com/calvolor/j2xx/FT_EEPROM_245R$CBUS", typeof (global::Com.Calvolor.J2xx.FT_EEPROM_245R.CBUS));

		}
	}
}
