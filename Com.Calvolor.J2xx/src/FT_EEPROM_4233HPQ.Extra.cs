using System;
using System.ComponentModel;
using System.Diagnostics;
using Android.Runtime;
using Android.Util;
using Java.Interop;

namespace Com.Calvolor.J2xx
{
	/// <summary>
	/// DoNotGenerateAcw says the Java class already exists, so the build emits no callable wrapper
	/// for it, and the Register name binds this managed type to that Java class.
	/// </summary>
	[Register ("com/calvolor/j2xx/FT_EEPROM_4233HPQ", DoNotGenerateAcw = true)]
	public class FT_EEPROM_4233HPQ : FT_EEPROM
	{
		/// <summary>
		/// One table shared by all instances, used to look up field and method IDs on the Java
		/// class; its string must match the Register name, and typeof gives the managed type that
		/// references of that class map to.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/calvolor/j2xx/FT_EEPROM_4233HPQ", typeof (FT_EEPROM_4233HPQ));

		/// <summary>
		/// Java byte is signed, so this field arrives as sbyte in the range -128..127; the .B
		/// suffix must match the Java field's type, or the JNI field lookup fails.
		/// </summary>
		[Register ("AH_DriveCurrent")]
		public sbyte AHDriveCurrent {
			// No value is cached, so a change made on the Java side is visible on the next read.
			get { return _members.InstanceFields.GetSByteValue ("AH_DriveCurrent.B", this); }
			set { _members.InstanceFields.SetValue ("AH_DriveCurrent.B", this, value); }
		}

		/// <summary>
		/// Z is the JNI code for boolean; the remaining AH flags use the same get and set pattern,
		/// each with its own field name.
		/// </summary>
		[Register ("AH_LoadD2XX")]
		public bool AHLoadD2XX {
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

		/// <summary>
		/// The AL group repeats the AH group one for one, and each property maps to its own Java
		/// field.
		/// </summary>
		[Register ("AL_DriveCurrent")]
		public sbyte ALDriveCurrent {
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
		/// The BH group follows the same layout; its fields are separate from the A groups on the
		/// Java object.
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

		/// <summary>
		/// The BL group completes the set of four groups, with one drive current and six flags
		/// each.
		/// </summary>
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
			get { return _members.InstanceFields.GetInt32Value ("TPRDRV.I", this); }
			set { _members.InstanceFields.SetValue ("TPRDRV.I", this, value); }
		}

		/// <summary>
		/// Gives code in this assembly the raw JNI class handle held by _members.
		/// </summary>
		internal static IntPtr class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		[EditorBrowsable (EditorBrowsableState.Never)]
		public override JniPeerMembers JniPeerMembers {
			// Returning this class's own table makes the base-class helpers resolve members
			// against this Java class instead of against FT_EEPROM's.
			get { return _members; }
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		[EditorBrowsable (EditorBrowsableState.Never)]
		protected override IntPtr ThresholdClass {
			// The base class compares ThresholdClass and ThresholdType with the runtime type to
			// choose between virtual and non-virtual Java calls, so both must describe this class.
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		[EditorBrowsable (EditorBrowsableState.Never)]
		protected override Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Used to wrap a Java object that already exists; transfer states whether this peer takes
		/// over the given reference.
		/// </summary>
		protected FT_EEPROM_4233HPQ (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		/// <summary>
		/// Creates a new Java object through the no-argument constructor, which is ()V in JNI
		/// terms.
		/// </summary>
		[Register (".ctor", "()V", "")]
		public unsafe FT_EEPROM_4233HPQ () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			const string signature = "()V";
			// Handle is already set when the object is being built for an existing Java instance,
			// and in that case a second Java object must not be created.
			if (Handle != IntPtr.Zero)
				return;

			var peerReference = _members.InstanceMethods.StartCreateInstance (signature, GetType (), null);
			// The handle has to be attached before FinishCreateInstance, which runs the Java
			// constructor on this peer; TransferLocalRef hands the local reference from
			// StartCreateInstance over to the peer.
			SetHandle (peerReference.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance (signature, this, null);
		}

		/// <summary>
		/// Peer for the inner Java class FT_EEPROM_4233HPQ$DRIVE_STRENGTH, where $ separates the
		/// outer and inner class names; it binds nothing beyond construction.
		/// </summary>
		[Register ("com/calvolor/j2xx/FT_EEPROM_4233HPQ$DRIVE_STRENGTH", DoNotGenerateAcw = true)]
		public sealed class DRIVE_STRENGTH : Java.Lang.Object
		{
			/// <summary>
			/// A separate table from the outer class's, because lookups here resolve against the
			/// inner Java class.
			/// </summary>
			static readonly JniPeerMembers _members = new XAPeerMembers ("com/calvolor/j2xx/FT_EEPROM_4233HPQ$DRIVE_STRENGTH", typeof (DRIVE_STRENGTH));

			internal static IntPtr class_ref {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			[DebuggerBrowsable (DebuggerBrowsableState.Never)]
			[EditorBrowsable (EditorBrowsableState.Never)]
			public override JniPeerMembers JniPeerMembers {
				get { return _members; }
			}

			[DebuggerBrowsable (DebuggerBrowsableState.Never)]
			[EditorBrowsable (EditorBrowsableState.Never)]
			protected override IntPtr ThresholdClass {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			[DebuggerBrowsable (DebuggerBrowsableState.Never)]
			[EditorBrowsable (EditorBrowsableState.Never)]
			protected override Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// Internal, unlike the outer class's wrapping constructor, so only this assembly and
			/// the runtime can wrap an existing reference.
			/// </summary>
			internal DRIVE_STRENGTH (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
			{
			}

			[Register (".ctor", "()V", "")]
			public unsafe DRIVE_STRENGTH () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
			{
				const string signature = "()V";
				// The same guard as the outer constructor: an already attached handle means no new
				// Java object is made.
				if (Handle != IntPtr.Zero)
					return;

				var peerReference = _members.InstanceMethods.StartCreateInstance (signature, GetType (), null);
				// Attaching the handle must come before FinishCreateInstance here too, because
				// that call runs the Java constructor on this peer.
				SetHandle (peerReference.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance (signature, this, null);
			}
		}
	}
}
