/*
 * Wraps a Java EEPROM settings class so Android managed code can read and write its instance
 * fields directly through JNI. Each property forwards every get and set to the shared static
 * _members table, which finds the Java field by name and JNI type code and acts on the Java object
 * this wrapper is bound to, so no value is kept on the managed side. The public constructor
 * creates a fresh Java object through its no-argument constructor, and the protected one wraps a
 * reference that already exists. The nested CBUS and DRIVE_STRENGTH types wrap their own Java
 * classes the same way and expose only constructors.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Calvolor.J2xx
{
	// Metadata.xml XPath class reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_X_Series']"
	[global::Android.Runtime.Register ("com/calvolor/j2xx/FT_EEPROM_X_Series", DoNotGenerateAcw=true)]
	public class FT_EEPROM_X_Series : global::Com.Calvolor.J2xx.FT_EEPROM
	{
		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_X_Series']/field[@name='AC_DriveCurrent']"
		[Register ("AC_DriveCurrent")]
		public sbyte ACDriveCurrent {
			// Each get crosses into Java and reads the live field, so a value changed on the Java
			// side shows up on the next read. The key is the Java field name, a dot, then the JNI
			// type code; B is a Java byte, which is signed, so the range is -128 to 127 and a
			// stored byte 0xFF reads back as -1.
			get { return _members.InstanceFields.GetSByteValue ("AC_DriveCurrent.B", this); }
			// The write goes straight into the Java object's field with no managed copy, so Java
			// code that reads the field afterwards sees it at once.
			set { _members.InstanceFields.SetValue ("AC_DriveCurrent.B", this, value); }
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_X_Series']/field[@name='AC_SchmittInput']"
		[Register ("AC_SchmittInput")]
		public bool ACSchmittInput {
			// Z is the JNI code for a Java boolean. The lookup runs by string when the code
			// executes, so a renamed Java field or a wrong type code shows up at run time, not at
			// build time.
			get { return _members.InstanceFields.GetBooleanValue ("AC_SchmittInput.Z", this); }
			set { _members.InstanceFields.SetValue ("AC_SchmittInput.Z", this, value); }
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_X_Series']/field[@name='AC_SlowSlew']"
		[Register ("AC_SlowSlew")]
		public bool ACSlowSlew {
			// Same boolean mapping as the field above, keyed by its own Java name.
			get { return _members.InstanceFields.GetBooleanValue ("AC_SlowSlew.Z", this); }
			set { _members.InstanceFields.SetValue ("AC_SlowSlew.Z", this, value); }
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_X_Series']/field[@name='AD_DriveCurrent']"
		[Register ("AD_DriveCurrent")]
		public sbyte ADDriveCurrent {
			// A second signed byte field with the same -128 to 127 range; it is read and written
			// separately from the AC_ one.
			get { return _members.InstanceFields.GetSByteValue ("AD_DriveCurrent.B", this); }
			set { _members.InstanceFields.SetValue ("AD_DriveCurrent.B", this, value); }
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_X_Series']/field[@name='AD_SchmittInput']"
		[Register ("AD_SchmittInput")]
		public bool ADSchmittInput {
			get { return _members.InstanceFields.GetBooleanValue ("AD_SchmittInput.Z", this); }
			set { _members.InstanceFields.SetValue ("AD_SchmittInput.Z", this, value); }
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_X_Series']/field[@name='AD_SlowSlew']"
		[Register ("AD_SlowSlew")]
		public bool ADSlowSlew {
			get { return _members.InstanceFields.GetBooleanValue ("AD_SlowSlew.Z", this); }
			set { _members.InstanceFields.SetValue ("AD_SlowSlew.Z", this, value); }
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_X_Series']/field[@name='A_DeviceTypeValue']"
		[Register ("A_DeviceTypeValue")]
		public short ADeviceTypeValue {
			// S is a Java short, 16-bit signed, so the range is -32768 to 32767, which matches the
			// C# short with no conversion.
			get { return _members.InstanceFields.GetInt16Value ("A_DeviceTypeValue.S", this); }
			set { _members.InstanceFields.SetValue ("A_DeviceTypeValue.S", this, value); }
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_X_Series']/field[@name='A_LoadD2XX']"
		[Register ("A_LoadD2XX")]
		public bool ALoadD2XX {
			// Both load flags are separate Java fields; setting one leaves the other unchanged.
			get { return _members.InstanceFields.GetBooleanValue ("A_LoadD2XX.Z", this); }
			set { _members.InstanceFields.SetValue ("A_LoadD2XX.Z", this, value); }
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_X_Series']/field[@name='A_LoadVCP']"
		[Register ("A_LoadVCP")]
		public bool ALoadVCP {
			get { return _members.InstanceFields.GetBooleanValue ("A_LoadVCP.Z", this); }
			set { _members.InstanceFields.SetValue ("A_LoadVCP.Z", this, value); }
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_X_Series']/field[@name='BCDDisableSleep']"
		[Register ("BCDDisableSleep")]
		public bool BCDDisableSleep {
			// Each of these boolean fields is written on its own; setting several means one JNI
			// call per property, with no combined update.
			get { return _members.InstanceFields.GetBooleanValue ("BCDDisableSleep.Z", this); }
			set { _members.InstanceFields.SetValue ("BCDDisableSleep.Z", this, value); }
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_X_Series']/field[@name='BCDEnable']"
		[Register ("BCDEnable")]
		public bool BCDEnable {
			get { return _members.InstanceFields.GetBooleanValue ("BCDEnable.Z", this); }
			set { _members.InstanceFields.SetValue ("BCDEnable.Z", this, value); }
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_X_Series']/field[@name='BCDForceCBusPWREN']"
		[Register ("BCDForceCBusPWREN")]
		public bool BCDForceCBusPWREN {
			get { return _members.InstanceFields.GetBooleanValue ("BCDForceCBusPWREN.Z", this); }
			set { _members.InstanceFields.SetValue ("BCDForceCBusPWREN.Z", this, value); }
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_X_Series']/field[@name='CBus0']"
		[Register ("CBus0")]
		public sbyte CBus0 {
			// CBus0 through CBus6 are seven independent byte fields, each fetched by its own JNI
			// call, so reading all seven gives no single consistent snapshot if Java code changes
			// them in between.
			get { return _members.InstanceFields.GetSByteValue ("CBus0.B", this); }
			set { _members.InstanceFields.SetValue ("CBus0.B", this, value); }
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_X_Series']/field[@name='CBus1']"
		[Register ("CBus1")]
		public sbyte CBus1 {
			get { return _members.InstanceFields.GetSByteValue ("CBus1.B", this); }
			set { _members.InstanceFields.SetValue ("CBus1.B", this, value); }
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_X_Series']/field[@name='CBus2']"
		[Register ("CBus2")]
		public sbyte CBus2 {
			get { return _members.InstanceFields.GetSByteValue ("CBus2.B", this); }
			set { _members.InstanceFields.SetValue ("CBus2.B", this, value); }
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_X_Series']/field[@name='CBus3']"
		[Register ("CBus3")]
		public sbyte CBus3 {
			get { return _members.InstanceFields.GetSByteValue ("CBus3.B", this); }
			set { _members.InstanceFields.SetValue ("CBus3.B", this, value); }
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_X_Series']/field[@name='CBus4']"
		[Register ("CBus4")]
		public sbyte CBus4 {
			get { return _members.InstanceFields.GetSByteValue ("CBus4.B", this); }
			set { _members.InstanceFields.SetValue ("CBus4.B", this, value); }
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_X_Series']/field[@name='CBus5']"
		[Register ("CBus5")]
		public sbyte CBus5 {
			get { return _members.InstanceFields.GetSByteValue ("CBus5.B", this); }
			set { _members.InstanceFields.SetValue ("CBus5.B", this, value); }
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_X_Series']/field[@name='CBus6']"
		[Register ("CBus6")]
		public sbyte CBus6 {
			get { return _members.InstanceFields.GetSByteValue ("CBus6.B", this); }
			set { _members.InstanceFields.SetValue ("CBus6.B", this, value); }
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_X_Series']/field[@name='FT1248ClockPolarity']"
		[Register ("FT1248ClockPolarity")]
		public bool FT1248ClockPolarity {
			// Boolean fields map one to one: true and false pass through unchanged.
			get { return _members.InstanceFields.GetBooleanValue ("FT1248ClockPolarity.Z", this); }
			set { _members.InstanceFields.SetValue ("FT1248ClockPolarity.Z", this, value); }
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_X_Series']/field[@name='FT1248FlowControl']"
		[Register ("FT1248FlowControl")]
		public bool FT1248FlowControl {
			get { return _members.InstanceFields.GetBooleanValue ("FT1248FlowControl.Z", this); }
			set { _members.InstanceFields.SetValue ("FT1248FlowControl.Z", this, value); }
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_X_Series']/field[@name='FT1248LSB']"
		[Register ("FT1248LSB")]
		public bool Ft1248lsb {
			// The managed name uses different casing, but the string keeps the exact Java name
			// FT1248LSB, and only that string matters for the field lookup.
			get { return _members.InstanceFields.GetBooleanValue ("FT1248LSB.Z", this); }
			set { _members.InstanceFields.SetValue ("FT1248LSB.Z", this, value); }
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_X_Series']/field[@name='I2CDeviceID']"
		[Register ("I2CDeviceID")]
		public int I2CDeviceID {
			get { return _members.InstanceFields.GetInt32Value ("I2CDeviceID.I", this); }
			set { _members.InstanceFields.SetValue ("I2CDeviceID.I", this, value); }
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_X_Series']/field[@name='I2CDisableSchmitt']"
		[Register ("I2CDisableSchmitt")]
		public bool I2CDisableSchmitt {
			get { return _members.InstanceFields.GetBooleanValue ("I2CDisableSchmitt.Z", this); }
			set { _members.InstanceFields.SetValue ("I2CDisableSchmitt.Z", this, value); }
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_X_Series']/field[@name='I2CSlaveAddress']"
		[Register ("I2CSlaveAddress")]
		public int I2CSlaveAddress {
			// Another 32-bit int field; any int the caller supplies is stored as is, and nothing
			// here checks the range.
			get { return _members.InstanceFields.GetInt32Value ("I2CSlaveAddress.I", this); }
			set { _members.InstanceFields.SetValue ("I2CSlaveAddress.I", this, value); }
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_X_Series']/field[@name='InvertCTS']"
		[Register ("InvertCTS")]
		public bool InvertCTS {
			// The eight Invert flags are separate Java booleans, one per property, each read and
			// written on its own.
			get { return _members.InstanceFields.GetBooleanValue ("InvertCTS.Z", this); }
			set { _members.InstanceFields.SetValue ("InvertCTS.Z", this, value); }
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_X_Series']/field[@name='InvertDCD']"
		[Register ("InvertDCD")]
		public bool InvertDCD {
			get { return _members.InstanceFields.GetBooleanValue ("InvertDCD.Z", this); }
			set { _members.InstanceFields.SetValue ("InvertDCD.Z", this, value); }
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_X_Series']/field[@name='InvertDSR']"
		[Register ("InvertDSR")]
		public bool InvertDSR {
			get { return _members.InstanceFields.GetBooleanValue ("InvertDSR.Z", this); }
			set { _members.InstanceFields.SetValue ("InvertDSR.Z", this, value); }
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_X_Series']/field[@name='InvertDTR']"
		[Register ("InvertDTR")]
		public bool InvertDTR {
			get { return _members.InstanceFields.GetBooleanValue ("InvertDTR.Z", this); }
			set { _members.InstanceFields.SetValue ("InvertDTR.Z", this, value); }
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_X_Series']/field[@name='InvertRI']"
		[Register ("InvertRI")]
		public bool InvertRI {
			get { return _members.InstanceFields.GetBooleanValue ("InvertRI.Z", this); }
			set { _members.InstanceFields.SetValue ("InvertRI.Z", this, value); }
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_X_Series']/field[@name='InvertRTS']"
		[Register ("InvertRTS")]
		public bool InvertRTS {
			get { return _members.InstanceFields.GetBooleanValue ("InvertRTS.Z", this); }
			set { _members.InstanceFields.SetValue ("InvertRTS.Z", this, value); }
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_X_Series']/field[@name='InvertRXD']"
		[Register ("InvertRXD")]
		public bool InvertRXD {
			get { return _members.InstanceFields.GetBooleanValue ("InvertRXD.Z", this); }
			set { _members.InstanceFields.SetValue ("InvertRXD.Z", this, value); }
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_X_Series']/field[@name='InvertTXD']"
		[Register ("InvertTXD")]
		public bool InvertTXD {
			get { return _members.InstanceFields.GetBooleanValue ("InvertTXD.Z", this); }
			set { _members.InstanceFields.SetValue ("InvertTXD.Z", this, value); }
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_X_Series']/field[@name='PowerSaveEnable']"
		[Register ("PowerSaveEnable")]
		public bool PowerSaveEnable {
			// A plain boolean field mapped the same way as the ones above.
			get { return _members.InstanceFields.GetBooleanValue ("PowerSaveEnable.Z", this); }
			set { _members.InstanceFields.SetValue ("PowerSaveEnable.Z", this, value); }
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_X_Series']/field[@name='RS485EchoSuppress']"
		[Register ("RS485EchoSuppress")]
		public bool RS485EchoSuppress {
			// The last field property; it follows the same pattern of looking up by name and type
			// code on each access.
			get { return _members.InstanceFields.GetBooleanValue ("RS485EchoSuppress.Z", this); }
			set { _members.InstanceFields.SetValue ("RS485EchoSuppress.Z", this, value); }
		}
		/// <summary>
		/// One member table for the class, shared by every instance. It holds the Java class name
		/// in slash-separated JNI form and the managed type, and every field access and constructor
		/// call above goes through it.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/calvolor/j2xx/FT_EEPROM_X_Series", typeof (FT_EEPROM_X_Series));

		/// <summary>
		/// Returns the raw JNI handle of the Java class, resolved through the shared member table.
		/// </summary>
		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			// The override makes base-class machinery resolve members against this Java class
			// rather than the parent FT_EEPROM class.
			get { return _members; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override IntPtr ThresholdClass {
			// Gives the base class the JNI class handle for this exact class, which it uses as the
			// reference point when dispatching calls.
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override global::System.Type ThresholdType {
			// The managed counterpart of ThresholdClass, used by the base class to compare against
			// the object's actual runtime type.
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps a Java object that already exists. The transfer value says whether this wrapper
		/// takes ownership of the given JNI reference or leaves it with the caller.
		/// </summary>
		protected FT_EEPROM_X_Series (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_X_Series']/constructor[@name='FT_EEPROM_X_Series' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe FT_EEPROM_X_Series () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// The JNI signature of a constructor with no parameters and a void return.
			const string __id = "()V";
			
			// The base call passes IntPtr.Zero, so a non-zero handle here means a Java object is
			// already bound; returning stops a second Java object from being created.
			if (((global::Java.Lang.Object) this).Handle != IntPtr.Zero)
				return;
			
			try {
				// Passing the actual runtime type lets a managed subclass get a Java object of its
				// own type; null means the constructor takes no arguments.
				var __o = _members.InstanceMethods.StartCreateInstance (__id, ((object) this).GetType (), null);
				// Binds the new object to this wrapper, which takes ownership of the local JNI
				// reference.
				SetHandle (__o.Handle, JniHandleOwnership.TransferLocalRef);
				// Finishes building the Java object. It runs after SetHandle so that the wrapper
				// is already bound when construction completes.
				_members.InstanceMethods.FinishCreateInstance (__id, this, null);
			} finally {
			}
		}

		/// <summary>
		/// Wraps a Java class nested inside FT_EEPROM_X_Series; the $ in the JNI name marks the
		/// nesting. It exposes no fields or methods, only construction and peer plumbing.
		/// </summary>
		[global::Android.Runtime.Register ("com/calvolor/j2xx/FT_EEPROM_X_Series$CBUS", DoNotGenerateAcw=true)]
		public sealed class CBUS : global::Java.Lang.Object
		{
			/// <summary>
			/// This static field hides the outer class's _members inside CBUS, so the lookups below
			/// target the nested Java class and not the outer one.
			/// </summary>
			static readonly JniPeerMembers _members = new XAPeerMembers ("com/calvolor/j2xx/FT_EEPROM_X_Series$CBUS", typeof (global::Com.Calvolor.J2xx.FT_EEPROM_X_Series.CBUS));

			/// <summary>
			/// The JNI class handle for the nested class, not for the outer one.
			/// </summary>
			internal static IntPtr class_ref {
				get {
					return _members.JniPeerType.PeerReference.Handle;
				}
			}

			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				// Gives base-class machinery this nested class's own member table.
				get { return _members; }
			}

			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
			protected override IntPtr ThresholdClass {
				// Thresholds for the nested class itself; the sealed class cannot be subclassed,
				// so they apply only to this exact type.
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// Wraps an existing Java reference; it is internal, so only this assembly can attach a
			/// CBUS wrapper to a raw handle.
			/// </summary>
			internal CBUS (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
			{
			}

			// Metadata.xml XPath constructor reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_X_Series.CBUS']/constructor[@name='FT_EEPROM_X_Series.CBUS' and count(parameter)=0]"
			[Register (".ctor", "()V", "")]
			public unsafe CBUS () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
			{
				const string __id = "()V";
				
				// Skips creation when a Java object is already bound, the same guard as in the
				// outer constructor.
				if (((global::Java.Lang.Object) this).Handle != IntPtr.Zero)
					return;
				
				try {
					// Creates the Java object through the nested class's own member table, with no
					// constructor arguments.
					var __o = _members.InstanceMethods.StartCreateInstance (__id, ((object) this).GetType (), null);
					// The wrapper takes ownership of the local reference before construction
					// finishes.
					SetHandle (__o.Handle, JniHandleOwnership.TransferLocalRef);
					// Completes the Java constructor call for the object that is now bound.
					_members.InstanceMethods.FinishCreateInstance (__id, this, null);
				} finally {
				}
			}
		}

		/// <summary>
		/// Another nested Java class wrapper with the same shape as CBUS: only constructors and
		/// peer plumbing.
		/// </summary>
		[global::Android.Runtime.Register ("com/calvolor/j2xx/FT_EEPROM_X_Series$DRIVE_STRENGTH", DoNotGenerateAcw=true)]
		public sealed class DRIVE_STRENGTH : global::Java.Lang.Object
		{
			/// <summary>
			/// Its own member table hides the outer one, so construction targets DRIVE_STRENGTH's
			/// Java class.
			/// </summary>
			static readonly JniPeerMembers _members = new XAPeerMembers ("com/calvolor/j2xx/FT_EEPROM_X_Series$DRIVE_STRENGTH", typeof (global::Com.Calvolor.J2xx.FT_EEPROM_X_Series.DRIVE_STRENGTH));

			internal static IntPtr class_ref {
				get {
					// The JNI class handle for DRIVE_STRENGTH.
					return _members.JniPeerType.PeerReference.Handle;
				}
			}

			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				// Gives base-class machinery the member table of this nested class.
				get { return _members; }
			}

			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
			protected override IntPtr ThresholdClass {
				// The JNI class handle used as this class's dispatch threshold.
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
			protected override global::System.Type ThresholdType {
				// The managed type that goes with ThresholdClass.
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// Internal, so only code in this assembly can wrap an existing DRIVE_STRENGTH
			/// reference.
			/// </summary>
			internal DRIVE_STRENGTH (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
			{
			}

			// Metadata.xml XPath constructor reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_X_Series.DRIVE_STRENGTH']/constructor[@name='FT_EEPROM_X_Series.DRIVE_STRENGTH' and count(parameter)=0]"
			[Register (".ctor", "()V", "")]
			public unsafe DRIVE_STRENGTH () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
			{
				// The JNI signature of the no-argument constructor.
				const string __id = "()V";
				
				// Returns early when a Java object is already attached, so no duplicate is
				// created.
				if (((global::Java.Lang.Object) this).Handle != IntPtr.Zero)
					return;
				
				try {
					// Starts creating the Java object for the actual runtime type, with no
					// arguments.
					var __o = _members.InstanceMethods.StartCreateInstance (__id, ((object) this).GetType (), null);
					// Binds the new Java object and takes ownership of its local reference.
					SetHandle (__o.Handle, JniHandleOwnership.TransferLocalRef);
					// Finishes construction once the wrapper is bound.
					_members.InstanceMethods.FinishCreateInstance (__id, this, null);
				} finally {
				}
			}
		}
	}
}
