/*
 * Gives C# code access to the Java class com/calvolor/j2xx/FT_EEPROM_2232HPQ as a subclass of
 * FT_EEPROM, with one property per Java instance field. Every getter and setter goes through the
 * shared static _members table. That table finds the Java field by its name plus a JNI type letter
 * and then reads or writes it on the Java object behind this instance. No field value is kept on
 * the managed side, so the Java object holds the only copy of these settings. An instance either
 * wraps an existing Java reference or, through the public constructor, gets a new Java object made
 * by its no-argument constructor.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Calvolor.J2xx;

/// <summary>
/// Register binds this managed class to the named Java class, and DoNotGenerateAcw means no Java
/// wrapper is generated for it, so that Java class has to exist already at run time.
/// </summary>
[global::Android.Runtime.Register("com/calvolor/j2xx/FT_EEPROM_2232HPQ", DoNotGenerateAcw = true)]
public class FT_EEPROM_2232HPQ : global::Com.Calvolor.J2xx.FT_EEPROM
{

	/// <summary>
	/// The id is the Java field name followed by its JNI type letter, and B marks a Java byte. A
	/// Java byte is signed like sbyte, so any value from -128 to 127 passes both ways unchanged.
	/// The letter must stay in step with the property's C# type, because SetValue picks its
	/// overload from the type of value.
	/// </summary>
	[global::Android.Runtime.Register("AH_DriveCurrent")]
	public sbyte AHDriveCurrent
	{
		// Each read crosses into Java and fetches the field's current value. Nothing is cached, so
		// a change made on the Java side shows up on the next get.
		get
		{
			const string __id = "AH_DriveCurrent.B";
			var __v = _members.InstanceFields.GetSByteValue(__id, this);
			return __v;
		}
		// The value is written as given, and nothing here checks its range, so every sbyte reaches
		// the Java field.
		set
		{
			const string __id = "AH_DriveCurrent.B";
			_members.InstanceFields.SetValue(__id, this, value);
		}
	}

	/// <summary>
	/// Z is the JNI letter for a Java boolean, which is why this pair uses GetBooleanValue and the
	/// bool overload of SetValue.
	/// </summary>
	[global::Android.Runtime.Register("AH_SchmittInput")]
	public bool AHSchmittInput
	{
		get
		{
			const string __id = "AH_SchmittInput.Z";
			var __v = _members.InstanceFields.GetBooleanValue(__id, this);
			return __v;
		}
		set
		{
			const string __id = "AH_SchmittInput.Z";
			_members.InstanceFields.SetValue(__id, this, value);
		}
	}

	[global::Android.Runtime.Register("AH_SlowSlew")]
	public bool AHSlowSlew
	{
		get
		{
			const string __id = "AH_SlowSlew.Z";
			var __v = _members.InstanceFields.GetBooleanValue(__id, this);
			return __v;
		}
		set
		{
			const string __id = "AH_SlowSlew.Z";
			_members.InstanceFields.SetValue(__id, this, value);
		}
	}

	/// <summary>
	/// The AL_ group repeats the AH_ pattern of one drive-current byte and two boolean flags, but
	/// each one is a separate Java field.
	/// </summary>
	[global::Android.Runtime.Register("AL_DriveCurrent")]
	public sbyte ALDriveCurrent
	{
		get
		{
			const string __id = "AL_DriveCurrent.B";
			var __v = _members.InstanceFields.GetSByteValue(__id, this);
			return __v;
		}
		set
		{
			const string __id = "AL_DriveCurrent.B";
			_members.InstanceFields.SetValue(__id, this, value);
		}
	}

	[global::Android.Runtime.Register("AL_SchmittInput")]
	public bool ALSchmittInput
	{
		get
		{
			const string __id = "AL_SchmittInput.Z";
			var __v = _members.InstanceFields.GetBooleanValue(__id, this);
			return __v;
		}
		set
		{
			const string __id = "AL_SchmittInput.Z";
			_members.InstanceFields.SetValue(__id, this, value);
		}
	}

	[global::Android.Runtime.Register("AL_SlowSlew")]
	public bool ALSlowSlew
	{
		get
		{
			const string __id = "AL_SlowSlew.Z";
			var __v = _members.InstanceFields.GetBooleanValue(__id, this);
			return __v;
		}
		set
		{
			const string __id = "AL_SlowSlew.Z";
			_members.InstanceFields.SetValue(__id, this, value);
		}
	}

	/// <summary>
	/// Each A_ flag is its own Java boolean. Setting one here neither clears nor changes another,
	/// so any mix of A_FIFO, A_UART and the rest can be written.
	/// </summary>
	[global::Android.Runtime.Register("A_FastSerial")]
	public bool AFastSerial
	{
		get
		{
			const string __id = "A_FastSerial.Z";
			var __v = _members.InstanceFields.GetBooleanValue(__id, this);
			return __v;
		}
		set
		{
			const string __id = "A_FastSerial.Z";
			_members.InstanceFields.SetValue(__id, this, value);
		}
	}

	[global::Android.Runtime.Register("A_FIFO")]
	public bool AFifo
	{
		get
		{
			const string __id = "A_FIFO.Z";
			var __v = _members.InstanceFields.GetBooleanValue(__id, this);
			return __v;
		}
		set
		{
			const string __id = "A_FIFO.Z";
			_members.InstanceFields.SetValue(__id, this, value);
		}
	}

	[global::Android.Runtime.Register("A_FIFOTarget")]
	public bool AFIFOTarget
	{
		get
		{
			const string __id = "A_FIFOTarget.Z";
			var __v = _members.InstanceFields.GetBooleanValue(__id, this);
			return __v;
		}
		set
		{
			const string __id = "A_FIFOTarget.Z";
			_members.InstanceFields.SetValue(__id, this, value);
		}
	}

	[global::Android.Runtime.Register("A_LoadD2XX")]
	public bool ALoadD2XX
	{
		get
		{
			const string __id = "A_LoadD2XX.Z";
			var __v = _members.InstanceFields.GetBooleanValue(__id, this);
			return __v;
		}
		set
		{
			const string __id = "A_LoadD2XX.Z";
			_members.InstanceFields.SetValue(__id, this, value);
		}
	}

	[global::Android.Runtime.Register("A_LoadVCP")]
	public bool ALoadVCP
	{
		get
		{
			const string __id = "A_LoadVCP.Z";
			var __v = _members.InstanceFields.GetBooleanValue(__id, this);
			return __v;
		}
		set
		{
			const string __id = "A_LoadVCP.Z";
			_members.InstanceFields.SetValue(__id, this, value);
		}
	}

	[global::Android.Runtime.Register("A_UART")]
	public bool AUart
	{
		get
		{
			const string __id = "A_UART.Z";
			var __v = _members.InstanceFields.GetBooleanValue(__id, this);
			return __v;
		}
		set
		{
			const string __id = "A_UART.Z";
			_members.InstanceFields.SetValue(__id, this, value);
		}
	}

	/// <summary>
	/// The BH_ and BL_ groups match AH_ and AL_ field for field under their own Java names, so an
	/// edit on the A side is not carried over to these.
	/// </summary>
	[global::Android.Runtime.Register("BH_DriveCurrent")]
	public sbyte BHDriveCurrent
	{
		get
		{
			const string __id = "BH_DriveCurrent.B";
			var __v = _members.InstanceFields.GetSByteValue(__id, this);
			return __v;
		}
		set
		{
			const string __id = "BH_DriveCurrent.B";
			_members.InstanceFields.SetValue(__id, this, value);
		}
	}

	[global::Android.Runtime.Register("BH_SchmittInput")]
	public bool BHSchmittInput
	{
		get
		{
			const string __id = "BH_SchmittInput.Z";
			var __v = _members.InstanceFields.GetBooleanValue(__id, this);
			return __v;
		}
		set
		{
			const string __id = "BH_SchmittInput.Z";
			_members.InstanceFields.SetValue(__id, this, value);
		}
	}

	[global::Android.Runtime.Register("BH_SlowSlew")]
	public bool BHSlowSlew
	{
		get
		{
			const string __id = "BH_SlowSlew.Z";
			var __v = _members.InstanceFields.GetBooleanValue(__id, this);
			return __v;
		}
		set
		{
			const string __id = "BH_SlowSlew.Z";
			_members.InstanceFields.SetValue(__id, this, value);
		}
	}

	[global::Android.Runtime.Register("BL_DriveCurrent")]
	public sbyte BLDriveCurrent
	{
		get
		{
			const string __id = "BL_DriveCurrent.B";
			var __v = _members.InstanceFields.GetSByteValue(__id, this);
			return __v;
		}
		set
		{
			const string __id = "BL_DriveCurrent.B";
			_members.InstanceFields.SetValue(__id, this, value);
		}
	}

	[global::Android.Runtime.Register("BL_SchmittInput")]
	public bool BLSchmittInput
	{
		get
		{
			const string __id = "BL_SchmittInput.Z";
			var __v = _members.InstanceFields.GetBooleanValue(__id, this);
			return __v;
		}
		set
		{
			const string __id = "BL_SchmittInput.Z";
			_members.InstanceFields.SetValue(__id, this, value);
		}
	}

	[global::Android.Runtime.Register("BL_SlowSlew")]
	public bool BLSlowSlew
	{
		get
		{
			const string __id = "BL_SlowSlew.Z";
			var __v = _members.InstanceFields.GetBooleanValue(__id, this);
			return __v;
		}
		set
		{
			const string __id = "BL_SlowSlew.Z";
			_members.InstanceFields.SetValue(__id, this, value);
		}
	}

	/// <summary>
	/// The B_ flags pair one to one with the A_ flags but write separate Java fields.
	/// </summary>
	[global::Android.Runtime.Register("B_FastSerial")]
	public bool BFastSerial
	{
		get
		{
			const string __id = "B_FastSerial.Z";
			var __v = _members.InstanceFields.GetBooleanValue(__id, this);
			return __v;
		}
		set
		{
			const string __id = "B_FastSerial.Z";
			_members.InstanceFields.SetValue(__id, this, value);
		}
	}

	[global::Android.Runtime.Register("B_FIFO")]
	public bool BFifo
	{
		get
		{
			const string __id = "B_FIFO.Z";
			var __v = _members.InstanceFields.GetBooleanValue(__id, this);
			return __v;
		}
		set
		{
			const string __id = "B_FIFO.Z";
			_members.InstanceFields.SetValue(__id, this, value);
		}
	}

	[global::Android.Runtime.Register("B_FIFOTarget")]
	public bool BFIFOTarget
	{
		get
		{
			const string __id = "B_FIFOTarget.Z";
			var __v = _members.InstanceFields.GetBooleanValue(__id, this);
			return __v;
		}
		set
		{
			const string __id = "B_FIFOTarget.Z";
			_members.InstanceFields.SetValue(__id, this, value);
		}
	}

	[global::Android.Runtime.Register("B_LoadD2XX")]
	public bool BLoadD2XX
	{
		get
		{
			const string __id = "B_LoadD2XX.Z";
			var __v = _members.InstanceFields.GetBooleanValue(__id, this);
			return __v;
		}
		set
		{
			const string __id = "B_LoadD2XX.Z";
			_members.InstanceFields.SetValue(__id, this, value);
		}
	}

	[global::Android.Runtime.Register("B_LoadVCP")]
	public bool BLoadVCP
	{
		get
		{
			const string __id = "B_LoadVCP.Z";
			var __v = _members.InstanceFields.GetBooleanValue(__id, this);
			return __v;
		}
		set
		{
			const string __id = "B_LoadVCP.Z";
			_members.InstanceFields.SetValue(__id, this, value);
		}
	}

	[global::Android.Runtime.Register("B_UART")]
	public bool BUart
	{
		get
		{
			const string __id = "B_UART.Z";
			var __v = _members.InstanceFields.GetBooleanValue(__id, this);
			return __v;
		}
		set
		{
			const string __id = "B_UART.Z";
			_members.InstanceFields.SetValue(__id, this, value);
		}
	}

	/// <summary>
	/// PowerSaveEnable is a lone boolean, read and written the same way as the per-group flags.
	/// </summary>
	[global::Android.Runtime.Register("PowerSaveEnable")]
	public bool PowerSaveEnable
	{
		get
		{
			const string __id = "PowerSaveEnable.Z";
			var __v = _members.InstanceFields.GetBooleanValue(__id, this);
			return __v;
		}
		set
		{
			const string __id = "PowerSaveEnable.Z";
			_members.InstanceFields.SetValue(__id, this, value);
		}
	}

	[global::Android.Runtime.Register("TPRDRV")]
	public int Tprdrv
	{
		get
		{
			const string __id = "TPRDRV.I";
			var __v = _members.InstanceFields.GetInt32Value(__id, this);
			return __v;
		}
		set
		{
			const string __id = "TPRDRV.I";
			_members.InstanceFields.SetValue(__id, this, value);
		}
	}

	/// <summary>
	/// Hides the base member of the same name and returns the JNI class handle that _members holds
	/// for this Java class.
	/// </summary>
	internal static new IntPtr class_ref {
		get {
			return _members.JniPeerType.PeerReference.Handle;
		}
	}

	[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
	[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
	public override global::Java.Interop.JniPeerMembers JniPeerMembers {
		// Gives the base class this type's own member table in place of FT_EEPROM's.
		get { return _members; }
	}

	/// <summary>
	/// ThresholdClass and ThresholdType report the Java class handle and the managed type for this
	/// level of the hierarchy to the Java.Lang.Object base.
	/// </summary>
	[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
	[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
	protected override IntPtr ThresholdClass {
		get { return _members.JniPeerType.PeerReference.Handle; }
	}

	[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
	[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
	protected override global::System.Type ThresholdType {
		get { return _members.ManagedPeerType; }
	}

	/// <summary>
	/// Built once, when the type is first used, and shared by every instance. Its class name must
	/// name the same Java class as the Register attribute, since every field lookup above resolves
	/// through it.
	/// </summary>
	static readonly JniPeerMembers _members =  new XAPeerMembers ("com/calvolor/j2xx/FT_EEPROM_2232HPQ", typeof (FT_EEPROM_2232HPQ));

	/// <summary>
	/// Wraps a Java object that already exists, and transfer tells the base how to treat the passed
	/// reference.
	/// </summary>
	protected FT_EEPROM_2232HPQ (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

	/// <summary>
	/// Makes a new Java object through the ()V signature and binds it to this instance.
	/// StartCreateInstance returns a reference for the runtime type from GetType(), so a managed
	/// subclass gets a matching Java object. SetHandle binds that reference, and
	/// FinishCreateInstance completes construction on the now-bound peer. The order matters,
	/// because the finish step needs this instance to carry the handle.
	/// </summary>
	[global::Android.Runtime.Register (".ctor", "()V", "")]
	public unsafe FT_EEPROM_2232HPQ () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
	{
		// A set handle means a Java object is already bound to this instance, so making a second
		// one would replace it, and the constructor stops here instead.
		if (Handle != IntPtr.Zero)
			return;

		try {
			var __r = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
			// TransferLocalRef passes ownership of the local reference to this instance, and __r
			// is not used after this line.
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		} finally {
		}
	}

	/// <summary>
	/// Peer for the Java class nested inside FT_EEPROM_2232HPQ, as the $ in the JNI name shows. It
	/// adds no fields or methods, only the code to create or wrap such an object.
	/// </summary>
	[global::Android.Runtime.Register ("com/calvolor/j2xx/FT_EEPROM_2232HPQ$DRIVE_STRENGTH", DoNotGenerateAcw=true)]
	public sealed class DRIVE_STRENGTH : global::Java.Lang.Object
	{

		internal static new IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Keeps a member table of its own, keyed to the nested Java class name and separate from
		/// the outer class's table.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/calvolor/j2xx/FT_EEPROM_2232HPQ$DRIVE_STRENGTH", typeof (DRIVE_STRENGTH));

		/// <summary>
		/// Wraps an existing Java reference. The class is sealed, so this constructor is reachable
		/// only from within the assembly.
		/// </summary>
		internal DRIVE_STRENGTH (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) { }

		[global::Android.Runtime.Register (".ctor", "()V", "")]
		public unsafe DRIVE_STRENGTH () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Same start, bind and finish sequence as the outer constructor, but run against the
			// nested class's table.
			if (Handle != IntPtr.Zero)
				return;

			try {
				var __r = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
				SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
			} finally {
			}
		}

	}
}
