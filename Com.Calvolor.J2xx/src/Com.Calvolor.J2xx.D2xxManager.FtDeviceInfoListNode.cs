/*
 * Wraps one Java D2xxManager$FtDeviceInfoListNode object so managed code can read and write its
 * public fields. No property keeps a managed copy. Each get and set goes through the shared static
 * _members table to the Java instance field named in its Register attribute, so a value Java
 * writes shows up on the next managed read, and the reverse. Primitive fields cross as they are,
 * while the two string fields are converted to and from Java strings on every access. A node comes
 * either from the public constructor, which makes a new Java object, or from the protected handle
 * constructor, which binds an existing one.
 */
#pragma warning disable 1591

using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Calvolor.J2xx {
	public partial class D2xxManager {

		// Metadata.xml XPath class reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='D2xxManager.FtDeviceInfoListNode']"
		[global::Android.Runtime.Register ("com/calvolor/j2xx/D2xxManager$FtDeviceInfoListNode", DoNotGenerateAcw=true)]
		public class FtDeviceInfoListNode : global::Java.Lang.Object {
			// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='D2xxManager.FtDeviceInfoListNode']/field[@name='bcdDevice']"
			[Register ("bcdDevice")]
			public short BcdDevice {
				get {
					// The id joins the Java field name and its JNI type code with a dot, and S is
					// the code for a 16-bit short. _members looks the field up by this text, so
					// both parts must match the Java declaration or the access fails at run time.
					const string __id = "bcdDevice.S";

					// The value is read from Java on every access, so two reads can differ if Java
					// changes the field in between.
					var __v = _members.InstanceFields.GetInt16Value (__id, this);
					return __v;
				}
				set {
					const string __id = "bcdDevice.S";

					// Writes straight into the Java field, and any short is accepted with no range
					// check.
					_members.InstanceFields.SetValue (__id, this, value);
				}
			}

			// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='D2xxManager.FtDeviceInfoListNode']/field[@name='breakOnParam']"
			[Register ("breakOnParam")]
			public int BreakOnParam {
				get {
					const string __id = "breakOnParam.I";

					var __v = _members.InstanceFields.GetInt32Value (__id, this);
					return __v;
				}
				set {
					const string __id = "breakOnParam.I";

					_members.InstanceFields.SetValue (__id, this, value);
				}
			}

			// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='D2xxManager.FtDeviceInfoListNode']/field[@name='description']"
			[Register ("description")]
			public string? Description {
				get {
					const string __id = "description.Ljava/lang/String;";

					// GetObjectValue yields a new local reference to the Java string. GetString
					// converts it and, under TransferLocalRef, deletes that local reference, so
					// repeated reads do not pile up references; a null field gives a null C#
					// string.
					var __v = _members.InstanceFields.GetObjectValue (__id, this);
					return global::Android.Runtime.JNIEnv.GetString (__v.Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
				}
				set {
					const string __id = "description.Ljava/lang/String;";
					// NewString makes a temporary Java string from value. Once SetValue has stored
					// it, the field holds its own reference, so the finally block drops the local
					// one whether or not the store throws.
					var native_value = global::Android.Runtime.JNIEnv.NewString (value);
					try {
						_members.InstanceFields.SetValue (__id, this, new JniObjectReference (native_value));
					} finally {
						global::Android.Runtime.JNIEnv.DeleteLocalRef (native_value);
					}
				}
			}

			// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='D2xxManager.FtDeviceInfoListNode']/field[@name='flags']"
			[Register ("flags")]
			public int Flags {
				get {
					const string __id = "flags.I";

					var __v = _members.InstanceFields.GetInt32Value (__id, this);
					return __v;
				}
				set {
					const string __id = "flags.I";

					_members.InstanceFields.SetValue (__id, this, value);
				}
			}

			// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='D2xxManager.FtDeviceInfoListNode']/field[@name='handle']"
			[Register ("handle")]
			public int CalvolorHandle {
				get {
					// The Java field is named handle but the property is not: a member called
					// Handle would hide the inherited Handle property that holds this wrapper's
					// own JNI reference.
					const string __id = "handle.I";

					var __v = _members.InstanceFields.GetInt32Value (__id, this);
					return __v;
				}
				set {
					const string __id = "handle.I";

					_members.InstanceFields.SetValue (__id, this, value);
				}
			}

			// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='D2xxManager.FtDeviceInfoListNode']/field[@name='id']"
			[Register ("id")]
			public int Id {
				get {
					const string __id = "id.I";

					var __v = _members.InstanceFields.GetInt32Value (__id, this);
					return __v;
				}
				set {
					const string __id = "id.I";

					_members.InstanceFields.SetValue (__id, this, value);
				}
			}

			// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='D2xxManager.FtDeviceInfoListNode']/field[@name='iSerialNumber']"
			[Register ("iSerialNumber")]
			public sbyte ISerialNumber {
				get {
					// B is the JNI code for a Java byte, which is signed, hence sbyte here: a
					// stored 0xFF reads back as -1, not 255.
					const string __id = "iSerialNumber.B";

					var __v = _members.InstanceFields.GetSByteValue (__id, this);
					return __v;
				}
				set {
					const string __id = "iSerialNumber.B";

					_members.InstanceFields.SetValue (__id, this, value);
				}
			}

			// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='D2xxManager.FtDeviceInfoListNode']/field[@name='lineStatus']"
			[Register ("lineStatus")]
			public short LineStatus {
				get {
					// A Java short is signed, so bit patterns from 0x8000 up read back negative;
					// for example, 0x8000 gives -32768. Mask with 0xFFFF to get the unsigned
					// value.
					const string __id = "lineStatus.S";

					var __v = _members.InstanceFields.GetInt16Value (__id, this);
					return __v;
				}
				set {
					const string __id = "lineStatus.S";

					_members.InstanceFields.SetValue (__id, this, value);
				}
			}

			// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='D2xxManager.FtDeviceInfoListNode']/field[@name='location']"
			[Register ("location")]
			public int Location {
				get {
					const string __id = "location.I";

					var __v = _members.InstanceFields.GetInt32Value (__id, this);
					return __v;
				}
				set {
					const string __id = "location.I";

					_members.InstanceFields.SetValue (__id, this, value);
				}
			}

			// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='D2xxManager.FtDeviceInfoListNode']/field[@name='modemStatus']"
			[Register ("modemStatus")]
			public short ModemStatus {
				get {
					const string __id = "modemStatus.S";

					var __v = _members.InstanceFields.GetInt16Value (__id, this);
					return __v;
				}
				set {
					const string __id = "modemStatus.S";

					_members.InstanceFields.SetValue (__id, this, value);
				}
			}

			// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='D2xxManager.FtDeviceInfoListNode']/field[@name='serialNumber']"
			[Register ("serialNumber")]
			public string? SerialNumber {
				get {
					const string __id = "serialNumber.Ljava/lang/String;";

					var __v = _members.InstanceFields.GetObjectValue (__id, this);
					return global::Android.Runtime.JNIEnv.GetString (__v.Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
				}
				set {
					const string __id = "serialNumber.Ljava/lang/String;";
					var native_value = global::Android.Runtime.JNIEnv.NewString (value);
					try {
						_members.InstanceFields.SetValue (__id, this, new JniObjectReference (native_value));
					} finally {
						global::Android.Runtime.JNIEnv.DeleteLocalRef (native_value);
					}
				}
			}

			// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='D2xxManager.FtDeviceInfoListNode']/field[@name='type']"
			[Register ("type")]
			public int Type {
				get {
					const string __id = "type.I";

					var __v = _members.InstanceFields.GetInt32Value (__id, this);
					return __v;
				}
				set {
					const string __id = "type.I";

					_members.InstanceFields.SetValue (__id, this, value);
				}
			}

			internal static IntPtr class_ref {
				get {
					// Gives the JNI class reference held by _members, so code in this assembly can
					// pass the raw Java class without another lookup.
					return _members.JniPeerType.PeerReference.Handle;
				}
			}
			/// <summary>
			/// Built once for the type from the Java class name and this managed type. Every field
			/// access, the constructor and the overrides below go through it, so that name must
			/// match the Java class exactly.
			/// </summary>
			static readonly global::Java.Interop.JniPeerMembers _members = new global::Android.Runtime.XAPeerMembers ("com/calvolor/j2xx/D2xxManager$FtDeviceInfoListNode", typeof (global::Com.Calvolor.J2xx.D2xxManager.FtDeviceInfoListNode));

			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get {
					return _members;
				}
			}

			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
			protected override IntPtr ThresholdClass {
				// ThresholdClass and ThresholdType report to the Java.Lang.Object base the Java
				// class and managed type this binding was made for.
				get {
					return _members.JniPeerType.PeerReference.Handle;
				}
			}

			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
			protected override global::System.Type ThresholdType {
				get {
					return _members.ManagedPeerType;
				}
			}

			/// <summary>
			/// Binds a Java object that already exists, such as a node returned by a Java call.
			/// transfer says whether this wrapper takes over the given reference and later releases
			/// it, or leaves it with the caller.
			/// </summary>
			protected FtDeviceInfoListNode (IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer)
			{
			}

			// Metadata.xml XPath constructor reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='D2xxManager.FtDeviceInfoListNode']/constructor[@name='D2xxManager.FtDeviceInfoListNode' and count(parameter)=0]"
			[Register (".ctor", "()V", "")]
			public unsafe FtDeviceInfoListNode () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
			{
				// A non-zero handle here means base construction already bound this wrapper to a
				// Java object, so making a second one is skipped.
				if (((global::Java.Lang.Object) this).Handle != IntPtr.Zero)
					return;

				try {
					// StartCreateInstance makes the Java object for the runtime type, so a managed
					// subclass gets its own Java class. SetHandle adopts the returned local
					// reference, and FinishCreateInstance completes construction with the ()V
					// constructor; the three steps must run in this order.
					var __r = _members.InstanceMethods.StartCreateInstance ("()V", ((object) this).GetType (), null);
					SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
					_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
				} finally {
				}
			}

		}
	}
}
#pragma warning restore 1591
