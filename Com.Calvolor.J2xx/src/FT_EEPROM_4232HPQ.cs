/*
 * Exposes the fields of a Java object to .NET code. Each property reads or writes one named field
 * of the backing Java instance through JNI on every access, so nothing is cached or checked on the
 * managed side. The fields come in four groups prefixed AH, AL, BH and BL. Each group holds one
 * signed byte field and six boolean fields, and there is one further int field, TPRDRV. A managed
 * instance either wraps an existing Java object through the handle constructor or creates a new
 * Java object through the parameterless constructor, and that must happen before any field is
 * touched.
 */
using System;
using Android.App;
using Android.Content;
using Android.Hardware;
using Android.Hardware.Usb;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Interop;
using Java.IO;
using Java.Lang;

namespace Com.Calvolor.J2xx;

[Register("com/calvolor/j2xx/FT_EEPROM_4232HPQ", DoNotGenerateAcw = true)]
public partial class FT_EEPROM_4232HPQ : FT_EEPROM
{
	/// <summary>
	/// Binding metadata for the Java class named in the string. Every field access and the
	/// constructor below resolve through it, so the class path and every field name must match the
	/// Java side exactly, or the lookup fails at runtime.
	/// </summary>
	private static readonly JniPeerMembers _members = new XAPeerMembers("com/calvolor/j2xx/FT_EEPROM_4232HPQ", typeof(FT_EEPROM_4232HPQ));

	[Register("AH_DriveCurrent")]
	public sbyte AHDriveCurrent
	{
		get
		{
			return _members.InstanceFields.GetSByteValue("AH_DriveCurrent.B", this);
		}
		set
		{
			_members.InstanceFields.SetValue("AH_DriveCurrent.B", this, value);
		}
	}

	/// <summary>
	/// The setter writes straight through to the Java field, and no range or consistency check
	/// between the flags is made here.
	/// </summary>
	[Register("AH_LoadD2XX")]
	public bool AHLoadD2XX
	{
		get
		{
			return _members.InstanceFields.GetBooleanValue("AH_LoadD2XX.Z", this);
		}
		set
		{
			_members.InstanceFields.SetValue("AH_LoadD2XX.Z", this, value);
		}
	}

	[Register("AH_LoadRI_RS485")]
	public bool AHLoadRIRS485
	{
		get
		{
			return _members.InstanceFields.GetBooleanValue("AH_LoadRI_RS485.Z", this);
		}
		set
		{
			_members.InstanceFields.SetValue("AH_LoadRI_RS485.Z", this, value);
		}
	}

	[Register("AH_LoadVCP")]
	public bool AHLoadVCP
	{
		get
		{
			return _members.InstanceFields.GetBooleanValue("AH_LoadVCP.Z", this);
		}
		set
		{
			_members.InstanceFields.SetValue("AH_LoadVCP.Z", this, value);
		}
	}

	/// <summary>
	/// The key string is AH_RI_TXDEN while the C# name is cased AhRiTxden. The string, not the
	/// property name, decides which Java field is read or written.
	/// </summary>
	[Register("AH_RI_TXDEN")]
	public bool AhRiTxden
	{
		get
		{
			return _members.InstanceFields.GetBooleanValue("AH_RI_TXDEN.Z", this);
		}
		set
		{
			_members.InstanceFields.SetValue("AH_RI_TXDEN.Z", this, value);
		}
	}

	[Register("AH_SchmittInput")]
	public bool AHSchmittInput
	{
		get
		{
			return _members.InstanceFields.GetBooleanValue("AH_SchmittInput.Z", this);
		}
		set
		{
			_members.InstanceFields.SetValue("AH_SchmittInput.Z", this, value);
		}
	}

	[Register("AH_SlowSlew")]
	public bool AHSlowSlew
	{
		get
		{
			return _members.InstanceFields.GetBooleanValue("AH_SlowSlew.Z", this);
		}
		set
		{
			_members.InstanceFields.SetValue("AH_SlowSlew.Z", this, value);
		}
	}

	/// <summary>
	/// The AL, BH and BL groups repeat the AH pattern field for field, and only the prefix inside
	/// the key strings differs. A key with the wrong prefix would read and write another group's
	/// field without any error.
	/// </summary>
	[Register("AL_DriveCurrent")]
	public sbyte ALDriveCurrent
	{
		get
		{
			return _members.InstanceFields.GetSByteValue("AL_DriveCurrent.B", this);
		}
		set
		{
			_members.InstanceFields.SetValue("AL_DriveCurrent.B", this, value);
		}
	}

