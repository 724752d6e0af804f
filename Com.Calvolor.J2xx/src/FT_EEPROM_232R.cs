/*
 * Binds the Java class FT_EEPROM_232R, a subclass of FT_EEPROM, so its public fields can be read
 * and set from C#. Five byte fields, CBus0 to CBus4, appear as sbyte properties and the other
 * fields as bool. Every accessor goes through the static member table to get or set the Java field
 * by name and JNI descriptor, with no managed copy kept. Objects are either wrapped around an
 * existing Java reference or created through the Java no-argument constructor.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Calvolor.J2xx {

	// Metadata.xml XPath class reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232R']"
	[Register ("com/calvolor/j2xx/FT_EEPROM_232R", DoNotGenerateAcw=true)]
	public partial class FT_EEPROM_232R : global::Com.Calvolor.J2xx.FT_EEPROM {

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232R']/field[@name='CBus0']"
		[Register ("CBus0")]
		public sbyte CBus0 {
			// Id 'CBus0.B' names the Java field and its byte descriptor; the field belongs to
			// FT_EEPROM_232R and is separate from the CBus0 field of FT_EEPROM_232HPQ, even though
			// both properties share a name.
			get {
				const string __id = "CBus0.B";

			// Java bytes are signed, so a stored 0xF0 reads back as -16; cast to byte to get 240.
			var __v = _members.InstanceFields.GetSByteValue (__id, this);
			return __v;
			}

			// The sbyte parameter already bounds value to -128..127; no other check happens before
			// the JNI write.
			set {
				const string __id = "CBus0.B";

				_members.InstanceFields.SetValue (__id, this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232R']/field[@name='CBus1']"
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

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232R']/field[@name='CBus2']"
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

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232R']/field[@name='CBus3']"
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

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232R']/field[@name='CBus4']"
		[Register ("CBus4")]
		public sbyte CBus4 {
			// Highest CBus index in this class; there is no CBus5 here.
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

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232R']/field[@name='ExternalOscillator']"
		[Register ("ExternalOscillator")]
		public bool ExternalOscillator {
			// Boolean field read fresh from Java each time; a change made on the Java side shows
			// up on the next read.
			get {
				const string __id = "ExternalOscillator.Z";

			var __v = _members.InstanceFields.GetBooleanValue (__id, this);
			return __v;
			}

			set {
				const string __id = "ExternalOscillator.Z";

				_members.InstanceFields.SetValue (__id, this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232R']/field[@name='HighIO']"
		[Register ("HighIO")]
		public bool HighIO {
			// HighIO maps straight to the Java boolean of the same name; the setter stores the
			// value without touching any other field.
			get {
				const string __id = "HighIO.Z";

			var __v = _members.InstanceFields.GetBooleanValue (__id, this);
			return __v;
			}

			set {
				const string __id = "HighIO.Z";

				_members.InstanceFields.SetValue (__id, this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232R']/field[@name='InvertCTS']"
		[Register ("InvertCTS")]
		public bool InvertCTS {
			// InvertCTS through InvertTXD are eight independent boolean fields; setting one writes
			// only that field and runs no Java code, so any rule linking them must be kept by the
			// caller.
			get {
				const string __id = "InvertCTS.Z";

			var __v = _members.InstanceFields.GetBooleanValue (__id, this);
			return __v;
			}

			// The getter and setter share the same id string; renaming the Java field means
			// updating both.
			set {
				const string __id = "InvertCTS.Z";

				_members.InstanceFields.SetValue (__id, this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232R']/field[@name='InvertDCD']"
		[Register ("InvertDCD")]
		public bool InvertDCD {
			get {
				const string __id = "InvertDCD.Z";

			var __v = _members.InstanceFields.GetBooleanValue (__id, this);
			return __v;
			}

			set {
				const string __id = "InvertDCD.Z";

				_members.InstanceFields.SetValue (__id, this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232R']/field[@name='InvertDSR']"
		[Register ("InvertDSR")]
		public bool InvertDSR {
			get {
				const string __id = "InvertDSR.Z";

			var __v = _members.InstanceFields.GetBooleanValue (__id, this);
			return __v;
			}

			set {
				const string __id = "InvertDSR.Z";

				_members.InstanceFields.SetValue (__id, this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232R']/field[@name='InvertDTR']"
		[Register ("InvertDTR")]
		public bool InvertDTR {
			get {
				const string __id = "InvertDTR.Z";

			var __v = _members.InstanceFields.GetBooleanValue (__id, this);
			return __v;
			}

			set {
				const string __id = "InvertDTR.Z";

				_members.InstanceFields.SetValue (__id, this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232R']/field[@name='InvertRI']"
		[Register ("InvertRI")]
		public bool InvertRI {
			// Property and Java field names match here, so the Register name, the id prefix and
			// the C# name are all InvertRI.
			get {
				const string __id = "InvertRI.Z";

			var __v = _members.InstanceFields.GetBooleanValue (__id, this);
			return __v;
			}

			set {
				const string __id = "InvertRI.Z";

				_members.InstanceFields.SetValue (__id, this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232R']/field[@name='InvertRTS']"
		[Register ("InvertRTS")]
		public bool InvertRTS {
			get {
				const string __id = "InvertRTS.Z";

			var __v = _members.InstanceFields.GetBooleanValue (__id, this);
			return __v;
			}

			set {
				const string __id = "InvertRTS.Z";

				_members.InstanceFields.SetValue (__id, this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232R']/field[@name='InvertRXD']"
		[Register ("InvertRXD")]
		public bool InvertRXD {
			get {
				const string __id = "InvertRXD.Z";

			var __v = _members.InstanceFields.GetBooleanValue (__id, this);
			return __v;
			}

			set {
				const string __id = "InvertRXD.Z";

				_members.InstanceFields.SetValue (__id, this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232R']/field[@name='InvertTXD']"
		[Register ("InvertTXD")]
		public bool InvertTXD {
			get {
				const string __id = "InvertTXD.Z";

			var __v = _members.InstanceFields.GetBooleanValue (__id, this);
			return __v;
			}

			set {
				const string __id = "InvertTXD.Z";

				_members.InstanceFields.SetValue (__id, this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232R']/field[@name='LoadVCP']"
		[Register ("LoadVCP")]
		public bool LoadVCP {
			// Same Java field name as LoadVCP in FT_EEPROM_232HPQ, but resolved through this
			// class's member table, not that one.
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

		/// <summary>
		/// Ties every field id in this class to the Java class FT_EEPROM_232R; a wrong class name
		/// here would make all lookups fail.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/calvolor/j2xx/FT_EEPROM_232R", typeof (FT_EEPROM_232R));

		internal static IntPtr class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			// Returns the same static table the field accessors use, so base-class code sees this
			// class's bindings.
			get { return _members; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override IntPtr ThresholdClass {
			// ThresholdClass and ThresholdType give the Java.Lang.Object base this class's Java
			// handle and managed type.
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps a Java reference that already exists without creating a new Java object; protected
		/// so subclasses can chain to it.
		/// </summary>
		protected FT_EEPROM_232R (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_232R']/constructor[@name='FT_EEPROM_232R' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe FT_EEPROM_232R () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			const string __id = "()V";

			// A handle already set means a Java object exists for this instance, so no second one
			// is created.
			if (((global::Java.Lang.Object) this).Handle != IntPtr.Zero)
				return;

			// '()V' selects the Java constructor taking no arguments; GetType() passes the runtime
			// type, which for a managed subclass is that subclass.
			var __r = _members.InstanceMethods.StartCreateInstance (__id, ((object) this).GetType (), null);
			// Takes ownership of the returned local reference before FinishCreateInstance, so
			// construction completes with the handle already in place.
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance (__id, this, null);
		}
	}
}
