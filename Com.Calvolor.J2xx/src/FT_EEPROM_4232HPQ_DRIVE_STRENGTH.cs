/*
 * Binds the nested Java class FT_EEPROM_4232HPQ$DRIVE_STRENGTH as a sealed managed type. It has no
 * fields or methods of its own, only binding plumbing and two ways to obtain an instance.
 */
using System;
using System.Runtime.CompilerServices;
using Android.Runtime;
using Java.Interop;
using Java.IO;
using Java.Lang;

namespace Com.Calvolor.J2xx;

public partial class FT_EEPROM_4232HPQ
{
	[global::Android.Runtime.Register("com/calvolor/j2xx/FT_EEPROM_4232HPQ$DRIVE_STRENGTH", DoNotGenerateAcw = true)]
	public sealed class DRIVE_STRENGTH : global::Java.Lang.Object
	{
		private static readonly JniPeerMembers _members = new XAPeerMembers("com/calvolor/j2xx/FT_EEPROM_4232HPQ$DRIVE_STRENGTH", typeof(FT_EEPROM_4232HPQ.DRIVE_STRENGTH));

		internal static IntPtr class_ref => _members.JniPeerType.PeerReference.Handle;

		public override JniPeerMembers JniPeerMembers => _members;

		protected override IntPtr ThresholdClass => _members.JniPeerType.PeerReference.Handle;

		protected override global::System.Type ThresholdType => _members.ManagedPeerType;

		/// <summary>
		/// Internal, so only the binding layer can wrap an existing Java reference of this class.
		/// </summary>
		internal DRIVE_STRENGTH(IntPtr javaReference, JniHandleOwnership transfer)
			: base(javaReference, transfer)
		{
		}

		[global::Android.Runtime.Register(".ctor", "()V", "")]
		public unsafe DRIVE_STRENGTH()
			: base(IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Uses the same sequence as the outer class: allocate through the Java no-argument
			// constructor, take ownership of the local reference, then finish construction.
			if (!(Handle != IntPtr.Zero))
			{
				JniObjectReference val = _members.InstanceMethods.StartCreateInstance("()V", GetType(), null);
				SetHandle(val.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance("()V", this, null);
			}
		}
	}
}
