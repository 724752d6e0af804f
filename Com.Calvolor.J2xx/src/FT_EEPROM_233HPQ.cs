/*
 * Wraps a Java EEPROM settings object so that managed code can read and change its per-channel
 * drive, Schmitt and slew options, the CBus0–CBus9 pin bytes and a set of mode and load flags.
 * Every property forwards straight to a Java instance field through the shared static _members
 * table. The values therefore live only in the Java object, and each get or set is one JNI field
 * access. The public constructor creates the Java object and then runs its no-argument
 * constructor, while the protected one adopts an existing Java reference. The nested CBUS and
 * DRIVE_STRENGTH classes wrap their own Java nested classes in the same way.
 */
using System;
using Android.Runtime;

namespace Com.Calvolor.J2xx {
	/// <summary>
	///  This class defines the EEPROM contents for the <c> FT232H </c> based device FT_EEPROM_233HPQ <br></br>
	/// 
	///  </summary>
	// Metadata.xml XPath class reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_233HPQ']"
	[global::Android.Runtime.Register ("com/calvolor/j2xx/FT_EEPROM_233HPQ", DoNotGenerateAcw=true)]
	public class FT_EEPROM_233HPQ : global::Com.Calvolor.J2xx.FT_EEPROM {
		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_233HPQ']/field[@name='AL_DriveCurrent']"
		[Register ("AL_DriveCurrent")]
		public sbyte ALDriveCurrent {
			// The string names the Java field followed by its JNI type code, where "B" means a
			// Java byte. The lookup happens at run time, so a typo here or a renamed Java field
			// fails only when this getter runs, not at build time.
			get {
				// A Java byte is signed, so stored values above 127 come back negative. For
				// example, a raw 0xC8 (200) reads as -56 and becomes 200 again after masking with
				// 0xFF.
				return _members.InstanceFields.GetSByteValue ("AL_DriveCurrent.B", this);
			}
			set {
				// The value goes straight into the Java object with no range check here. Writing
				// -56 stores the byte 0xC8 unchanged.
				_members.InstanceFields.SetValue ("AL_DriveCurrent.B", this, value);
			}
		}

		/// <summary>
		///  Enables or disables Schmitt input on Channel A. <br></br>
		/// 
		///  </summary>
		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_233HPQ']/field[@name='AL_SchmittInput']"
		[Register ("AL_SchmittInput")]
		public bool ALSchmittInput {
			get {
				// "Z" is the JNI type code for a Java boolean. The part before the dot must match
				// the Java field name exactly, including case.
				return _members.InstanceFields.GetBooleanValue ("AL_SchmittInput.Z", this);
			}
			set {
				_members.InstanceFields.SetValue ("AL_SchmittInput.Z", this, value);
			}
		}

