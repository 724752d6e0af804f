/*
 * Gives C# read and write access to the public fields of the Java class FT_EEPROM_232HPQ, which
 * extends FT_EEPROM. Each property is a thin pass-through: its getter reads the Java field by name
 * and JNI type descriptor through the static member table, and its setter writes the value back at
 * once. Nothing is cached on the managed side, so every access crosses into Java. Byte fields
 * surface as sbyte and boolean fields as bool. An instance comes either from wrapping an existing
 * Java reference or from the no-argument constructor.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Calvolor.J2xx {

	// Metadata.xml XPath class reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232HPQ']"
	[Register ("com/calvolor/j2xx/FT_EEPROM_232HPQ", DoNotGenerateAcw=true)]
	public partial class FT_EEPROM_232HPQ : global::Com.Calvolor.J2xx.FT_EEPROM {

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232HPQ']/field[@name='AL_DriveCurrent']"
		[Register ("AL_DriveCurrent")]
		public sbyte ALDriveCurrent {
			// Reads the Java field on every call; the id 'AL_DriveCurrent.B' pairs the Java field
			// name with descriptor B, a signed 8-bit byte, which is why the property type is sbyte
			// rather than byte.
			get {
				const string __id = "AL_DriveCurrent.B";

			// A stored bit pattern above 127 comes back negative: a Java byte holding 0xC8 reads
			// as -56, so callers treating it as unsigned must cast to byte.
			var __v = _members.InstanceFields.GetSByteValue (__id, this);
			return __v;
			}

			// Writes straight to the Java object; sbyte already limits value to -128..127, so an
			// unsigned 200 must be passed as unchecked((sbyte)200), which is -56.
			set {
				const string __id = "AL_DriveCurrent.B";

				_members.InstanceFields.SetValue (__id, this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232HPQ']/field[@name='AL_SchmittInput']"
		[Register ("AL_SchmittInput")]
		public bool ALSchmittInput {
			// Descriptor Z marks a Java boolean; the value maps one-to-one onto bool with no
			// conversion.
			get {
				const string __id = "AL_SchmittInput.Z";

			var __v = _members.InstanceFields.GetBooleanValue (__id, this);
			return __v;
			}

			// The id must match the getter's exactly; a mismatched name or descriptor is only
			// caught when the JNI field lookup runs, not at compile time.
			set {
				const string __id = "AL_SchmittInput.Z";

				_members.InstanceFields.SetValue (__id, this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232HPQ']/field[@name='AL_SlowSlew']"
		[Register ("AL_SlowSlew")]
		public bool ALSlowSlew {
			// Same read path as the other boolean fields; the value reflects whatever the Java
			// side last stored, including changes made there after this wrapper was created.
			get {
				const string __id = "AL_SlowSlew.Z";

			var __v = _members.InstanceFields.GetBooleanValue (__id, this);
			return __v;
			}

			set {
				const string __id = "AL_SlowSlew.Z";

				_members.InstanceFields.SetValue (__id, this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232HPQ']/field[@name='BL_DriveCurrent']"
		[Register ("BL_DriveCurrent")]
		public sbyte BLDriveCurrent {
			// Counterpart of ALDriveCurrent for the field BL_DriveCurrent, with the same sbyte
			// sign rules on read and write.
			get {
				const string __id = "BL_DriveCurrent.B";

			var __v = _members.InstanceFields.GetSByteValue (__id, this);
			return __v;
			}

			set {
				const string __id = "BL_DriveCurrent.B";

				_members.InstanceFields.SetValue (__id, this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232HPQ']/field[@name='BL_SchmittInput']"
		[Register ("BL_SchmittInput")]
		public bool BLSchmittInput {
			// Paired with ALSchmittInput; the two are separate Java fields and setting one leaves
			// the other unchanged.
			get {
				const string __id = "BL_SchmittInput.Z";

			var __v = _members.InstanceFields.GetBooleanValue (__id, this);
			return __v;
			}

			set {
				const string __id = "BL_SchmittInput.Z";

				_members.InstanceFields.SetValue (__id, this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232HPQ']/field[@name='BL_SlowSlew']"
		[Register ("BL_SlowSlew")]
		public bool BLSlowSlew {
			get {
				const string __id = "BL_SlowSlew.Z";

			var __v = _members.InstanceFields.GetBooleanValue (__id, this);
			return __v;
			}

			set {
				const string __id = "BL_SlowSlew.Z";

				_members.InstanceFields.SetValue (__id, this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232HPQ']/field[@name='CBus0']"
		[Register ("CBus0")]
		public sbyte CBus0 {
			// CBus0 through CBus9 are ten separate byte fields, each read and written
			// independently by name; there is no indexer, so code that loops over them must name
			// each property.
			get {
				const string __id = "CBus0.B";

			var __v = _members.InstanceFields.GetSByteValue (__id, this);
			return __v;
			}

			// The value is stored in the Java field as given, with no mapping or validation on
			// this side.
			set {
				const string __id = "CBus0.B";

				_members.InstanceFields.SetValue (__id, this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232HPQ']/field[@name='CBus1']"
		[Register ("CBus1")]
		public sbyte CBus1 {
			get {
				const string __id = "CBus1.B";

			var __v = _members.InstanceFields.GetSByteValue (__id, this);
			return __v;
			}

			set {
				const string __id = "CBus1.B";

				_members.InstanceFields.SetValue (__id, this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232HPQ']/field[@name='CBus2']"
		[Register ("CBus2")]
		public sbyte CBus2 {
			get {
				const string __id = "CBus2.B";

			var __v = _members.InstanceFields.GetSByteValue (__id, this);
			return __v;
			}

			set {
				const string __id = "CBus2.B";

				_members.InstanceFields.SetValue (__id, this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232HPQ']/field[@name='CBus3']"
		[Register ("CBus3")]
		public sbyte CBus3 {
			get {
				const string __id = "CBus3.B";

			var __v = _members.InstanceFields.GetSByteValue (__id, this);
			return __v;
			}

			set {
				const string __id = "CBus3.B";

				_members.InstanceFields.SetValue (__id, this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232HPQ']/field[@name='CBus4']"
		[Register ("CBus4")]
		public sbyte CBus4 {
			get {
				const string __id = "CBus4.B";

			var __v = _members.InstanceFields.GetSByteValue (__id, this);
			return __v;
			}

			set {
				const string __id = "CBus4.B";

				_members.InstanceFields.SetValue (__id, this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232HPQ']/field[@name='CBus5']"
		[Register ("CBus5")]
		public sbyte CBus5 {
			get {
				const string __id = "CBus5.B";

			var __v = _members.InstanceFields.GetSByteValue (__id, this);
			return __v;
			}

			set {
				const string __id = "CBus5.B";

				_members.InstanceFields.SetValue (__id, this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232HPQ']/field[@name='CBus6']"
		[Register ("CBus6")]
		public sbyte CBus6 {
			get {
				const string __id = "CBus6.B";

			var __v = _members.InstanceFields.GetSByteValue (__id, this);
			return __v;
			}

			set {
				const string __id = "CBus6.B";

				_members.InstanceFields.SetValue (__id, this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232HPQ']/field[@name='CBus7']"
		[Register ("CBus7")]
		public sbyte CBus7 {
			get {
				const string __id = "CBus7.B";

			var __v = _members.InstanceFields.GetSByteValue (__id, this);
			return __v;
			}

			set {
				const string __id = "CBus7.B";

				_members.InstanceFields.SetValue (__id, this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232HPQ']/field[@name='CBus8']"
		[Register ("CBus8")]
		public sbyte CBus8 {
			get {
				const string __id = "CBus8.B";

			var __v = _members.InstanceFields.GetSByteValue (__id, this);
			return __v;
			}

			set {
				const string __id = "CBus8.B";

				_members.InstanceFields.SetValue (__id, this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232HPQ']/field[@name='CBus9']"
		[Register ("CBus9")]
		public sbyte CBus9 {
			// Last of the ten CBus fields in this class; FT_EEPROM_232R exposes only CBus0 to
			// CBus4.
			get {
				const string __id = "CBus9.B";

			var __v = _members.InstanceFields.GetSByteValue (__id, this);
			return __v;
			}

			set {
				const string __id = "CBus9.B";

				_members.InstanceFields.SetValue (__id, this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232HPQ']/field[@name='FastSerial']"
		[Register ("FastSerial")]
		public bool FastSerial {
			// Each access performs a JNI field get; read once into a local when the value is
			// needed repeatedly in a loop.
			get {
				const string __id = "FastSerial.Z";

			var __v = _members.InstanceFields.GetBooleanValue (__id, this);
			return __v;
			}

			set {
				const string __id = "FastSerial.Z";

				_members.InstanceFields.SetValue (__id, this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232HPQ']/field[@name='FIFO']"
		[Register ("FIFO")]
		public bool Fifo {
			// The C# name Fifo differs from the Java field FIFO; the id uses the Java spelling,
			// which is the one that must stay in step with the Java class.
			get {
				const string __id = "FIFO.Z";

			var __v = _members.InstanceFields.GetBooleanValue (__id, this);
			return __v;
			}

			set {
				const string __id = "FIFO.Z";

				_members.InstanceFields.SetValue (__id, this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232HPQ']/field[@name='FIFOTarget']"
		[Register ("FIFOTarget")]
		public bool FIFOTarget {
			get {
				const string __id = "FIFOTarget.Z";

			var __v = _members.InstanceFields.GetBooleanValue (__id, this);
			return __v;
			}

			set {
				const string __id = "FIFOTarget.Z";

				_members.InstanceFields.SetValue (__id, this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232HPQ']/field[@name='FT1248']"
		[Register ("FT1248")]
		public bool Ft1248 {
			// Property Ft1248 binds Java field FT1248; it is distinct from the
			// FT1248ClockPolarity, FT1248FlowControl and FT1248LSB fields that follow, each stored
			// separately.
			get {
				const string __id = "FT1248.Z";

			var __v = _members.InstanceFields.GetBooleanValue (__id, this);
			return __v;
			}

			set {
				const string __id = "FT1248.Z";

				_members.InstanceFields.SetValue (__id, this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232HPQ']/field[@name='FT1248ClockPolarity']"
		[Register ("FT1248ClockPolarity")]
		public bool FT1248ClockPolarity {
			get {
				const string __id = "FT1248ClockPolarity.Z";

			var __v = _members.InstanceFields.GetBooleanValue (__id, this);
			return __v;
			}

			set {
				const string __id = "FT1248ClockPolarity.Z";

				_members.InstanceFields.SetValue (__id, this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232HPQ']/field[@name='FT1248FlowControl']"
		[Register ("FT1248FlowControl")]
		public bool FT1248FlowControl {
			get {
				const string __id = "FT1248FlowControl.Z";

			var __v = _members.InstanceFields.GetBooleanValue (__id, this);
			return __v;
			}

			set {
				const string __id = "FT1248FlowControl.Z";

				_members.InstanceFields.SetValue (__id, this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232HPQ']/field[@name='FT1248LSB']"
		[Register ("FT1248LSB")]
		public bool Ft1248lsb {
			// Java field FT1248LSB is spelled Ft1248lsb in C#; lookups still use the uppercase
			// Java name.
			get {
				const string __id = "FT1248LSB.Z";

			var __v = _members.InstanceFields.GetBooleanValue (__id, this);
			return __v;
			}

			set {
				const string __id = "FT1248LSB.Z";

				_members.InstanceFields.SetValue (__id, this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232HPQ']/field[@name='LoadD2XX']"
		[Register ("LoadD2XX")]
		public bool LoadD2XX {
			// Plain boolean field access like the others; LoadVCP below is a separate field, and
			// nothing here keeps the two in any relation to each other.
			get {
				const string __id = "LoadD2XX.Z";

			var __v = _members.InstanceFields.GetBooleanValue (__id, this);
			return __v;
			}

			set {
				const string __id = "LoadD2XX.Z";

				_members.InstanceFields.SetValue (__id, this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232HPQ']/field[@name='LoadVCP']"
		[Register ("LoadVCP")]
		public bool LoadVCP {
			get {
				const string __id = "LoadVCP.Z";

			var __v = _members.InstanceFields.GetBooleanValue (__id, this);
			return __v;
			}

			set {
				const string __id = "LoadVCP.Z";

				_members.InstanceFields.SetValue (__id, this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232HPQ']/field[@name='PowerSaveEnable']"
		[Register ("PowerSaveEnable")]
		public bool PowerSaveEnable {
			// PowerSaveEnable is read and written like the other boolean fields; setting it only
			// changes the Java field, with no call into any Java method.
			get {
				const string __id = "PowerSaveEnable.Z";

			var __v = _members.InstanceFields.GetBooleanValue (__id, this);
			return __v;
			}

			set {
				const string __id = "PowerSaveEnable.Z";

				_members.InstanceFields.SetValue (__id, this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232HPQ']/field[@name='UART']"
		[Register ("UART")]
		public bool Uart {
			// C# name Uart, Java field UART; same pass-through read.
			get {
				const string __id = "UART.Z";

			var __v = _members.InstanceFields.GetBooleanValue (__id, this);
			return __v;
			}

			set {
				const string __id = "UART.Z";

				_members.InstanceFields.SetValue (__id, this, value);
			}
		}

		/// <summary>
		/// Bound to the Java class FT_EEPROM_232HPQ; every field id above is resolved against this
		/// class through this table.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/calvolor/j2xx/FT_EEPROM_232HPQ", typeof (FT_EEPROM_232HPQ));

		internal static IntPtr class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			// Overridden so the Java.Lang.Object base and callers use this class's member table
			// rather than one bound to the base class.
			get { return _members; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override IntPtr ThresholdClass {
			// ThresholdClass and ThresholdType report this class's Java handle and managed type to
			// the base class.
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Protected so subclasses can pass an existing Java reference up the chain; the transfer
		/// value decides who owns that reference afterwards.
		/// </summary>
		protected FT_EEPROM_232HPQ (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232HPQ']/constructor[@name='FT_EEPROM_232HPQ' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe FT_EEPROM_232HPQ () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			const string __id = "()V";

			// Non-zero means a Java object is already attached, so construction stops here instead
			// of creating another.
			if (((global::Java.Lang.Object) this).Handle != IntPtr.Zero)
				return;

			// Passes the runtime type, not typeof(FT_EEPROM_232HPQ), so a managed subclass is
			// reported as itself; this class is not sealed, unlike the nested types.
			var __r = _members.InstanceMethods.StartCreateInstance (__id, ((object) this).GetType (), null);
			// The wrapper takes over the local reference before FinishCreateInstance runs, so the
			// Java object is already tied to this instance when construction completes.
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance (__id, this, null);
		}
	}
}
