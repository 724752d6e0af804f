/*
 * Binds a Java subclass of the EEPROM settings object that adds fourteen boolean settings: seven
 * with an A_ prefix and the same seven with B_. Its JniPeerMembers override returns a table tied
 * to its own Java class, so the inherited FT_EEPROM properties and those declared here both
 * resolve fields against that class. Each property reads or writes one Java boolean field
 * directly, with no checks or caching on the managed side.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Calvolor.J2xx;

[global::Android.Runtime.Register ("com/calvolor/j2xx/FT_EEPROM_2232D", DoNotGenerateAcw=true)]
public class FT_EEPROM_2232D : global::Com.Calvolor.J2xx.FT_EEPROM {
	/// <summary>
	/// Hides FT_EEPROM.class_ref, so code that reaches this type's class_ref gets the subclass's
	/// Java class.
	/// </summary>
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
	/// Keyed to this class's Java name, so fields declared only on the subclass, such as A_UART,
	/// can be resolved.
	/// </summary>
	static readonly JniPeerMembers _members = new XAPeerMembers ("com/calvolor/j2xx/FT_EEPROM_2232D", typeof (FT_EEPROM_2232D));

	/// <summary>
	/// Wraps an existing Java reference and chains to the matching FT_EEPROM constructor, which
	/// creates nothing itself.
	/// </summary>
	protected FT_EEPROM_2232D (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

	[global::Android.Runtime.Register (".ctor", "()V", "")]
	public unsafe FT_EEPROM_2232D () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
	{
		// A nonzero handle here means an instance is already attached; the SetHandle call below
		// would otherwise replace it.
		if (((global::Java.Lang.Object) this).Handle != IntPtr.Zero) {
			return;
		}

		const string __id = "()V";
		var __result = JniPeerMembers.InstanceMethods.StartCreateInstance (__id, ((object) this).GetType (), null);
		// The new local reference passes to this peer, and FinishCreateInstance then completes
		// construction on it.
		SetHandle (__result.Handle, JniHandleOwnership.TransferLocalRef);
		JniPeerMembers.InstanceMethods.FinishCreateInstance (__id, this, null);
	}
	[global::Android.Runtime.Register ("A_FastSerial")]
	public unsafe bool AFastSerial {
		get {
			// Field IDs keep the Java spelling, with its underscore and case, while the C# name
			// drops the underscore; renaming the property leaves lookups unchanged, but editing
			// this string changes which Java field is used.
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
			// A_FIFO becomes AFifo, yet A_FIFOTarget stays AFIFOTarget; only the Register
			// attribute and the ID string tie each property to Java.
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

	[global::Android.Runtime.Register ("A_HighIO")]
	public unsafe bool AHighIO {
		get {
			// Declared here but not on FT_EEPROM_2232H, which has no HighIO field for either
			// group.
			const string __id = "A_HighIO.Z";
			try {
				return JniPeerMembers.InstanceFields.GetBooleanValue (__id, this);
			} finally {
			}
		}
		set {
			const string __id = "A_HighIO.Z";
			try {
				JniPeerMembers.InstanceFields.SetValue (__id, this, value);
			} finally {
			}
		}
	}

	[global::Android.Runtime.Register ("A_LoadD2XX")]
	public unsafe bool ALoadD2XX {
		get {
			// A_LoadD2XX and A_LoadVCP are separate booleans; the binding stores whatever pair is
			// assigned, including both true or both false.
			const string __id = "A_LoadD2XX.Z";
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
			// The setter only changes the Java object's field; nothing in this class sends the
			// value anywhere else.
			const string __id = "A_UART.Z";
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

	[global::Android.Runtime.Register ("B_FastSerial")]
	public unsafe bool BFastSerial {
		get {
			// The B_ group repeats the A_ group field for field, with B_ in each ID.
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

	[global::Android.Runtime.Register ("B_HighIO")]
	public unsafe bool BHighIO {
		get {
			const string __id = "B_HighIO.Z";
			try {
				return JniPeerMembers.InstanceFields.GetBooleanValue (__id, this);
			} finally {
			}
		}
		set {
			const string __id = "B_HighIO.Z";
			try {
				JniPeerMembers.InstanceFields.SetValue (__id, this, value);
			} finally {
			}
		}
	}

	[global::Android.Runtime.Register ("B_LoadD2XX")]
	public unsafe bool BLoadD2XX {
		get {
			// Like the A_ pair, BLoadD2XX and BLoadVCP are written independently of each other.
			const string __id = "B_LoadD2XX.Z";
			try {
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
			// The ID is a plain string, so a misspelt field name is not caught at compile time and
			// shows up only when the lookup runs.
			const string __id = "B_UART.Z";
			try {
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

}