		/// <summary>
		///  Enables or disables slow slew rate on DSR, RI, RXD, DTR, and TXD on channel A. <br></br>
		/// 
		///  </summary>
		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_233HPQ']/field[@name='AL_SlowSlew']"
		[Register ("AL_SlowSlew")]
		public bool ALSlowSlew {
			get {
				// The slew and Schmitt flags of channel A are separate Java fields, so setting one
				// leaves the other untouched.
				return _members.InstanceFields.GetBooleanValue ("AL_SlowSlew.Z", this);
			}
			set {
				_members.InstanceFields.SetValue ("AL_SlowSlew.Z", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_233HPQ']/field[@name='BL_DriveCurrent']"
		[Register ("BL_DriveCurrent")]
		public sbyte BLDriveCurrent {
			get {
				// Same signed-byte handling as ALDriveCurrent, but against the channel B field, so
				// the two channels are read and written independently.
				return _members.InstanceFields.GetSByteValue ("BL_DriveCurrent.B", this);
			}
			set {
				_members.InstanceFields.SetValue ("BL_DriveCurrent.B", this, value);
			}
		}

		/// <summary>
		///  Enables or disables Schmitt input on Channel B. <br></br>
		/// 
		///  </summary>
		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_233HPQ']/field[@name='BL_SchmittInput']"
		[Register ("BL_SchmittInput")]
		public bool BLSchmittInput {
			get {
				return _members.InstanceFields.GetBooleanValue ("BL_SchmittInput.Z", this);
			}
			set {
				_members.InstanceFields.SetValue ("BL_SchmittInput.Z", this, value);
			}
		}

		/// <summary>
		///  Enables or disables slow slew rate on DSR, RI, RXD, DTR, and TXD on channel B. <br></br>
		/// 
		///  </summary>
		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_233HPQ']/field[@name='BL_SlowSlew']"
		[Register ("BL_SlowSlew")]
		public bool BLSlowSlew {
			get {
				return _members.InstanceFields.GetBooleanValue ("BL_SlowSlew.Z", this);
			}
			set {
				_members.InstanceFields.SetValue ("BL_SlowSlew.Z", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_233HPQ']/field[@name='CBus0']"
		[Register ("CBus0")]
		public sbyte CBus0 {
			// Each CBus property maps to its own byte field named by its index. The values are
			// signed like the drive-current bytes, so codes above 127 read back negative.
			get {
				return _members.InstanceFields.GetSByteValue ("CBus0.B", this);
			}
			set {
				// Nothing here limits the value to particular codes; any sbyte from -128 to 127 is
				// written as is.
				_members.InstanceFields.SetValue ("CBus0.B", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_233HPQ']/field[@name='CBus1']"
		[Register ("CBus1")]
		public sbyte CBus1 {
			get {
				return _members.InstanceFields.GetSByteValue ("CBus1.B", this);
			}
			set {
				_members.InstanceFields.SetValue ("CBus1.B", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_233HPQ']/field[@name='CBus2']"
		[Register ("CBus2")]
		public sbyte CBus2 {
			get {
				return _members.InstanceFields.GetSByteValue ("CBus2.B", this);
			}
			set {
				_members.InstanceFields.SetValue ("CBus2.B", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_233HPQ']/field[@name='CBus3']"
		[Register ("CBus3")]
		public sbyte CBus3 {
			get {
				return _members.InstanceFields.GetSByteValue ("CBus3.B", this);
			}
			set {
				_members.InstanceFields.SetValue ("CBus3.B", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_233HPQ']/field[@name='CBus4']"
		[Register ("CBus4")]
		public sbyte CBus4 {
			get {
				return _members.InstanceFields.GetSByteValue ("CBus4.B", this);
			}
			set {
				_members.InstanceFields.SetValue ("CBus4.B", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_233HPQ']/field[@name='CBus5']"
		[Register ("CBus5")]
		public sbyte CBus5 {
			get {
				return _members.InstanceFields.GetSByteValue ("CBus5.B", this);
			}
			set {
				_members.InstanceFields.SetValue ("CBus5.B", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_233HPQ']/field[@name='CBus6']"
		[Register ("CBus6")]
		public sbyte CBus6 {
			get {
				return _members.InstanceFields.GetSByteValue ("CBus6.B", this);
			}
			set {
				_members.InstanceFields.SetValue ("CBus6.B", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_233HPQ']/field[@name='CBus7']"
		[Register ("CBus7")]
		public sbyte CBus7 {
			get {
				return _members.InstanceFields.GetSByteValue ("CBus7.B", this);
			}
			set {
				_members.InstanceFields.SetValue ("CBus7.B", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_233HPQ']/field[@name='CBus8']"
		[Register ("CBus8")]
		public sbyte CBus8 {
			get {
				return _members.InstanceFields.GetSByteValue ("CBus8.B", this);
			}
			set {
				_members.InstanceFields.SetValue ("CBus8.B", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_233HPQ']/field[@name='CBus9']"
		[Register ("CBus9")]
		public sbyte CBus9 {
			get {
				return _members.InstanceFields.GetSByteValue ("CBus9.B", this);
			}
			set {
				_members.InstanceFields.SetValue ("CBus9.B", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_233HPQ']/field[@name='FastSerial']"
		[Register ("FastSerial")]
		public bool FastSerial {
			get {
				// The Java field is read on every call and nothing is cached on the managed side,
				// so a change made from Java code shows up on the next get.
				return _members.InstanceFields.GetBooleanValue ("FastSerial.Z", this);
			}
			set {
				_members.InstanceFields.SetValue ("FastSerial.Z", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_233HPQ']/field[@name='FIFO']"
		[Register ("FIFO")]
		public bool Fifo {
			get {
				// The C# name Fifo differs from the Java field FIFO. Only the quoted string is
				// matched at run time, so renaming the property is harmless but changing the
				// string is not.
				return _members.InstanceFields.GetBooleanValue ("FIFO.Z", this);
			}
			set {
				_members.InstanceFields.SetValue ("FIFO.Z", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_233HPQ']/field[@name='FIFOTarget']"
		[Register ("FIFOTarget")]
		public bool FIFOTarget {
			get {
				return _members.InstanceFields.GetBooleanValue ("FIFOTarget.Z", this);
			}
			set {
				_members.InstanceFields.SetValue ("FIFOTarget.Z", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_233HPQ']/field[@name='FT1248']"
		[Register ("FT1248")]
		public bool Ft1248 {
			get {
				return _members.InstanceFields.GetBooleanValue ("FT1248.Z", this);
			}
			set {
				_members.InstanceFields.SetValue ("FT1248.Z", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_233HPQ']/field[@name='FT1248ClockPolarity']"
		[Register ("FT1248ClockPolarity")]
		public bool FT1248ClockPolarity {
			get {
				return _members.InstanceFields.GetBooleanValue ("FT1248ClockPolarity.Z", this);
			}
			set {
				_members.InstanceFields.SetValue ("FT1248ClockPolarity.Z", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_233HPQ']/field[@name='FT1248FlowControl']"
		[Register ("FT1248FlowControl")]
		public bool FT1248FlowControl {
			get {
				return _members.InstanceFields.GetBooleanValue ("FT1248FlowControl.Z", this);
			}
			set {
				_members.InstanceFields.SetValue ("FT1248FlowControl.Z", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_233HPQ']/field[@name='FT1248LSB']"
		[Register ("FT1248LSB")]
		public bool Ft1248lsb {
			get {
				// As with Fifo, the property name Ft1248lsb differs in case from the Java field
				// FT1248LSB, which the quoted string keeps.
				return _members.InstanceFields.GetBooleanValue ("FT1248LSB.Z", this);
			}
			set {
				_members.InstanceFields.SetValue ("FT1248LSB.Z", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_233HPQ']/field[@name='LoadD2XX']"
		[Register ("LoadD2XX")]
		public bool LoadD2XX {
			get {
				return _members.InstanceFields.GetBooleanValue ("LoadD2XX.Z", this);
			}
			set {
				_members.InstanceFields.SetValue ("LoadD2XX.Z", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_233HPQ']/field[@name='LoadVCP']"
		[Register ("LoadVCP")]
		public bool LoadVCP {
			get {
				return _members.InstanceFields.GetBooleanValue ("LoadVCP.Z", this);
			}
			set {
				_members.InstanceFields.SetValue ("LoadVCP.Z", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_233HPQ']/field[@name='PowerSaveEnable']"
		[Register ("PowerSaveEnable")]
		public bool PowerSaveEnable {
			get {
				return _members.InstanceFields.GetBooleanValue ("PowerSaveEnable.Z", this);
			}
			set {
				_members.InstanceFields.SetValue ("PowerSaveEnable.Z", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_233HPQ']/field[@name='UART']"
		[Register ("UART")]
		public bool Uart {
			get {
				return _members.InstanceFields.GetBooleanValue ("UART.Z", this);
			}
			set {
				_members.InstanceFields.SetValue ("UART.Z", this, value);
			}
		}

		/// <summary>
		/// Returns the JNI handle of the Java class bound in _members, the same value that
		/// ThresholdClass returns.
		/// </summary>
		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		/// <summary>
		/// Gives the base class this type's own member table, so lookups made through
		/// JniPeerMembers use FT_EEPROM_233HPQ's table and not that of the parent FT_EEPROM.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// ThresholdClass and ThresholdType return the Java class handle and the managed type
		/// registered in _members. The base class compares against them to tell an instance of
		/// exactly this type from one of a managed subclass.
		/// </summary>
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
		/// Wraps an existing Java object instead of creating one. The transfer argument decides
		/// whether this wrapper takes over the given reference or leaves it with the caller
		/// (DoNotTransfer).
		/// </summary>
		protected FT_EEPROM_233HPQ (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		/// <summary>
		/// Passing IntPtr.Zero to the base creates no Java object, so this constructor has to build
		/// one itself in the steps below.
		/// </summary>
		[global::Android.Runtime.Register (".ctor", "()V", "")]
		public unsafe FT_EEPROM_233HPQ ()
			: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// If a handle is already attached, the Java object exists and building another would
			// replace it, so the constructor stops here.
			if (Handle != IntPtr.Zero)
				return;

			// StartCreateInstance allocates the Java object for GetType(), so a managed subclass
			// gets its own Java class rather than FT_EEPROM_233HPQ. TransferLocalRef lets the
			// wrapper take over the returned local reference.
			SetHandle (
					_members.InstanceMethods.StartCreateInstance ("()V", GetType (), null).Handle,
					JniHandleOwnership.TransferLocalRef);
			// The Java no-argument constructor runs only after SetHandle, so any callback into
			// managed code during construction can already find this wrapper by its handle.
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		}

		/// <summary>
		/// One table per class, shared by all instances. It ties the Java class name to this
		/// managed type and serves every field read, field write and constructor call above.
		/// </summary>
		static readonly global::Java.Interop.JniPeerMembers _members = new XAPeerMembers ("com/calvolor/j2xx/FT_EEPROM_233HPQ", typeof (global::Com.Calvolor.J2xx.FT_EEPROM_233HPQ));

		/// <summary>
		///  Constants used by the EEPROM to configure the <c> FT232H </c> CBUS signals. <br></br>
		/// 
		///  </summary>
		// Metadata.xml XPath class reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_233HPQ$CBUS']"
		[global::Android.Runtime.Register ("com/calvolor/j2xx/FT_EEPROM_233HPQ$CBUS", DoNotGenerateAcw=true)]
		public sealed class CBUS : global::Java.Lang.Object {

			/// <summary>
			/// These members follow the outer class's pattern but read the nested class's own
			/// _members, so they return the handle of CBUS's Java class, not that of
			/// FT_EEPROM_233HPQ.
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
			/// This constructor is internal rather than protected because CBUS is sealed; only code
			/// in this assembly can wrap an existing Java reference as CBUS.
			/// </summary>
			internal CBUS (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
			{
			}

			/// <summary>
			/// Creates a new Java CBUS object using the same allocate, attach and construct order
			/// as the outer constructor.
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
			/// The "$" in the JNI name marks CBUS as a nested class of FT_EEPROM_233HPQ. The string
			/// must match the Java class exactly or the lookup fails at run time.
			/// </summary>
			static readonly global::Java.Interop.JniPeerMembers _members = new XAPeerMembers ("com/calvolor/j2xx/FT_EEPROM_233HPQ$CBUS", typeof (global::Com.Calvolor.J2xx.FT_EEPROM_233HPQ.CBUS));

		}

		/// <summary>
		///  Constants for setting the Drive Strength of channel A and B. <br></br>
		/// 
		///  </summary>
		// Metadata.xml XPath class reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_233HPQ$DRIVE_STRENGTH']"
		[global::Android.Runtime.Register ("com/calvolor/j2xx/FT_EEPROM_233HPQ$DRIVE_STRENGTH", DoNotGenerateAcw=true)]
		public sealed class DRIVE_STRENGTH : global::Java.Lang.Object {

			/// <summary>
			/// Same lookup plumbing as CBUS, but bound to the DRIVE_STRENGTH table.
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
			/// Internal for the same reason as the CBUS wrapping constructor.
			/// </summary>
			internal DRIVE_STRENGTH (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
			{
			}

			/// <summary>
			/// Creates a Java DRIVE_STRENGTH object using the same allocate, attach and construct
			/// order.
			/// </summary>
			[global::Android.Runtime.Register (".ctor", "()V", "")]
			public unsafe DRIVE_STRENGTH ()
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
			/// A separate table bound to the $DRIVE_STRENGTH Java name. Nothing in this file links
			/// it to the ALDriveCurrent or BLDriveCurrent fields.
			/// </summary>
			static readonly global::Java.Interop.JniPeerMembers _members = new XAPeerMembers ("com/calvolor/j2xx/FT_EEPROM_233HPQ$DRIVE_STRENGTH", typeof (global::Com.Calvolor.J2xx.FT_EEPROM_233HPQ.DRIVE_STRENGTH));

		}
	}
}
