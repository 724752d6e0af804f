/*
 * Lets C# read and write the instance fields of the Java class
 * com/calvolor/j2xx/FT_EEPROM_2233HPQ, which derives from FT_EEPROM. Each property maps to one
 * Java field, and its accessors call the static _members table with a "name.letter" id that names
 * the field and its JNI type. Values live only in the Java object, so every get and set is a JNI
 * call on that object. The public constructor creates a fresh Java object and binds it, while the
 * protected one wraps a reference handed in by the runtime.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Calvolor.J2xx;

/// <summary>
/// The Register attribute names the Java class this type stands for. With DoNotGenerateAcw set, no
/// Java wrapper is produced, so the class must be present in Java already.
/// </summary>
[global::Android.Runtime.Register("com/calvolor/j2xx/FT_EEPROM_2233HPQ", DoNotGenerateAcw = true)]
public class FT_EEPROM_2233HPQ : global::Com.Calvolor.J2xx.FT_EEPROM
{

	/// <summary>
	/// Drive-current values are Java bytes, marked by the letter B. They come back as sbyte, which
	/// shares the signed range -128 to 127, so no value is altered on the way. If the property type
	/// is changed, the letter must change with it, because the C# type of value selects the
	/// SetValue overload.
	/// </summary>
	[global::Android.Runtime.Register("AH_DriveCurrent")]
	public sbyte AHDriveCurrent
	{
		// Reads straight from the Java field on each call, so the result always reflects the Java
		// object's present state.
		get
		{
			const string __id = "AH_DriveCurrent.B";
			var __v = _members.InstanceFields.GetSByteValue(__id, this);
			return __v;
		}
		// Writes value unchecked, so range rules, if any, are left to whatever reads the field
		// later.
		set
		{
			const string __id = "AH_DriveCurrent.B";
			_members.InstanceFields.SetValue(__id, this, value);
		}
	}

	/// <summary>
	/// Boolean fields use the JNI letter Z and the boolean accessors, and true or false maps
	/// directly to the Java value.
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
	/// The AL_ fields follow the AH_ layout of a drive-current byte plus Schmitt-input and
	/// slow-slew flags, each kept in its own Java field.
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
	/// The A_ flags are independent booleans. Nothing on this side keeps them exclusive, so setting
	/// A_UART leaves A_FIFO as it was.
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
	/// The B-side groups mirror the A side under separate Java field names, so writing an A
	/// property never affects a B property.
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
	/// The B_ flags line up one to one with the A_ flags and are handled the same way.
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
	/// PowerSaveEnable is a single boolean field outside the A and B groups.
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

	/// <summary>
	/// TPRDRV is a Java int, marked by the letter I, and is read through GetInt32Value as a 32-bit
	/// value.
	/// </summary>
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
	/// Shadows the base class_ref and returns the JNI class handle cached in _members for this Java
	/// class.
	/// </summary>
	internal static new IntPtr class_ref {
		get {
			return _members.JniPeerType.PeerReference.Handle;
		}
	}

	[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
	[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
	public override global::Java.Interop.JniPeerMembers JniPeerMembers {
		// Hands the base this class's own member table, so lookups run against FT_EEPROM_2233HPQ
		// rather than FT_EEPROM.
		get { return _members; }
	}

	/// <summary>
	/// Tells the Java.Lang.Object base which Java class handle and managed type belong to this
	/// level of the hierarchy.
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
	/// Static and shared by all instances, and created on first use of the type. The JNI name must
	/// match the Register attribute, since each field id above is resolved against this class.
	/// </summary>
	static readonly JniPeerMembers _members =  new XAPeerMembers ("com/calvolor/j2xx/FT_EEPROM_2233HPQ", typeof (FT_EEPROM_2233HPQ));

	/// <summary>
	/// Takes an existing Java reference along with the rule for how the base should own it.
	/// </summary>
	protected FT_EEPROM_2233HPQ (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

	/// <summary>
	/// Creates the Java object through the no-argument constructor, ()V. The three calls run in a
	/// fixed order: obtain the new reference for GetType(), bind it with SetHandle, then finish
	/// construction once this instance holds the handle.
	/// </summary>
	[global::Android.Runtime.Register (".ctor", "()V", "")]
	public unsafe FT_EEPROM_2233HPQ () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
	{
		// If a Java object is already bound, the constructor returns early so that no second
		// object overwrites the handle.
		if (Handle != IntPtr.Zero)
			return;

		try {
			var __r = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
			// TransferLocalRef gives this instance ownership of the local reference returned by
			// StartCreateInstance.
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		} finally {
		}
	}

	/// <summary>
	/// Peer for the nested Java class FT_EEPROM_2233HPQ$DRIVE_STRENGTH. It has no fields or methods
	/// of its own, only creation and wrapping.
	/// </summary>
	[global::Android.Runtime.Register ("com/calvolor/j2xx/FT_EEPROM_2233HPQ$DRIVE_STRENGTH", DoNotGenerateAcw=true)]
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
		/// A separate member table tied to the nested class's JNI name.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/calvolor/j2xx/FT_EEPROM_2233HPQ$DRIVE_STRENGTH", typeof (DRIVE_STRENGTH));

		/// <summary>
		/// Wraps an existing reference. Because the class is sealed, internal access suffices and
		/// no subclass can call it.
		/// </summary>
		internal DRIVE_STRENGTH (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) { }

		[global::Android.Runtime.Register (".ctor", "()V", "")]
		public unsafe DRIVE_STRENGTH () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Follows the outer constructor's early return and its start, bind and finish steps,
			// using this nested class's table.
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
