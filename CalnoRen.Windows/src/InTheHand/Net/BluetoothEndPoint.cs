using System;
using System.Net;
using System.Net.Sockets;
using InTheHand.Net.Bluetooth;
using System.Diagnostics;
using System.Globalization;

namespace InTheHand.Net
{
	/// <summary>
	/// Represents a Bluetooth endpoint .
	/// </summary>
    [Serializable]
    internal class BluetoothEndPoint : EndPoint
	{
		private BluetoothAddress m_id;
		private Guid m_service;
		private int m_port;

		#region Internals
		// Bluetooth address family number used on Linux.
		private const AddressFamily UnixBluetoothFamily = (AddressFamily)31;
		// Platform value reported by older Mono runtimes on Unix.
		private const PlatformID MonoUnixPlatform = (PlatformID)128;

		/// <summary>
		/// The Address Family of the BluetoothEndPoint object.
		/// </summary>
        private static readonly AddressFamily m_Family = (AddressFamily)32;
        /// <summary>
        /// True on Unix platforms. It selects the short socket address layout in Serialize and
        /// Create.
        /// </summary>
        private static readonly bool m_Mono;

        /// <summary>
        /// The field initializer sets family 32 first. This constructor then overrides it with 31
        /// on Unix, before any instance exists.
        /// </summary>
        static BluetoothEndPoint()
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix
                || Environment.OSVersion.Platform == MonoUnixPlatform)
            {
                m_Mono = true;
                m_Family = UnixBluetoothFamily;
            }
        }
		#endregion

		#region Contructor
		/// <include file='defs_Doc.xml' path='Defs/BluetoothEndPoint/Constructor[@name="deviceAddress.serviceID.port"]/*'/>
		public BluetoothEndPoint(BluetoothAddress deviceAddress, Guid service, int port) 
		{
			m_id = deviceAddress;
			m_service = service;
			m_port = port;
		}
		#endregion

		#region Method

		#region Serialization
		/// <include file='defs_Doc.xml' path='Defs/BluetoothEndPoint/Serialize/*'/>
		public override SocketAddress Serialize() 
		{
            // Windows layout, 30 bytes: family at 0, address at 2 to 7, service at 10 to 25, port
            // at 26 to 29. Mono layout, 10 bytes: family at 0, address at 2 to 7, port at 8.
            int nSize = 30;
            if (m_Mono)
            {
                nSize = 10;
            }

			SocketAddress sa = new SocketAddress( m_Family, nSize );

			//--the first byte is the 'address family'
			sa[0] = checked((byte) m_Family);

			//--then we add the device id, starting at index 2
			if (m_id != null) 
			{
				// Only the first six bytes of the address are copied.
				byte[] deviceIdArray = m_id.ToByteArray();
                for (int i = 0; i < 6; i++)
                {
                    sa[i + 2] = deviceIdArray[i];
                }
			}

			//--then we add the service id, starting at index 10
            if (m_service != Guid.Empty)
            {
                byte[] serviceIdArray = m_service.ToByteArray();
                for (int i = 0; i < 16; i++)
                {
                    // The 10-byte layout has no room for the service, so it is skipped.
                    if (m_Mono)
                    {
                        break;
                    }
                    sa[i + 10] = serviceIdArray[i];
                }
            }

			//--the port goes at index 26 (index 8 on Mono)
			byte[] portArray = BitConverter.GetBytes( m_port );
            for (int i = 0; i < 4; i++)
            {
                // On Mono only the first port byte is written, at index 8. On a little-endian
                // machine, port 12 stores 0x0C there.
                if (m_Mono)
                {
                    sa[i + 8] = portArray[i];
                    break;
                }
                sa[i + 26] = portArray[i];
            }
			
			return sa;
		}

		/// <include file='defs_Doc.xml' path='Defs/BluetoothEndPoint/Create/*'/>
		public override EndPoint Create(SocketAddress socketAddress) 
		{
			if (socketAddress == null) 
			{
				throw new ArgumentNullException("socketAddress");
			}

			// Only addresses whose first byte matches this platform's family are decoded here.
			// Anything else goes to the base implementation.
			if((AddressFamily)socketAddress[0] == m_Family) 
			{
				//first two bytes are the 'address family' (as with any 'SocketAddress' class)
				byte[] deviceId = new byte[6];
                int i = 0;
                for (; i < 6; i++)
                {
                    deviceId[i] = socketAddress[2 + i];
                }
				
				//we read the 'serviceId' (next 16bytes), starting at index 10
				byte[] serviceId = new byte[16];
                i = 0;
                for (; i < 16; i++)
                {
                    // On Mono the service stays all zeros and decodes as Guid.Empty.
                    if (m_Mono)
                    {
                        break;
                    }
                    serviceId[i] = socketAddress[10 + i];
                }
				
				//the port is an Int32, starting at index 26 (index 8 on Mono)
				byte[] val = new byte[4];
                i = 0;
                for (; i < 4; i++)
                {
                    // On Mono one byte is read, so the decoded port is 0 to 255.
                    if (m_Mono)
                    {
                        val[i] = socketAddress[8 + i];
                        break;
                    }
                    val[i] = socketAddress[26 + i];
                }

				return new BluetoothEndPoint(
					new BluetoothAddress(deviceId),
					new Guid( serviceId ),
					BitConverter.ToInt32(val, 0)
					);
			} 

			return base.Create( socketAddress );
		}

		/// <include file='defs_Doc.xml' path='Defs/BluetoothEndPoint/Equals/*'/>
		public override bool Equals(object rhs) 
		{
			// The port is not compared.
			BluetoothEndPoint ep = rhs as BluetoothEndPoint ;
			if(ep != null) 
			{
				return Address().Equals( ep.Address() ) 
					&& Service().Equals( ep.Service() );
			} 

			return base.Equals(rhs);
		}

		/// <include file='defs_Doc.xml' path='Defs/BluetoothEndPoint/GetHashCode/*'/>
		public override int GetHashCode() 
		{
			// Uses the address only, consistent with Equals, which also ignores the port.
			return Address().GetHashCode();
		}

		/// <include file='defs_Doc.xml' path='Defs/BluetoothEndPoint/ToString/*'/>
		public override string ToString() 
		{
            // -1 marks no port, so the service id is shown instead.
            if (m_port != -1) {
			return Address().ToString() 
				+ ":" + this.Port().ToString() ; // eg "11:22:33:44:55:66:100"
            }
            else {
                return Address().ToString()
                    + ":" +Service().ToString("B"); // eg "11:22:33:44:55:66:{8DD76974-4432-4E91-B47E-E2DE7715A7CC}"
            }
		}
		#endregion
		#region Properties
		/// <include file='defs_Doc.xml' path='Defs/BluetoothEndPoint/AddressFamily/*'/>
		public override AddressFamily AddressFamily 
		{
			[DebuggerStepThrough]
			get 
			{
                return m_Family;
			}
		}

		/// <include file='defs_Doc.xml' path='Defs/BluetoothEndPoint/Address/*'/>
		[DebuggerStepThrough]
		public BluetoothAddress Address() 
		{
			return m_id;
		}

		/// <summary>
		/// Sets the device address.
		/// </summary>
		[DebuggerStepThrough]
		public void SetAddress(BluetoothAddress value) 
		{
			m_id = value;
		}

		/// <include file='defs_Doc.xml' path='Defs/BluetoothEndPoint/Service/*'/>
		[DebuggerStepThrough]
		public Guid Service() 
		{
			return m_service;
		}

		/// <summary>
		/// Sets the service id.
		/// </summary>
		[DebuggerStepThrough]
		public void SetService(Guid value) 
		{
			m_service = value;
		}

		/// <include file='defs_Doc.xml' path='Defs/BluetoothEndPoint/Port/*'/>
		[DebuggerStepThrough]
		public int Port() 
		{
			return m_port;
		}

		/// <summary>
		/// Sets the port number.
		/// </summary>
		[DebuggerStepThrough]
		public void SetPort(int value) 
		{
			m_port = value;
		}

		/// <summary>
		/// Gets whether a port number has been set.
		/// </summary>
		public bool HasValidPort()
		{
			// Both 0 and -1 count as no port.
			if (m_port == 0)
			{
				return false;
			}
			if (m_port == -1)
			{
				return false;
			}
			return true;
		}

		#endregion

		#endregion

        /// <summary>
        /// Returns a clone of this object. 
        /// </summary>
        public object Clone()
        {
            // The address is cloned. Guid and int are value types and copy on assignment.
            BluetoothEndPoint clone = new BluetoothEndPoint((BluetoothAddress)this.Address().Clone(),
                this.Service(), this.Port());
            return clone;
        }

        /// <summary>
        /// Calls are removed from builds without DEBUG, including evaluation of their arguments.
        /// </summary>
        [Conditional("DEBUG")]
        internal static void TraceSocketAddress(string message, SocketAddress sa)
        {
            System.Text.StringBuilder buf = new System.Text.StringBuilder(3 * sa.Size);
            for (int i = 0; i < sa.Size; ++i)
            {
                buf.AppendFormat(CultureInfo.InvariantCulture, "{0:X02} ", sa[i]);
            }
            // Guards the empty case where Size is zero.
            if (buf.Length > 0)
                buf.Length -= 1; // Remove the trailing space.
            string outputMessage = string.Format(CultureInfo.InvariantCulture,
                "Addr {0} Size {1} Content {2}",
                message, sa.Family, sa.Size, buf.ToString());
        }

    }//class
}