	[Register("AL_LoadD2XX")]
	public bool ALLoadD2XX
	{
		get
		{
			return _members.InstanceFields.GetBooleanValue("AL_LoadD2XX.Z", this);
		}
		set
		{
			_members.InstanceFields.SetValue("AL_LoadD2XX.Z", this, value);
		}
	}

	[Register("AL_LoadRI_RS485")]
	public bool ALLoadRIRS485
	{
		get
		{
			return _members.InstanceFields.GetBooleanValue("AL_LoadRI_RS485.Z", this);
		}
		set
		{
			_members.InstanceFields.SetValue("AL_LoadRI_RS485.Z", this, value);
		}
	}

	[Register("AL_LoadVCP")]
	public bool ALLoadVCP
	{
		get
		{
			return _members.InstanceFields.GetBooleanValue("AL_LoadVCP.Z", this);
		}
		set
		{
			_members.InstanceFields.SetValue("AL_LoadVCP.Z", this, value);
		}
	}

	[Register("AL_RI_TXDEN")]
	public bool AlRiTxden
	{
		get
		{
			return _members.InstanceFields.GetBooleanValue("AL_RI_TXDEN.Z", this);
		}
		set
		{
			_members.InstanceFields.SetValue("AL_RI_TXDEN.Z", this, value);
		}
	}

	[Register("AL_SchmittInput")]
	public bool ALSchmittInput
	{
		get
		{
			return _members.InstanceFields.GetBooleanValue("AL_SchmittInput.Z", this);
		}
		set
		{
			_members.InstanceFields.SetValue("AL_SchmittInput.Z", this, value);
		}
	}

	[Register("AL_SlowSlew")]
	public bool ALSlowSlew
	{
		get
		{
			return _members.InstanceFields.GetBooleanValue("AL_SlowSlew.Z", this);
		}
		set
		{
			_members.InstanceFields.SetValue("AL_SlowSlew.Z", this, value);
		}
	}

	[Register("BH_DriveCurrent")]
	public sbyte BHDriveCurrent
	{
		get
		{
			return _members.InstanceFields.GetSByteValue("BH_DriveCurrent.B", this);
		}
		set
		{
			_members.InstanceFields.SetValue("BH_DriveCurrent.B", this, value);
		}
	}

	[Register("BH_LoadD2XX")]
	public bool BHLoadD2XX
	{
		get
		{
			return _members.InstanceFields.GetBooleanValue("BH_LoadD2XX.Z", this);
		}
		set
		{
			_members.InstanceFields.SetValue("BH_LoadD2XX.Z", this, value);
		}
	}

	[Register("BH_LoadRI_RS485")]
	public bool BHLoadRIRS485
	{
		get
		{
			return _members.InstanceFields.GetBooleanValue("BH_LoadRI_RS485.Z", this);
		}
		set
		{
			_members.InstanceFields.SetValue("BH_LoadRI_RS485.Z", this, value);
		}
	}

	[Register("BH_LoadVCP")]
	public bool BHLoadVCP
	{
		get
		{
			return _members.InstanceFields.GetBooleanValue("BH_LoadVCP.Z", this);
		}
		set
		{
			_members.InstanceFields.SetValue("BH_LoadVCP.Z", this, value);
		}
	}

	[Register("BH_RI_TXDEN")]
	public bool BhRiTxden
	{
		get
		{
			return _members.InstanceFields.GetBooleanValue("BH_RI_TXDEN.Z", this);
		}
		set
		{
			_members.InstanceFields.SetValue("BH_RI_TXDEN.Z", this, value);
		}
	}

	[Register("BH_SchmittInput")]
	public bool BHSchmittInput
	{
		get
		{
			return _members.InstanceFields.GetBooleanValue("BH_SchmittInput.Z", this);
		}
		set
		{
			_members.InstanceFields.SetValue("BH_SchmittInput.Z", this, value);
		}
	}

	[Register("BH_SlowSlew")]
	public bool BHSlowSlew
	{
		get
		{
			return _members.InstanceFields.GetBooleanValue("BH_SlowSlew.Z", this);
		}
		set
		{
			_members.InstanceFields.SetValue("BH_SlowSlew.Z", this, value);
		}
	}

