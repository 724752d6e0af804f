/*
 * Exposes a Java EEPROM settings object to managed code: each property reads or writes one Java
 * instance field over JNI, so the values live in the Java object and no managed copy is kept. A
 * static XAPeerMembers table tied to the Java class name resolves each field from a name plus a
 * JNI type signature, and every accessor reaches that table through the virtual JniPeerMembers
 * property. The public constructor creates a new Java instance, while the protected one wraps a
 * reference that already exists. Subclasses override JniPeerMembers with their own table, and the
 * accessors declared here then use that table too.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Calvolor.J2xx;

[global::Android.Runtime.Register ("com/calvolor/j2xx/FT_EEPROM", DoNotGenerateAcw=true)]
public class FT_EEPROM : global::Java.Lang.Object {
	/// <summary>
	/// Raw JNI handle of the bound Java class; `new` hides the inherited member of the same name,
	/// so this type reports its own class.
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
	/// Created once per type when the class is initialised; the accessors pass it strings such as
	/// "VendorId.S", which it resolves to JNI field IDs.
	/// </summary>
	static readonly JniPeerMembers _members = new XAPeerMembers ("com/calvolor/j2xx/FT_EEPROM", typeof (FT_EEPROM));

	/// <summary>
	/// Wraps a Java object that already exists; transfer says whether this peer takes over the
	/// given reference or leaves it with the caller.
	/// </summary>
	protected FT_EEPROM (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

	[global::Android.Runtime.Register (".ctor", "()V", "")]
	public unsafe FT_EEPROM () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
	{
		// The base constructor ran with IntPtr.Zero, so a nonzero handle means a Java instance was
		// attached during construction and a second one must not be created.
		if (((global::Java.Lang.Object) this).Handle != IntPtr.Zero) {
			return;
		}

		const string __id = "()V";
		// Looks up the no-argument constructor, signature ()V, for GetType() rather than for this
		// class, so a managed subclass gets the Java class registered for it.
		var __result = JniPeerMembers.InstanceMethods.StartCreateInstance (__id, ((object) this).GetType (), null);
		// Takes ownership of the returned local reference; this must happen before
		// FinishCreateInstance, which works on this peer and its handle.
		SetHandle (__result.Handle, JniHandleOwnership.TransferLocalRef);
		JniPeerMembers.InstanceMethods.FinishCreateInstance (__id, this, null);
	}
	[global::Android.Runtime.Register ("DeviceType")]
	public unsafe short DeviceType {
		get {
			// The ID is the Java field name plus its JNI signature; S is a signed 16-bit short, so
			// a field holding the bit pattern 0xFFFF reads back as -1.
			const string __id = "DeviceType.S";
			try {
				return JniPeerMembers.InstanceFields.GetInt16Value (__id, this);
			} finally {
			}
		}
		set {
			const string __id = "DeviceType.S";
			try {
				JniPeerMembers.InstanceFields.SetValue (__id, this, value);
			} finally {
			}
		}
	}

	[global::Android.Runtime.Register ("Manufacturer")]
	public unsafe string? Manufacturer {
		get {
			const string __id = "Manufacturer.Ljava/lang/String;";
			try {
				// GetObjectValue yields a local reference to the Java string; GetString turns it
				// into a managed string and, with TransferLocalRef, takes over releasing that
				// reference.
				return global::Android.Runtime.JNIEnv.GetString (JniPeerMembers.InstanceFields.GetObjectValue (__id, this).Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
			}
		}
		set {
			const string __id = "Manufacturer.Ljava/lang/String;";
			// Builds a temporary Java string as a local reference; once SetValue stores it, the
			// Java field holds its own reference to the string.
			IntPtr native_value = global::Android.Runtime.JNIEnv.NewString (value);
			try {
				JniPeerMembers.InstanceFields.SetValue (__id, this, new JniObjectReference (native_value));
			} finally {
				// Runs in finally so the temporary is freed even when SetValue throws; skipping it
				// would leave one JNI local reference behind per assignment.
				global::Android.Runtime.JNIEnv.DeleteLocalRef (native_value);
			}
		}
	}

	[global::Android.Runtime.Register ("MaxPower")]
	public unsafe short MaxPower {
		get {
			const string __id = "MaxPower.S";
			try {
				return JniPeerMembers.InstanceFields.GetInt16Value (__id, this);
			} finally {
			}
		}
		set {
			const string __id = "MaxPower.S";
			try {
				JniPeerMembers.InstanceFields.SetValue (__id, this, value);
			} finally {
			}
		}
	}

	[global::Android.Runtime.Register ("Product")]
	public unsafe string? Product {
		get {
			const string __id = "Product.Ljava/lang/String;";
			try {
				return global::Android.Runtime.JNIEnv.GetString (JniPeerMembers.InstanceFields.GetObjectValue (__id, this).Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
			}
		}
		set {
			const string __id = "Product.Ljava/lang/String;";
			IntPtr native_value = global::Android.Runtime.JNIEnv.NewString (value);
			try {
				JniPeerMembers.InstanceFields.SetValue (__id, this, new JniObjectReference (native_value));
			} finally {
				global::Android.Runtime.JNIEnv.DeleteLocalRef (native_value);
			}
		}
	}

	[global::Android.Runtime.Register ("ProductId")]
	public unsafe short ProductId {
		get {
			// A product ID of 0x8000 or more reads back negative; cast to ushort to get 0 to
			// 65535, so -1 becomes 65535.
			const string __id = "ProductId.S";
			try {
				return JniPeerMembers.InstanceFields.GetInt16Value (__id, this);
			} finally {
			}
		}
		set {
			const string __id = "ProductId.S";
			try {
				JniPeerMembers.InstanceFields.SetValue (__id, this, value);
			} finally {
			}
		}
	}

	[global::Android.Runtime.Register ("PullDownEnable")]
	public unsafe bool PullDownEnable {
		get {
			// Z is the JNI signature for boolean, read and written as bool with no conversion.
			const string __id = "PullDownEnable.Z";
			try {
				return JniPeerMembers.InstanceFields.GetBooleanValue (__id, this);
			} finally {
			}
		}
		set {
			const string __id = "PullDownEnable.Z";
			try {
				JniPeerMembers.InstanceFields.SetValue (__id, this, value);
			} finally {
			}
		}
	}

	[global::Android.Runtime.Register ("RemoteWakeup")]
	public unsafe bool RemoteWakeup {
		get {
			const string __id = "RemoteWakeup.Z";
			try {
				return JniPeerMembers.InstanceFields.GetBooleanValue (__id, this);
			} finally {
			}
		}
		set {
			const string __id = "RemoteWakeup.Z";
			try {
				JniPeerMembers.InstanceFields.SetValue (__id, this, value);
			} finally {
			}
		}
	}

	[global::Android.Runtime.Register ("SelfPowered")]
	public unsafe bool SelfPowered {
		get {
			const string __id = "SelfPowered.Z";
			try {
				return JniPeerMembers.InstanceFields.GetBooleanValue (__id, this);
			} finally {
			}
		}
		set {
			const string __id = "SelfPowered.Z";
			try {
				JniPeerMembers.InstanceFields.SetValue (__id, this, value);
			} finally {
			}
		}
	}

	[global::Android.Runtime.Register ("SerialNumber")]
	public unsafe string? SerialNumber {
		get {
			const string __id = "SerialNumber.Ljava/lang/String;";
			try {
				// Each read returns a new string, so compare two reads by value, not by reference.
				return global::Android.Runtime.JNIEnv.GetString (JniPeerMembers.InstanceFields.GetObjectValue (__id, this).Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
			}
		}
		set {
			const string __id = "SerialNumber.Ljava/lang/String;";
			IntPtr native_value = global::Android.Runtime.JNIEnv.NewString (value);
			try {
				JniPeerMembers.InstanceFields.SetValue (__id, this, new JniObjectReference (native_value));
			} finally {
				global::Android.Runtime.JNIEnv.DeleteLocalRef (native_value);
			}
		}
	}

	[global::Android.Runtime.Register ("SerNumEnable")]
	public unsafe bool SerNumEnable {
		get {
			const string __id = "SerNumEnable.Z";
			try {
				return JniPeerMembers.InstanceFields.GetBooleanValue (__id, this);
			} finally {
			}
		}
		set {
			const string __id = "SerNumEnable.Z";
			try {
				JniPeerMembers.InstanceFields.SetValue (__id, this, value);
			} finally {
			}
		}
	}

	[global::Android.Runtime.Register ("VendorId")]
	public unsafe short VendorId {
		get {
			// To store an ID above 32767, cast unchecked: unchecked((short)0x9000) is -28672,
			// which is the same 16 bits the Java field holds.
			const string __id = "VendorId.S";
			try {
				return JniPeerMembers.InstanceFields.GetInt16Value (__id, this);
			} finally {
			}
		}
		set {
			const string __id = "VendorId.S";
			try {
				JniPeerMembers.InstanceFields.SetValue (__id, this, value);
			} finally {
			}
		}
	}

}
