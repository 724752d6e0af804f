/*
 * Exposes the Java class com/calvolor/j2xx/FT_EEPROM_232H to C# as a managed peer derived from
 * FT_EEPROM, so C# code reads and writes fields of a Java object rather than values held in .NET.
 * Every property getter and setter goes through the shared static _members table, which finds the
 * Java instance field by its name plus a JNI type code and reads or writes it on the Java object
 * behind Handle. The parameterless constructor creates a new Java object and binds its handle to
 * this wrapper, while the protected constructor wraps a Java object that already exists. The two
 * nested peer classes, CBUS and DRIVE_STRENGTH, carry the same construction and type-lookup
 * plumbing and bind no fields.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Calvolor.J2xx {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232H']"
	[global::Android.Runtime.Register ("com/calvolor/j2xx/FT_EEPROM_232H", DoNotGenerateAcw=true)]
	public class FT_EEPROM_232H : global::Com.Calvolor.J2xx.FT_EEPROM {
		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232H']/field[@name='AL_DriveCurrent']"
		[Register ("AL_DriveCurrent")]
		public sbyte ALDriveCurrent {
			// Reads the Java byte field through JNI; ".B" is the JNI type code for byte, which is
			// signed, hence sbyte with range -128 to 127. A field holding the bit pattern 0xFF
			// comes back as -1, so compare against unsigned values only after casting to byte.
			get {
				return _members.InstanceFields.GetSByteValue ("AL_DriveCurrent.B", this);
			}
			set {
				// Writes straight into the Java object's field with no range or meaning check.
				// Nothing is cached on the managed side, so the next get returns exactly what was
				// stored, and Java code reading the same object sees the change at once.
				_members.InstanceFields.SetValue ("AL_DriveCurrent.B", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232H']/field[@name='AL_SchmittInput']"
		[Register ("AL_SchmittInput")]
		public bool ALSchmittInput {
			get {
				// ".Z" is the JNI type code for boolean; the field name and the code must both
				// match the Java class, or the JNI field lookup fails when this accessor runs.
				return _members.InstanceFields.GetBooleanValue ("AL_SchmittInput.Z", this);
			}
			set {
				// As with every setter here, only this one Java field changes; no related flag is
				// adjusted to keep the settings consistent with each other.
				_members.InstanceFields.SetValue ("AL_SchmittInput.Z", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232H']/field[@name='AL_SlowSlew']"
		[Register ("AL_SlowSlew")]
		public bool ALSlowSlew {
			get {
				// Reads the AL_SlowSlew boolean directly from the Java object on each call.
				return _members.InstanceFields.GetBooleanValue ("AL_SlowSlew.Z", this);
			}
			set {
				// Stores the flag in the Java field AL_SlowSlew.
				_members.InstanceFields.SetValue ("AL_SlowSlew.Z", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232H']/field[@name='BL_DriveCurrent']"
		[Register ("BL_DriveCurrent")]
		public sbyte BLDriveCurrent {
			get {
				// Same signed-byte access as ALDriveCurrent, but against the separate Java field
				// BL_DriveCurrent; changing one never touches the other.
				return _members.InstanceFields.GetSByteValue ("BL_DriveCurrent.B", this);
			}
			set {
				_members.InstanceFields.SetValue ("BL_DriveCurrent.B", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232H']/field[@name='BL_SchmittInput']"
		[Register ("BL_SchmittInput")]
		public bool BLSchmittInput {
			get {
				// Reads BL_SchmittInput from the Java object; independent of AL_SchmittInput.
				return _members.InstanceFields.GetBooleanValue ("BL_SchmittInput.Z", this);
			}
			set {
				_members.InstanceFields.SetValue ("BL_SchmittInput.Z", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232H']/field[@name='BL_SlowSlew']"
		[Register ("BL_SlowSlew")]
		public bool BLSlowSlew {
			get {
				// Reads the Java boolean BL_SlowSlew on each call.
				return _members.InstanceFields.GetBooleanValue ("BL_SlowSlew.Z", this);
			}
			set {
				_members.InstanceFields.SetValue ("BL_SlowSlew.Z", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232H']/field[@name='CBus0']"
		[Register ("CBus0")]
		public sbyte CBus0 {
			get {
				// CBus0 through CBus9 are ten separate Java byte fields, each found by its own
				// name string; there is no array behind them, so code that loops over pins must
				// switch on the index to pick the property.
				return _members.InstanceFields.GetSByteValue ("CBus0.B", this);
			}
			set {
				// Stores a signed byte; a value such as 200 must be passed as (sbyte)200, which is
				// -56, and the Java field receives the same bit pattern.
				_members.InstanceFields.SetValue ("CBus0.B", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232H']/field[@name='CBus1']"
		[Register ("CBus1")]
		public sbyte CBus1 {
			get {
				// Reads the Java byte field CBus1.
				return _members.InstanceFields.GetSByteValue ("CBus1.B", this);
			}
			set {
				_members.InstanceFields.SetValue ("CBus1.B", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232H']/field[@name='CBus2']"
		[Register ("CBus2")]
		public sbyte CBus2 {
			get {
				// Reads the Java byte field CBus2.
				return _members.InstanceFields.GetSByteValue ("CBus2.B", this);
			}
			set {
				_members.InstanceFields.SetValue ("CBus2.B", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232H']/field[@name='CBus3']"
		[Register ("CBus3")]
		public sbyte CBus3 {
			get {
				return _members.InstanceFields.GetSByteValue ("CBus3.B", this);
			}
			set {
				_members.InstanceFields.SetValue ("CBus3.B", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232H']/field[@name='CBus4']"
		[Register ("CBus4")]
		public sbyte CBus4 {
			get {
				return _members.InstanceFields.GetSByteValue ("CBus4.B", this);
			}
			set {
				_members.InstanceFields.SetValue ("CBus4.B", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232H']/field[@name='CBus5']"
		[Register ("CBus5")]
		public sbyte CBus5 {
			get {
				// Reads the Java byte field CBus5.
				return _members.InstanceFields.GetSByteValue ("CBus5.B", this);
			}
			set {
				_members.InstanceFields.SetValue ("CBus5.B", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232H']/field[@name='CBus6']"
		[Register ("CBus6")]
		public sbyte CBus6 {
			get {
				return _members.InstanceFields.GetSByteValue ("CBus6.B", this);
			}
			set {
				_members.InstanceFields.SetValue ("CBus6.B", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232H']/field[@name='CBus7']"
		[Register ("CBus7")]
		public sbyte CBus7 {
			get {
				return _members.InstanceFields.GetSByteValue ("CBus7.B", this);
			}
			set {
				_members.InstanceFields.SetValue ("CBus7.B", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232H']/field[@name='CBus8']"
		[Register ("CBus8")]
		public sbyte CBus8 {
			get {
				// Reads the Java byte field CBus8.
				return _members.InstanceFields.GetSByteValue ("CBus8.B", this);
			}
			set {
				_members.InstanceFields.SetValue ("CBus8.B", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232H']/field[@name='CBus9']"
		[Register ("CBus9")]
		public sbyte CBus9 {
			get {
				// CBus9 is the last of the ten pin fields; there is no CBus10 on this class.
				return _members.InstanceFields.GetSByteValue ("CBus9.B", this);
			}
			set {
				_members.InstanceFields.SetValue ("CBus9.B", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232H']/field[@name='FastSerial']"
		[Register ("FastSerial")]
		public bool FastSerial {
			get {
				// Reads FastSerial from the Java object each time; no managed copy exists.
				return _members.InstanceFields.GetBooleanValue ("FastSerial.Z", this);
			}
			set {
				_members.InstanceFields.SetValue ("FastSerial.Z", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232H']/field[@name='FIFO']"
		[Register ("FIFO")]
		public bool Fifo {
			get {
				// The managed name Fifo differs from the Java field FIFO; only the string passed
				// here decides which field is read.
				return _members.InstanceFields.GetBooleanValue ("FIFO.Z", this);
			}
			set {
				_members.InstanceFields.SetValue ("FIFO.Z", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232H']/field[@name='FIFOTarget']"
		[Register ("FIFOTarget")]
		public bool FIFOTarget {
			get {
				// Reads the Java boolean FIFOTarget, a field distinct from FIFO.
				return _members.InstanceFields.GetBooleanValue ("FIFOTarget.Z", this);
			}
			set {
				_members.InstanceFields.SetValue ("FIFOTarget.Z", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232H']/field[@name='FT1248']"
		[Register ("FT1248")]
		public bool Ft1248 {
			get {
				// The managed name Ft1248 maps to the Java field FT1248 through the string here,
				// not through the property name.
				return _members.InstanceFields.GetBooleanValue ("FT1248.Z", this);
			}
			set {
				_members.InstanceFields.SetValue ("FT1248.Z", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232H']/field[@name='FT1248ClockPolarity']"
		[Register ("FT1248ClockPolarity")]
		public bool FT1248ClockPolarity {
			get {
				// Reads the Java boolean FT1248ClockPolarity.
				return _members.InstanceFields.GetBooleanValue ("FT1248ClockPolarity.Z", this);
			}
			set {
				_members.InstanceFields.SetValue ("FT1248ClockPolarity.Z", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232H']/field[@name='FT1248FlowControl']"
		[Register ("FT1248FlowControl")]
		public bool FT1248FlowControl {
			get {
				// Reads the Java boolean FT1248FlowControl.
				return _members.InstanceFields.GetBooleanValue ("FT1248FlowControl.Z", this);
			}
			set {
				_members.InstanceFields.SetValue ("FT1248FlowControl.Z", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232H']/field[@name='FT1248LSB']"
		[Register ("FT1248LSB")]
		public bool Ft1248lsb {
			get {
				// Ft1248lsb reads the Java field FT1248LSB; the case difference matters only on
				// the managed side.
				return _members.InstanceFields.GetBooleanValue ("FT1248LSB.Z", this);
			}
			set {
				_members.InstanceFields.SetValue ("FT1248LSB.Z", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232H']/field[@name='LoadD2XX']"
		[Register ("LoadD2XX")]
		public bool LoadD2XX {
			get {
				// Reads the Java boolean LoadD2XX; it and LoadVCP are separate fields, so both can
				// be true or both false.
				return _members.InstanceFields.GetBooleanValue ("LoadD2XX.Z", this);
			}
			set {
				_members.InstanceFields.SetValue ("LoadD2XX.Z", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232H']/field[@name='LoadVCP']"
		[Register ("LoadVCP")]
		public bool LoadVCP {
			get {
				// Reads the Java boolean LoadVCP.
				return _members.InstanceFields.GetBooleanValue ("LoadVCP.Z", this);
			}
			set {
				_members.InstanceFields.SetValue ("LoadVCP.Z", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232H']/field[@name='PowerSaveEnable']"
		[Register ("PowerSaveEnable")]
		public bool PowerSaveEnable {
			get {
				// Reads the Java boolean PowerSaveEnable.
				return _members.InstanceFields.GetBooleanValue ("PowerSaveEnable.Z", this);
			}
			set {
				_members.InstanceFields.SetValue ("PowerSaveEnable.Z", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232H']/field[@name='UART']"
		[Register ("UART")]
		public bool Uart {
			get {
				// The managed name Uart maps to the Java field UART through this string.
				return _members.InstanceFields.GetBooleanValue ("UART.Z", this);
			}
			set {
				_members.InstanceFields.SetValue ("UART.Z", this, value);
			}
		}

		/// <summary>
		/// Returns the JNI class reference held by _members; "new" hides the inherited class_ref,
		/// so code in this assembly asking this type gets the FT_EEPROM_232H class rather than
		/// FT_EEPROM.
		/// </summary>
		internal static new IntPtr class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			// Gives the runtime this class's member table when it works with an instance, so
			// lookups use FT_EEPROM_232H's Java class.
			get { return _members; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override IntPtr ThresholdClass {
			// The Java class this wrapper corresponds to, paired with ThresholdType below; the
			// binding runtime compares GetType() with ThresholdType to decide whether calls must
			// be dispatched virtually for a managed subclass.
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override global::System.Type ThresholdType {
			// The managed type registered with _members, here typeof(FT_EEPROM_232H).
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Used by the runtime to wrap an existing Java object; transfer says whether this wrapper
		/// takes over the JNI reference or leaves it with the caller. No Java constructor runs on
		/// this path.
		/// </summary>
		protected FT_EEPROM_232H (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232H']/constructor[@name='FT_EEPROM_232H' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe FT_EEPROM_232H () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// The base call receives IntPtr.Zero, so Handle is normally still zero here; it is
			// non-zero only if a handle was attached during base construction, and creating
			// another Java object would replace it, so the method stops.
			if (Handle != IntPtr.Zero)
				return;

			// Allocates the Java object for the no-argument "()V" constructor; passing GetType()
			// lets a managed subclass be matched to its own Java type instead of FT_EEPROM_232H.
			var __o = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
			// TransferLocalRef hands the local JNI reference to this peer, which then owns it; the
			// handle is bound before the Java constructor runs, so callbacks from that constructor
			// can reach this managed object.
			SetHandle (__o.Handle, JniHandleOwnership.TransferLocalRef);
			// Runs the Java no-argument constructor on the object allocated above, completing the
			// three-step start, bind, finish sequence that the steps above require in this order.
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		}

		/// <summary>
		/// One table per class, shared by all instances: every field accessor, both constructors
		/// and the type-lookup properties read from it. The JNI name uses slashes, and the managed
		/// type lets the runtime map Java objects of this class back to FT_EEPROM_232H.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/calvolor/j2xx/FT_EEPROM_232H", typeof (FT_EEPROM_232H));

		// Metadata.xml XPath class reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232H.CBUS']"
		[global::Android.Runtime.Register ("com/calvolor/j2xx/FT_EEPROM_232H$CBUS", DoNotGenerateAcw=true)]
		public sealed class CBUS : global::Java.Lang.Object {

			/// <summary>
			/// Hides the class_ref inherited from Java.Lang.Object so it returns the CBUS Java
			/// class.
			/// </summary>
			internal new static IntPtr class_ref {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				// Returns the CBUS member table, not the outer class's.
				get { return _members; }
			}

			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
			protected override IntPtr ThresholdClass {
				// JNI class handle for FT_EEPROM_232H$CBUS, used with ThresholdType the same way
				// as in the outer class.
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
			protected override global::System.Type ThresholdType {
				// The managed type typeof(CBUS) registered in _members.
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// Internal, so only this assembly can wrap an existing Java CBUS object; other code
			/// can only create new ones through the public constructor.
			/// </summary>
			internal CBUS (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

			// Metadata.xml XPath constructor reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232H.CBUS']/constructor[@name='FT_EEPROM_232H.CBUS' and count(parameter)=0]"
			[Register (".ctor", "()V", "")]
			public unsafe CBUS () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
			{
				// Same guard as the outer constructor: stop if a handle already exists after base
				// construction.
				if (Handle != IntPtr.Zero)
					return;

				// Same start, bind, finish sequence as FT_EEPROM_232H's constructor, here for the
				// CBUS Java class.
				var __o = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
				SetHandle (__o.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
			}

			/// <summary>
			/// The "$" in the JNI name marks a nested Java class; no fields or methods are bound on
			/// CBUS here, so an instance only stands for a Java object.
			/// </summary>
			static readonly JniPeerMembers _members = new XAPeerMembers ("com/calvolor/j2xx/FT_EEPROM_232H$CBUS", typeof (CBUS));
		}

		// Metadata.xml XPath class reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232H.DRIVE_STRENGTH']"
		[global::Android.Runtime.Register ("com/calvolor/j2xx/FT_EEPROM_232H$DRIVE_STRENGTH", DoNotGenerateAcw=true)]
		public sealed class DRIVE_STRENGTH : global::Java.Lang.Object {

			/// <summary>
			/// Hides the inherited class_ref so it returns the DRIVE_STRENGTH Java class.
			/// </summary>
			internal new static IntPtr class_ref {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				// Returns the DRIVE_STRENGTH member table.
				get { return _members; }
			}

			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
			protected override IntPtr ThresholdClass {
				// JNI class handle for FT_EEPROM_232H$DRIVE_STRENGTH.
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
			protected override global::System.Type ThresholdType {
				// The managed type typeof(DRIVE_STRENGTH) registered in _members.
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// Internal wrapping constructor; no Java constructor runs and ownership follows
			/// transfer.
			/// </summary>
			internal DRIVE_STRENGTH (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

			// Metadata.xml XPath constructor reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232H.DRIVE_STRENGTH']/constructor[@name='FT_EEPROM_232H.DRIVE_STRENGTH' and count(parameter)=0]"
			[Register (".ctor", "()V", "")]
			public unsafe DRIVE_STRENGTH () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
			{
				// Stops if base construction already attached a handle, avoiding a second Java
				// object.
				if (Handle != IntPtr.Zero)
					return;

				// Allocates the Java DRIVE_STRENGTH object, then the next two lines bind its
				// handle and run its constructor in that order.
				var __o = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
				SetHandle (__o.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
			}

			/// <summary>
			/// Per-class table for FT_EEPROM_232H$DRIVE_STRENGTH; like CBUS, this class binds no
			/// fields or methods here.
			/// </summary>
			static readonly JniPeerMembers _members = new XAPeerMembers ("com/calvolor/j2xx/FT_EEPROM_232H$DRIVE_STRENGTH", typeof (DRIVE_STRENGTH));
		}
	}
}
