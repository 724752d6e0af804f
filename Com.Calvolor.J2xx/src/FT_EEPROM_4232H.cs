/*
 * Wraps a Java object of class com/calvolor/j2xx/FT_EEPROM_4232H so managed code can read and
 * write its public fields, with one property per field. Every getter and setter goes through the
 * single static _members table. That table finds the Java field by name and JNI type signature and
 * reads or writes the live Java object, so no field value is held on the managed side. The same
 * table supplies the class handle and managed type the runtime uses to bind this wrapper. An
 * instance either wraps an existing Java object passed in by handle, or creates one through the
 * no-argument Java constructor; the nested DRIVE_STRENGTH follows the same pattern and exposes no
 * fields.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Calvolor.J2xx
{
	// Metadata.xml XPath class reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_4232H']"
	[global::Android.Runtime.Register ("com/calvolor/j2xx/FT_EEPROM_4232H", DoNotGenerateAcw=true)]
	public class FT_EEPROM_4232H : global::Com.Calvolor.J2xx.FT_EEPROM
	{

		/// <summary>
		/// The key "AH_DriveCurrent.B" joins the Java field name with its JNI signature. B is the
		/// Java byte type, which is signed, so the property is sbyte and covers -128 to 127.
		/// </summary>
		[Register ("AH_DriveCurrent")]
		public sbyte AHDriveCurrent {
			// Each read is a JNI call against the current Java object, so a change made on the
			// Java side shows on the next get without any refresh.
			get { return _members.InstanceFields.GetSByteValue ("AH_DriveCurrent.B", this); }
			// The write lands directly in the Java field with no range check, so any sbyte value
			// is stored as given.
			set { _members.InstanceFields.SetValue ("AH_DriveCurrent.B", this, value); }
		}

		[Register ("AH_LoadD2XX")]
		public bool AHLoadD2XX {
			// The .Z suffix is the JNI signature for boolean. If the name or suffix does not match
			// the Java field exactly, the lookup fails at run time rather than at build time.
			get { return _members.InstanceFields.GetBooleanValue ("AH_LoadD2XX.Z", this); }
			set { _members.InstanceFields.SetValue ("AH_LoadD2XX.Z", this, value); }
		}

		[Register ("AH_LoadRI_RS485")]
		public bool AHLoadRIRS485 {
			get { return _members.InstanceFields.GetBooleanValue ("AH_LoadRI_RS485.Z", this); }
			set { _members.InstanceFields.SetValue ("AH_LoadRI_RS485.Z", this, value); }
		}

		[Register ("AH_LoadVCP")]
		public bool AHLoadVCP {
			get { return _members.InstanceFields.GetBooleanValue ("AH_LoadVCP.Z", this); }
			set { _members.InstanceFields.SetValue ("AH_LoadVCP.Z", this, value); }
		}

		[Register ("AH_RI_TXDEN")]
		public bool AhRiTxden {
			get { return _members.InstanceFields.GetBooleanValue ("AH_RI_TXDEN.Z", this); }
			set { _members.InstanceFields.SetValue ("AH_RI_TXDEN.Z", this, value); }
		}

		[Register ("AH_SchmittInput")]
		public bool AHSchmittInput {
			get { return _members.InstanceFields.GetBooleanValue ("AH_SchmittInput.Z", this); }
			set { _members.InstanceFields.SetValue ("AH_SchmittInput.Z", this, value); }
		}

		[Register ("AH_SlowSlew")]
		public bool AHSlowSlew {
			get { return _members.InstanceFields.GetBooleanValue ("AH_SlowSlew.Z", this); }
			set { _members.InstanceFields.SetValue ("AH_SlowSlew.Z", this, value); }
		}

		[Register ("AL_DriveCurrent")]
		public sbyte ALDriveCurrent {
			// Keys must match the Java field name exactly, which is why the key keeps the
			// underscores that the property name drops.
			get { return _members.InstanceFields.GetSByteValue ("AL_DriveCurrent.B", this); }
			set { _members.InstanceFields.SetValue ("AL_DriveCurrent.B", this, value); }
		}

		[Register ("AL_LoadD2XX")]
		public bool ALLoadD2XX {
			get { return _members.InstanceFields.GetBooleanValue ("AL_LoadD2XX.Z", this); }
			set { _members.InstanceFields.SetValue ("AL_LoadD2XX.Z", this, value); }
		}

		[Register ("AL_LoadRI_RS485")]
		public bool ALLoadRIRS485 {
			get { return _members.InstanceFields.GetBooleanValue ("AL_LoadRI_RS485.Z", this); }
			set { _members.InstanceFields.SetValue ("AL_LoadRI_RS485.Z", this, value); }
		}

		[Register ("AL_LoadVCP")]
		public bool ALLoadVCP {
			get { return _members.InstanceFields.GetBooleanValue ("AL_LoadVCP.Z", this); }
			set { _members.InstanceFields.SetValue ("AL_LoadVCP.Z", this, value); }
		}

		[Register ("AL_RI_TXDEN")]
		public bool AlRiTxden {
			get { return _members.InstanceFields.GetBooleanValue ("AL_RI_TXDEN.Z", this); }
			set { _members.InstanceFields.SetValue ("AL_RI_TXDEN.Z", this, value); }
		}

		[Register ("AL_SchmittInput")]
		public bool ALSchmittInput {
			get { return _members.InstanceFields.GetBooleanValue ("AL_SchmittInput.Z", this); }
			set { _members.InstanceFields.SetValue ("AL_SchmittInput.Z", this, value); }
		}

		[Register ("AL_SlowSlew")]
		public bool ALSlowSlew {
			get { return _members.InstanceFields.GetBooleanValue ("AL_SlowSlew.Z", this); }
			set { _members.InstanceFields.SetValue ("AL_SlowSlew.Z", this, value); }
		}

		/// <summary>
		/// Each B-prefixed property has its own key, so pointing one at an A key would make the two
		/// properties read and write the same Java field.
		/// </summary>
		[Register ("BH_DriveCurrent")]
		public sbyte BHDriveCurrent {
			get { return _members.InstanceFields.GetSByteValue ("BH_DriveCurrent.B", this); }
			set { _members.InstanceFields.SetValue ("BH_DriveCurrent.B", this, value); }
		}

		[Register ("BH_LoadD2XX")]
		public bool BHLoadD2XX {
			get { return _members.InstanceFields.GetBooleanValue ("BH_LoadD2XX.Z", this); }
			set { _members.InstanceFields.SetValue ("BH_LoadD2XX.Z", this, value); }
		}

		[Register ("BH_LoadRI_RS485")]
		public bool BHLoadRIRS485 {
			get { return _members.InstanceFields.GetBooleanValue ("BH_LoadRI_RS485.Z", this); }
			set { _members.InstanceFields.SetValue ("BH_LoadRI_RS485.Z", this, value); }
		}

		[Register ("BH_LoadVCP")]
		public bool BHLoadVCP {
			get { return _members.InstanceFields.GetBooleanValue ("BH_LoadVCP.Z", this); }
			set { _members.InstanceFields.SetValue ("BH_LoadVCP.Z", this, value); }
		}

		[Register ("BH_RI_TXDEN")]
		public bool BhRiTxden {
			get { return _members.InstanceFields.GetBooleanValue ("BH_RI_TXDEN.Z", this); }
			set { _members.InstanceFields.SetValue ("BH_RI_TXDEN.Z", this, value); }
		}

		[Register ("BH_SchmittInput")]
		public bool BHSchmittInput {
			get { return _members.InstanceFields.GetBooleanValue ("BH_SchmittInput.Z", this); }
			set { _members.InstanceFields.SetValue ("BH_SchmittInput.Z", this, value); }
		}

		[Register ("BH_SlowSlew")]
		public bool BHSlowSlew {
			get { return _members.InstanceFields.GetBooleanValue ("BH_SlowSlew.Z", this); }
			set { _members.InstanceFields.SetValue ("BH_SlowSlew.Z", this, value); }
		}

		[Register ("BL_DriveCurrent")]
		public sbyte BLDriveCurrent {
			get { return _members.InstanceFields.GetSByteValue ("BL_DriveCurrent.B", this); }
			set { _members.InstanceFields.SetValue ("BL_DriveCurrent.B", this, value); }
		}

		[Register ("BL_LoadD2XX")]
		public bool BLLoadD2XX {
			get { return _members.InstanceFields.GetBooleanValue ("BL_LoadD2XX.Z", this); }
			set { _members.InstanceFields.SetValue ("BL_LoadD2XX.Z", this, value); }
		}

		[Register ("BL_LoadRI_RS485")]
		public bool BLLoadRIRS485 {
			get { return _members.InstanceFields.GetBooleanValue ("BL_LoadRI_RS485.Z", this); }
			set { _members.InstanceFields.SetValue ("BL_LoadRI_RS485.Z", this, value); }
		}

		[Register ("BL_LoadVCP")]
		public bool BLLoadVCP {
			get { return _members.InstanceFields.GetBooleanValue ("BL_LoadVCP.Z", this); }
			set { _members.InstanceFields.SetValue ("BL_LoadVCP.Z", this, value); }
		}

		[Register ("BL_RI_TXDEN")]
		public bool BlRiTxden {
			get { return _members.InstanceFields.GetBooleanValue ("BL_RI_TXDEN.Z", this); }
			set { _members.InstanceFields.SetValue ("BL_RI_TXDEN.Z", this, value); }
		}

		[Register ("BL_SchmittInput")]
		public bool BLSchmittInput {
			get { return _members.InstanceFields.GetBooleanValue ("BL_SchmittInput.Z", this); }
			set { _members.InstanceFields.SetValue ("BL_SchmittInput.Z", this, value); }
		}

		[Register ("BL_SlowSlew")]
		public bool BLSlowSlew {
			get { return _members.InstanceFields.GetBooleanValue ("BL_SlowSlew.Z", this); }
			set { _members.InstanceFields.SetValue ("BL_SlowSlew.Z", this, value); }
		}

		[Register ("TPRDRV")]
		public int Tprdrv {
			// The .I suffix marks a Java int, so this maps to a 32-bit int and values pass through
			// unchanged in both directions.
			get { return _members.InstanceFields.GetInt32Value ("TPRDRV.I", this); }
			set { _members.InstanceFields.SetValue ("TPRDRV.I", this, value); }
		}
		/// <summary>
		/// Returns this class's JNI class handle from _members; new hides the FT_EEPROM member of
		/// the same name, so code in the assembly gets this class rather than the parent.
		/// </summary>
		internal static new IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			// Returning this type's own table makes member lookups resolve against FT_EEPROM_4232H
			// instead of the parent's table.
			get { return _members; }
		}

		/// <summary>
		/// Reports this level's Java class handle, paired with ThresholdType below, so base-class
		/// code can tell this exact type apart from a managed subclass.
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
		/// Wraps an existing Java object by handle; transfer says whether this wrapper takes over
		/// the reference or leaves it with the caller.
		/// </summary>
		protected FT_EEPROM_4232H (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		/// <summary>
		/// One static table per class is shared by every instance and property, and it is set up
		/// before any instance member runs.
		/// </summary>
		static readonly JniPeerMembers _members =  new XAPeerMembers ("com/calvolor/j2xx/FT_EEPROM_4232H", typeof (FT_EEPROM_4232H));

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_4232H']/constructor[@name='FT_EEPROM_4232H' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe FT_EEPROM_4232H () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// The base receives a zero handle, so a nonzero Handle here means a Java object is
			// already bound, and returning avoids creating a second one.
			if (Handle != IntPtr.Zero)
				return;

			// "()V" is the JNI signature of a constructor that takes no arguments and returns
			// void.
			const string __id = "()V";
			// GetType() rather than typeof(FT_EEPROM_4232H) lets a managed subclass get a Java
			// object of its own registered class.
			var __r = _members.InstanceMethods.StartCreateInstance (__id, GetType (), null);
			// The handle is bound before FinishCreateInstance, which receives this;
			// TransferLocalRef hands the local reference over to the wrapper.
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			// Completes construction with the no-argument constructor; the null argument list
			// matches the empty signature.
			_members.InstanceMethods.FinishCreateInstance (__id, this, null);
		}

		// Metadata.xml XPath class reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_4232H']/class[@name='DRIVE_STRENGTH']"
		[global::Android.Runtime.Register ("com/calvolor/j2xx/FT_EEPROM_4232H$DRIVE_STRENGTH", DoNotGenerateAcw=true)]
		public sealed class DRIVE_STRENGTH : global::Java.Lang.Object {
			/// <summary>
			/// The nested Java class has its own table, named with $ as Java names inner classes;
			/// using the outer table would look members up on the wrong class.
			/// </summary>
			static readonly JniPeerMembers _members =  new XAPeerMembers ("com/calvolor/j2xx/FT_EEPROM_4232H$DRIVE_STRENGTH", typeof (DRIVE_STRENGTH));

			internal static new IntPtr class_ref {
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
				// As in the outer class, these report the nested class's own handle and type.
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// Internal, so only this assembly wraps an existing handle as DRIVE_STRENGTH; because
			/// the class is sealed, there is no managed subclass case.
			/// </summary>
			internal DRIVE_STRENGTH (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

			// Metadata.xml XPath constructor reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_EEPROM_4232H']/class[@name='DRIVE_STRENGTH']/constructor[@name='FT_EEPROM_4232H.DRIVE_STRENGTH' and count(parameter)=0]"
			[Register (".ctor", "()V", "")]
			public unsafe DRIVE_STRENGTH () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
			{
				// As in the outer constructor, an already-bound handle ends construction without
				// creating another Java object.
				if (Handle != IntPtr.Zero)
					return;

				const string __id = "()V";
				// Because the class is sealed, GetType() is always DRIVE_STRENGTH here.
				var __r = _members.InstanceMethods.StartCreateInstance (__id, GetType (), null);
				// SetHandle comes before FinishCreateInstance for the same reason as in the outer
				// constructor.
				SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance (__id, this, null);
			}
		}
	}
}