	/// <summary>
	/// This is the last byte-typed field. As with the others, values outside -128..127 cannot be
	/// assigned without a cast that wraps them; for example, (sbyte)200 stores -56.
	/// </summary>
	[Register("BL_DriveCurrent")]
	public sbyte BLDriveCurrent
	{
		get
		{
			return _members.InstanceFields.GetSByteValue("BL_DriveCurrent.B", this);
		}
		set
		{
			_members.InstanceFields.SetValue("BL_DriveCurrent.B", this, value);
		}
	}

	[Register("BL_LoadD2XX")]
	public bool BLLoadD2XX
	{
		get
		{
			return _members.InstanceFields.GetBooleanValue("BL_LoadD2XX.Z", this);
		}
		set
		{
			_members.InstanceFields.SetValue("BL_LoadD2XX.Z", this, value);
		}
	}

	[Register("BL_LoadRI_RS485")]
	public bool BLLoadRIRS485
	{
		get
		{
			return _members.InstanceFields.GetBooleanValue("BL_LoadRI_RS485.Z", this);
		}
		set
		{
			_members.InstanceFields.SetValue("BL_LoadRI_RS485.Z", this, value);
		}
	}

	[Register("BL_LoadVCP")]
	public bool BLLoadVCP
	{
		get
		{
			return _members.InstanceFields.GetBooleanValue("BL_LoadVCP.Z", this);
		}
		set
		{
			_members.InstanceFields.SetValue("BL_LoadVCP.Z", this, value);
		}
	}

	[Register("BL_RI_TXDEN")]
	public bool BlRiTxden
	{
		get
		{
			return _members.InstanceFields.GetBooleanValue("BL_RI_TXDEN.Z", this);
		}
		set
		{
			_members.InstanceFields.SetValue("BL_RI_TXDEN.Z", this, value);
		}
	}

	[Register("BL_SchmittInput")]
	public bool BLSchmittInput
	{
		get
		{
			return _members.InstanceFields.GetBooleanValue("BL_SchmittInput.Z", this);
		}
		set
		{
			_members.InstanceFields.SetValue("BL_SchmittInput.Z", this, value);
		}
	}

	[Register("BL_SlowSlew")]
	public bool BLSlowSlew
	{
		get
		{
			return _members.InstanceFields.GetBooleanValue("BL_SlowSlew.Z", this);
		}
		set
		{
			_members.InstanceFields.SetValue("BL_SlowSlew.Z", this, value);
		}
	}

	[Register("TPRDRV")]
	public int Tprdrv
	{
		get
		{
			return _members.InstanceFields.GetInt32Value("TPRDRV.I", this);
		}
		set
		{
			_members.InstanceFields.SetValue("TPRDRV.I", this, value);
		}
	}

	/// <summary>
	/// This is the handle of the Java class itself, not of any instance, and every instance shares
	/// it.
	/// </summary>
	internal static IntPtr class_ref => _members.JniPeerType.PeerReference.Handle;

	public override JniPeerMembers JniPeerMembers => _members;

	/// <summary>
	/// ThresholdClass and ThresholdType tell the binding runtime which Java class and which managed
	/// type these members belong to. With that, calls made on a managed subclass can be told apart
	/// from calls on this exact type.
	/// </summary>
	protected override IntPtr ThresholdClass => _members.JniPeerType.PeerReference.Handle;

	protected override Type ThresholdType => _members.ManagedPeerType;

	/// <summary>
	/// Wraps a Java object that already exists, such as one returned from Java code. The transfer
	/// value says whether this peer takes ownership of the given JNI reference.
	/// </summary>
	protected FT_EEPROM_4232HPQ(IntPtr javaReference, JniHandleOwnership transfer)
		: base(javaReference, transfer)
	{
	}

	[Register(".ctor", "()V", "")]
	public unsafe FT_EEPROM_4232HPQ()
		: base(IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
	{
		// The base call leaves Handle at zero, so in the normal case a Java object is created
		// here. If a handle is already set, creation is skipped.
		if (!(Handle != IntPtr.Zero))
		{
			// Passing GetType() instead of the fixed type lets a managed subclass get its own Java
			// class allocated. The ()V signature selects the Java no-argument constructor.
			JniObjectReference val = _members.InstanceMethods.StartCreateInstance("()V", GetType(), null);
			// This peer takes ownership of the returned local reference. The handle must be set
			// before FinishCreateInstance, so that the constructor runs against this peer's
			// object.
			SetHandle(val.Handle, JniHandleOwnership.TransferLocalRef);
			// Runs the Java no-argument constructor on the object allocated above.
			_members.InstanceMethods.FinishCreateInstance("()V", this, null);
		}
	}
}
