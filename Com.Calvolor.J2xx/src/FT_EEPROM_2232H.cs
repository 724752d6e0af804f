/*
 * Binds another Java subclass of the EEPROM settings object. It holds pin settings in four groups
 * prefixed AL_, AH_, BL_ and BH_, each with a drive-current byte plus Schmitt-input and slow-slew
 * flags, together with A_ and B_ mode flags, a power-save flag and an int. A nested Java class,
 * DRIVE_STRENGTH, is bound as a sealed peer that has only constructors. This class's own member
 * table makes both inherited and declared properties resolve against its Java class. It extends
 * FT_EEPROM directly, so it shares no members with FT_EEPROM_2232D, even where field names match.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Calvolor.J2xx;

[global::Android.Runtime.Register ("com/calvolor/j2xx/FT_EEPROM_2232H", DoNotGenerateAcw=true)]
public class FT_EEPROM_2232H : global::Com.Calvolor.J2xx.FT_EEPROM {

	/// <summary>
	/// A Java nested class, marked by the $ in its JNI name; it is bound as a sealed peer that
	/// exposes only its constructors, with no fields or methods.
	/// </summary>
	[global::Android.Runtime.Register ("com/calvolor/j2xx/FT_EEPROM_2232H$DRIVE_STRENGTH", DoNotGenerateAcw=true)]
	public sealed class DRIVE_STRENGTH : global::Java.Lang.Object {

		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("CodeQuality", "CA1908:Avoid type checks with shared code", Justification = "Gracefully handle new JniPeerMembersAttribute usage.")]
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("CodeQuality", "CA1908:Avoid type checks with shared code", Justification = "Gracefully handle new JniPeerMembersAttribute usage.")]
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("CodeQuality", "CA1908:Avoid type checks with shared code", Justification = "Gracefully handle new JniPeerMembersAttribute usage.")]
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Its own table, keyed to the nested class name; only the constructor here uses it.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/calvolor/j2xx/FT_EEPROM_2232H$DRIVE_STRENGTH", typeof (FT_EEPROM_2232H.DRIVE_STRENGTH));


		/// <summary>
		/// Handle of the nested Java class, hiding the inherited member of that name.
		/// </summary>
		internal static new IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		/// <summary>
		/// Internal rather than protected, which fits a sealed class: no subclass can call it, and
		/// only code in this assembly can wrap a reference this way.
		/// </summary>
		internal DRIVE_STRENGTH (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		[global::Android.Runtime.Register (".ctor", "()V", "")]
		public unsafe DRIVE_STRENGTH () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Same guard as the outer constructors: creation is skipped when a handle is already
			// attached.
			if (((global::Java.Lang.Object) this).Handle != IntPtr.Zero) {
				return;
			}

			const string __id = "()V";
			var __result = JniPeerMembers.InstanceMethods.StartCreateInstance (__id, ((object) this).GetType (), null);
			SetHandle (__result.Handle, JniHandleOwnership.TransferLocalRef);
			JniPeerMembers.InstanceMethods.FinishCreateInstance (__id, this, null);
		}
	}
	internal static new IntPtr class_ref {
		get {
			return _members.JniPeerType.PeerReference.Handle;
		}
	}

	[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("CodeQuality", "CA1908:Avoid type checks with shared code", Justification = "Gracefully handle new JniPeerMembersAttribute usage.")]
	[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
	[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
	public override global::Java.Interop.JniPeerMembers JniPeerMembers {
		get { return _members; }
	}

	[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("CodeQuality", "CA1908:Avoid type checks with shared code", Justification = "Gracefully handle new JniPeerMembersAttribute usage.")]
	[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
	[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
	protected override IntPtr ThresholdClass {
		get { return _members.JniPeerType.PeerReference.Handle; }
	}

	[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("CodeQuality", "CA1908:Avoid type checks with shared code", Justification = "Gracefully handle new JniPeerMembersAttribute usage.")]
	[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
	[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
	protected override global::System.Type ThresholdType {
		get { return _members.ManagedPeerType; }
	}

	/// <summary>
	/// Keyed to the outer Java class, not to DRIVE_STRENGTH; the two types keep separate tables.
	/// </summary>
	static readonly JniPeerMembers _members = new XAPeerMembers ("com/calvolor/j2xx/FT_EEPROM_2232H", typeof (FT_EEPROM_2232H));

	/// <summary>
	/// Wraps an existing reference; no Java object is created.
	/// </summary>
	protected FT_EEPROM_2232H (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

	[global::Android.Runtime.Register (".ctor", "()V", "")]
	public unsafe FT_EEPROM_2232H () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
	{
		// A nonzero handle means a Java instance is already attached, so construction stops here.
		if (((global::Java.Lang.Object) this).Handle != IntPtr.Zero) {
			return;
		}

		const string __id = "()V";
		// Uses the runtime type, so a managed subclass maps to its own registered Java class.
		var __result = JniPeerMembers.InstanceMethods.StartCreateInstance (__id, ((object) this).GetType (), null);
		SetHandle (__result.Handle, JniHandleOwnership.TransferLocalRef);
		JniPeerMembers.InstanceMethods.FinishCreateInstance (__id, this, null);
	}
	[global::Android.Runtime.Register ("AH_DriveCurrent")]
	public unsafe sbyte AHDriveCurrent {
		get {
			// B is a Java byte: signed 8-bit, bound as sbyte with a range of -128 to 127, so a
			// byte holding 0x80 reads as -128 and one holding 0xFF reads as -1.
			const string __id = "AH_DriveCurrent.B";
			try {
				return JniPeerMembers.InstanceFields.GetSByteValue (__id, this);
			} finally {
			}
		}
		set {
			const string __id = "AH_DriveCurrent.B";
			try {
				// SetValue picks its sbyte overload from the type of value, which agrees with the
				// B in the ID.
				JniPeerMembers.InstanceFields.SetValue (__id, this, value);
			} finally {
			}
		}
	}

	[global::Android.Runtime.Register ("AH_SchmittInput")]
	public unsafe bool AHSchmittInput {
		get {
			// Z signature: a Java boolean carried as bool.
			const string __id = "AH_SchmittInput.Z";
			try {
				return JniPeerMembers.InstanceFields.GetBooleanValue (__id, this);
			} finally {
			}
		}
		set {
			const string __id = "AH_SchmittInput.Z";
			try {
				JniPeerMembers.InstanceFields.SetValue (__id, this, value);
			} finally {
			}
		}
	}

	[global::Android.Runtime.Register ("AH_SlowSlew")]
	public unsafe bool AHSlowSlew {
		get {
			// The slow-slew flags follow the same boolean pattern in each of the four groups.
			const string __id = "AH_SlowSlew.Z";
			try {
				return JniPeerMembers.InstanceFields.GetBooleanValue (__id, this);
			} finally {
			}
		}
		set {
			const string __id = "AH_SlowSlew.Z";
			try {
				JniPeerMembers.InstanceFields.SetValue (__id, this, value);
			} finally {
			}
		}
	}

	[global::Android.Runtime.Register ("AL_DriveCurrent")]
	public unsafe sbyte ALDriveCurrent {
		get {
			// Separate from AH_DriveCurrent; each of the four groups keeps its own byte, and
			// nothing here limits it to part of the sbyte range.
			const string __id = "AL_DriveCurrent.B";
			try {
				return JniPeerMembers.InstanceFields.GetSByteValue (__id, this);
			} finally {
			}
		}
		set {
			const string __id = "AL_DriveCurrent.B";
			try {
				JniPeerMembers.InstanceFields.SetValue (__id, this, value);
			} finally {
			}
		}
	}

	[global::Android.Runtime.Register ("AL_SchmittInput")]
	public unsafe bool ALSchmittInput {
		get {
			const string __id = "AL_SchmittInput.Z";
			// One flag per group; changing AL_SchmittInput leaves AH_SchmittInput as it was.
			try {
				return JniPeerMembers.InstanceFields.GetBooleanValue (__id, this);
			} finally {
			}
		}
		set {
			const string __id = "AL_SchmittInput.Z";
			try {
				JniPeerMembers.InstanceFields.SetValue (__id, this, value);
			} finally {
			}
		}
	}

	[global::Android.Runtime.Register ("AL_SlowSlew")]
	public unsafe bool ALSlowSlew {
		get {
			const string __id = "AL_SlowSlew.Z";
			try {
				return JniPeerMembers.InstanceFields.GetBooleanValue (__id, this);
			} finally {
			}
		}
		set {
			const string __id = "AL_SlowSlew.Z";
			try {
				JniPeerMembers.InstanceFields.SetValue (__id, this, value);
			} finally {
			}
		}
	}

	[global::Android.Runtime.Register ("A_FastSerial")]
	public unsafe bool AFastSerial {
		get {
			// Same Java field name as FT_EEPROM_2232D.AFastSerial, but the two classes share only
			// FT_EEPROM, so code handling both must branch on the concrete type to reach it.
			const string __id = "A_FastSerial.Z";
			try {
				return JniPeerMembers.InstanceFields.GetBooleanValue (__id, this);
			} finally {
			}
		}
		set {
			const string __id = "A_FastSerial.Z";
			try {
				JniPeerMembers.InstanceFields.SetValue (__id, this, value);
			} finally {
			}
		}
	}

	[global::Android.Runtime.Register ("A_FIFO")]
	public unsafe bool AFifo {
		get {
			// Mapped to AFifo, with A_FIFOTarget kept as AFIFOTarget, matching FT_EEPROM_2232D.
			const string __id = "A_FIFO.Z";
			try {
				return JniPeerMembers.InstanceFields.GetBooleanValue (__id, this);
			} finally {
			}
		}
		set {
			const string __id = "A_FIFO.Z";
			try {
				JniPeerMembers.InstanceFields.SetValue (__id, this, value);
			} finally {
			}
		}
	}

	[global::Android.Runtime.Register ("A_FIFOTarget")]
	public unsafe bool AFIFOTarget {
		get {
			const string __id = "A_FIFOTarget.Z";
			try {
				return JniPeerMembers.InstanceFields.GetBooleanValue (__id, this);
			} finally {
			}
		}
		set {
			const string __id = "A_FIFOTarget.Z";
			try {
				JniPeerMembers.InstanceFields.SetValue (__id, this, value);
			} finally {
			}
		}
	}

	[global::Android.Runtime.Register ("A_LoadD2XX")]
	public unsafe bool ALoadD2XX {
		get {
			const string __id = "A_LoadD2XX.Z";
			// A_LoadD2XX and A_LoadVCP are stored independently; any combination is written as
			// given.
			try {
				return JniPeerMembers.InstanceFields.GetBooleanValue (__id, this);
			} finally {
			}
		}
		set {
			const string __id = "A_LoadD2XX.Z";
			try {
				JniPeerMembers.InstanceFields.SetValue (__id, this, value);
			} finally {
			}
		}
	}

	[global::Android.Runtime.Register ("A_LoadVCP")]
	public unsafe bool ALoadVCP {
		get {
			const string __id = "A_LoadVCP.Z";
			try {
				return JniPeerMembers.InstanceFields.GetBooleanValue (__id, this);
			} finally {
			}
		}
		set {
			const string __id = "A_LoadVCP.Z";
			try {
				JniPeerMembers.InstanceFields.SetValue (__id, this, value);
			} finally {
			}
		}
	}

	[global::Android.Runtime.Register ("A_UART")]
	public unsafe bool AUart {
		get {
			const string __id = "A_UART.Z";
			// Last of the A_ mode flags; unlike in FT_EEPROM_2232D, this group has no HighIO
			// field.
			try {
				return JniPeerMembers.InstanceFields.GetBooleanValue (__id, this);
			} finally {
			}
		}
		set {
			const string __id = "A_UART.Z";
			try {
				JniPeerMembers.InstanceFields.SetValue (__id, this, value);
			} finally {
			}
		}
	}

	[global::Android.Runtime.Register ("BH_DriveCurrent")]
	public unsafe sbyte BHDriveCurrent {
		get {
			// Same signed byte mapping as AH_DriveCurrent: assigning 0xFF needs
			// unchecked((sbyte)0xFF), which stores -1.
			const string __id = "BH_DriveCurrent.B";
			try {
				return JniPeerMembers.InstanceFields.GetSByteValue (__id, this);
			} finally {
			}
		}
		set {
			const string __id = "BH_DriveCurrent.B";
			try {
				JniPeerMembers.InstanceFields.SetValue (__id, this, value);
			} finally {
			}
		}
	}

	[global::Android.Runtime.Register ("BH_SchmittInput")]
	public unsafe bool BHSchmittInput {
		get {
			// The BH flags mirror the AH ones, with BH_ in each ID.
			const string __id = "BH_SchmittInput.Z";
			try {
				return JniPeerMembers.InstanceFields.GetBooleanValue (__id, this);
			} finally {
			}
		}
		set {
			const string __id = "BH_SchmittInput.Z";
			try {
				JniPeerMembers.InstanceFields.SetValue (__id, this, value);
			} finally {
			}
		}
	}

	[global::Android.Runtime.Register ("BH_SlowSlew")]
	public unsafe bool BHSlowSlew {
		get {
			const string __id = "BH_SlowSlew.Z";
			try {
				return JniPeerMembers.InstanceFields.GetBooleanValue (__id, this);
			} finally {
			}
		}
		set {
			const string __id = "BH_SlowSlew.Z";
			try {
				JniPeerMembers.InstanceFields.SetValue (__id, this, value);
			} finally {
			}
		}
	}

	[global::Android.Runtime.Register ("BL_DriveCurrent")]
	public unsafe sbyte BLDriveCurrent {
		get {
			// The fourth drive-current byte; reads and writes touch only this Java field.
			const string __id = "BL_DriveCurrent.B";
			try {
				return JniPeerMembers.InstanceFields.GetSByteValue (__id, this);
			} finally {
			}
		}
		set {
			const string __id = "BL_DriveCurrent.B";
			try {
				JniPeerMembers.InstanceFields.SetValue (__id, this, value);
			} finally {
			}
		}
	}

	[global::Android.Runtime.Register ("BL_SchmittInput")]
	public unsafe bool BLSchmittInput {
		get {
			const string __id = "BL_SchmittInput.Z";
			// Returns whatever the Java field currently holds; the managed side supplies no
			// default of its own.
			try {
				return JniPeerMembers.InstanceFields.GetBooleanValue (__id, this);
			} finally {
			}
		}
		set {
			const string __id = "BL_SchmittInput.Z";
			try {
				JniPeerMembers.InstanceFields.SetValue (__id, this, value);
			} finally {
			}
		}
	}

	[global::Android.Runtime.Register ("BL_SlowSlew")]
	public unsafe bool BLSlowSlew {
		get {
			const string __id = "BL_SlowSlew.Z";
			try {
				return JniPeerMembers.InstanceFields.GetBooleanValue (__id, this);
			} finally {
			}
		}
		set {
			const string __id = "BL_SlowSlew.Z";
			try {
				JniPeerMembers.InstanceFields.SetValue (__id, this, value);
			} finally {
			}
		}
	}

	[global::Android.Runtime.Register ("B_FastSerial")]
	public unsafe bool BFastSerial {
		get {
			// The B_ mode flags repeat the A_ set from A_FastSerial to A_UART, one field each.
			const string __id = "B_FastSerial.Z";
			try {
				return JniPeerMembers.InstanceFields.GetBooleanValue (__id, this);
			} finally {
			}
		}
		set {
			const string __id = "B_FastSerial.Z";
			try {
				JniPeerMembers.InstanceFields.SetValue (__id, this, value);
			} finally {
			}
		}
	}

	[global::Android.Runtime.Register ("B_FIFO")]
	public unsafe bool BFifo {
		get {
			const string __id = "B_FIFO.Z";
			try {
				return JniPeerMembers.InstanceFields.GetBooleanValue (__id, this);
			} finally {
			}
		}
		set {
			const string __id = "B_FIFO.Z";
			try {
				JniPeerMembers.InstanceFields.SetValue (__id, this, value);
			} finally {
			}
		}
	}

	[global::Android.Runtime.Register ("B_FIFOTarget")]
	public unsafe bool BFIFOTarget {
		get {
			const string __id = "B_FIFOTarget.Z";
			try {
				return JniPeerMembers.InstanceFields.GetBooleanValue (__id, this);
			} finally {
			}
		}
		set {
			const string __id = "B_FIFOTarget.Z";
			try {
				JniPeerMembers.InstanceFields.SetValue (__id, this, value);
			} finally {
			}
		}
	}

	[global::Android.Runtime.Register ("B_LoadD2XX")]
	public unsafe bool BLoadD2XX {
		get {
			const string __id = "B_LoadD2XX.Z";
			try {
				// B_LoadD2XX and B_LoadVCP are independent flags, like their A_ counterparts.
				return JniPeerMembers.InstanceFields.GetBooleanValue (__id, this);
			} finally {
			}
		}
		set {
			const string __id = "B_LoadD2XX.Z";
			try {
				JniPeerMembers.InstanceFields.SetValue (__id, this, value);
			} finally {
			}
		}
	}

	[global::Android.Runtime.Register ("B_LoadVCP")]
	public unsafe bool BLoadVCP {
		get {
			const string __id = "B_LoadVCP.Z";
			try {
				return JniPeerMembers.InstanceFields.GetBooleanValue (__id, this);
			} finally {
			}
		}
		set {
			const string __id = "B_LoadVCP.Z";
			try {
				JniPeerMembers.InstanceFields.SetValue (__id, this, value);
			} finally {
			}
		}
	}

	[global::Android.Runtime.Register ("B_UART")]
	public unsafe bool BUart {
		get {
			const string __id = "B_UART.Z";
			try {
				// One field per call, so setting several flags means several separate JNI writes,
				// with no batching here.
				return JniPeerMembers.InstanceFields.GetBooleanValue (__id, this);
			} finally {
			}
		}
		set {
			const string __id = "B_UART.Z";
			try {
				JniPeerMembers.InstanceFields.SetValue (__id, this, value);
			} finally {
			}
		}
	}

	[global::Android.Runtime.Register ("PowerSaveEnable")]
	public unsafe bool PowerSaveEnable {
		get {
			// Declared only on this subclass among the EEPROM types here.
			const string __id = "PowerSaveEnable.Z";
			try {
				return JniPeerMembers.InstanceFields.GetBooleanValue (__id, this);
			} finally {
			}
		}
		set {
			const string __id = "PowerSaveEnable.Z";
			try {
				JniPeerMembers.InstanceFields.SetValue (__id, this, value);
			} finally {
			}
		}
	}

	[global::Android.Runtime.Register ("TPRDRV")]
	public unsafe int Tprdrv {
		get {
			const string __id = "TPRDRV.I";
			try {
				return JniPeerMembers.InstanceFields.GetInt32Value (__id, this);
			} finally {
			}
		}
		set {
			const string __id = "TPRDRV.I";
			try {
				JniPeerMembers.InstanceFields.SetValue (__id, this, value);
			} finally {
			}
		}
	}

}
