using System;

namespace InTheHand.Net.Bluetooth
{
	#region ClassOfDevice
	/// <summary>
	/// Specifies the Class Of Device
	/// of a Bluetooth device.
	/// </summary>
	/// 
	/// <remarks>
	/// Reference :
	/// http://www.bluetooth.org/foundry/assignnumb/document/baseband
	/// </remarks>
    [Serializable]
    internal sealed class ClassOfDevice : IEquatable<ClassOfDevice>
	{
		#region private fields
		/// <summary>
		/// Raw class-of-device bits. They are fixed at construction, so equality and hash never
		/// change.
		/// </summary>
		readonly uint cod;
		#endregion


		#region Constructors
        /// <summary>
		/// Creates a new ClassOfDevice.
		/// </summary>
		/// <param name="cod"></param>
        [CLSCompliant(false)]
        public ClassOfDevice(uint cod)
		{
			this.cod = cod;
		}

		/// <summary>
		/// Creates a new ClassOfDevice.
		/// </summary>
		/// <param name="device"></param>
		/// <param name="service"></param>
		public ClassOfDevice(DeviceClass device, ServiceClasses service)
		{
			// Service classes start at bit 13, e.g. service 0x1 becomes 0x2000. The device value
			// is ORed in unmasked, so any device bits at 13 or above merge into the service field.
			uint serviceBits = (uint)service << 13;
			this.cod =( (uint)device | serviceBits );
		}
		#endregion


		#region Methods
		/// <summary>
		/// Returns the device class bits, major and minor, of the device.
		/// </summary>
		public DeviceClass MinorDeviceClass() 
		{
			// 0x1FFC keeps bits 2 to 12, major and minor together, e.g. 0x5A020C gives 0x020C.
			uint ret = (cod & 0x1FFC);
			return (DeviceClass)ret;
		}

		/// <summary>
		/// Returns the major device class of the device.
		/// </summary>
		public DeviceClass MajorDeviceClass() 
		{
			// 0x1F00 keeps bits 8 to 12 only, e.g. 0x5A020C gives 0x0200.
			uint ret = (uint)(this.cod & 0x1F00);
			return (DeviceClass)ret;
		}

		/// <summary>
		/// Returns the service classes that the device supports.
		/// </summary>
		public ServiceClasses ServiceClasses() 
		{
			// Everything above bit 12 is kept unmasked, e.g. 0x5A020C gives 0x2D0.
			uint ret = (this.cod >> 13);
			return (ServiceClasses)ret;
		}

		/// <summary>
		/// Returns the Class of the device.
		/// </summary>
		public uint RawValue() 
		{
			return this.cod;
		}

        /// <summary>
		/// Returns an 'int' which contains the Class of device bits.
        /// Unlike <see cref="RawValue()"/> which is 'uint'.
        /// </summary>
        public int IntValue()
        {
            // Values with bit 31 set come out negative instead of throwing.
            return unchecked((int)cod);
        }
		#endregion

		//-------------------------------------
		// Having Override Equals and GetHashCode
		// makes the task of setting up and maintaining
		// a Dictionary easier ...
		//-------------------------------------

		/// <summary>
		/// Returns a hash code that can be 
		/// used when storing this object
		/// in a dictionary.
		/// 
		/// <seealso cref="System.Collections.Hashtable"/>
		/// </summary>
		public override int GetHashCode()
		{
			// Convert.ToInt32 throws OverflowException for values above int.MaxValue, unlike
			// IntValue.
			return Convert.ToInt32(cod);
		}


		/// <summary>
		/// Returns a string representation
		/// of this COD, which is useful
		/// for debugging and for logging.
		/// </summary>
		public override string ToString()
		{
			// Uppercase hex without padding, e.g. 0x20C prints "20C".
			return cod.ToString("X");
		}

		/// <summary>
		/// Check COD matches, used for example to store
		/// it in a standard non-generic Hashtable.
		/// </summary>
		public override bool Equals(object obj)
		{
			return Equals(obj as ClassOfDevice);
		}
		/// <summary>
		/// Check COD matches, used for example to store
		/// it in a Generic Dictionary.
		/// </summary>
		public bool Equals(ClassOfDevice obj)
		{
			// Null never matches. Otherwise only the raw bits are compared.
			if (obj == null)
			{
				return false;
			}
			else
			{
				return this.cod == obj.cod;
			}
		}
	}// end class
	#endregion
}
