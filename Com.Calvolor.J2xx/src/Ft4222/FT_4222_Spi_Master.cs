/*
 * Exposes a Java class that drives an FT4222 chip as SPI master to managed code, with each public
 * virtual method forwarding to the Java method of the same name and JNI signature and returning
 * its int result unchanged. Each Java method has three pieces: a static getter, named in the
 * Register attribute, that caches a wrapped delegate; a static n_ callback that finds the managed
 * peer and calls the virtual method; and the wrapper that packs arguments and invokes Java. Byte
 * and int arrays are copied into new Java arrays before the call and copied back after it, so
 * anything Java writes into them reaches the caller.
 */
using System;
using Android.Runtime;
using Java.Interop;
using Com.Calvolor.J2xx.Interfaces;

namespace Com.Calvolor.J2xx.Ft4222 {
	//Represents the function necessary to configure as an SPI master
	[Register("com/calvolor/j2xx/ft4222/FT_4222_Spi_Master", DoNotGenerateAcw = true)]
	public class FT_4222_Spi_Master : Java.Lang.Object, ISpiMaster {
		/// <summary>
		/// Shared by all instances; every wrapper calls through its InstanceMethods with a
		/// "name.signature" key, which must match the Java declaration exactly or the method lookup
		/// fails.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers("com/calvolor/j2xx/ft4222/FT_4222_Spi_Master", typeof(FT_4222_Spi_Master));

		/// <summary>
		/// Delegates stay null until their getter is first asked for them, then the same delegate
		/// is reused for every later registration.
		/// </summary>
		static Delegate cb_init_IIIIB;
		static Delegate cb_multiReadWrite_arrayBarrayBIIIarrayI;
		static Delegate cb_reset;
		static Delegate cb_setDrivingStrength_III;
		static Delegate cb_setLines_I;
		static Delegate cb_singleRead_arrayBIarrayIZ;
		static Delegate cb_singleReadWrite_arrayBarrayBIarrayIZ;
		static Delegate cb_singleWrite_arrayBIarrayIZ;

		/// <summary>
		/// JNI handle of the bound Java class, read from the shared peer members rather than looked
		/// up again.
		/// </summary>
		internal static IntPtr class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public override JniPeerMembers JniPeerMembers {
			// Hands the base class the same member cache the wrappers use, so dispatch and lookups
			// agree on one Java class.
			get { return _members; }
		}

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		protected override IntPtr ThresholdClass {
			// Tells the base object which Java class this binding stands for, letting it compare
			// against the runtime type of the instance.
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		protected override Type ThresholdType {
			// Managed type paired with the Java class above; a subclass has a different runtime
			// type, which is how the two can be told apart.
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps a Java instance that already exists; transfer states whether this object takes
		/// over the JNI reference or only borrows it.
		/// </summary>
		protected FT_4222_Spi_Master(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) {
		}

		/// <summary>
		/// Uses DoNotTransfer because native__this is a reference owned by the incoming JNI call,
		/// so the managed wrapper must not release it.
		/// </summary>
		static FT_4222_Spi_Master GetSelf(IntPtr jnienv, IntPtr native__this) {
			return Java.Lang.Object.GetObject<FT_4222_Spi_Master>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
		}

		/// <summary>
		/// Connector named in the Register attribute for init; it builds the delegate once and
		/// returns the cached one afterwards.
		/// </summary>
		static Delegate GetInit_IIIIBHandler() {
			if (cb_init_IIIIB == null)
				cb_init_IIIIB = JNINativeWrapper.CreateDelegate(new _JniMarshal_PPIIIIB_I(n_Init_IIIIB));
			return cb_init_IIIIB;
		}

		/// <summary>
		/// Entry point for calls arriving from Java; the Java byte parameter arrives as sbyte, so
		/// ssoMap keeps its sign as in Java.
		/// </summary>
		static int n_Init_IIIIB(IntPtr jnienv, IntPtr native__this, int ioLine, int clock, int cpol, int cpha, sbyte ssoMap) {
			return GetSelf(jnienv, native__this).Init(ioLine, clock, cpol, cpha, ssoMap);
		}

		/// <summary>
		/// Set to the SPI Master mode
		/// </summary>
		[Register("init", "(IIIIB)I", "GetInit_IIIIBHandler")]
		public virtual unsafe int Init(int ioLine, int clock, int cpol, int cpha, sbyte ssoMap) {
			// Five slots on the stack, filled in the Java parameter order (IIIIB); the fifth slot
			// carries the byte.
			JniArgumentValue* __args = stackalloc JniArgumentValue[5];
			__args[0] = new JniArgumentValue(ioLine);
			__args[1] = new JniArgumentValue(clock);
			__args[2] = new JniArgumentValue(cpol);
			__args[3] = new JniArgumentValue(cpha);
			__args[4] = new JniArgumentValue(ssoMap);
			return _members.InstanceMethods.InvokeVirtualInt32Method("init.(IIIIB)I", this, __args);
		}

		/// <summary>
		/// Connector for multiReadWrite, cached the same way as the other getters.
		/// </summary>
		static Delegate GetMultiReadWrite_arrayBarrayBIIIarrayIHandler() {
			if (cb_multiReadWrite_arrayBarrayBIIIarrayI == null)
				cb_multiReadWrite_arrayBarrayBIIIarrayI = JNINativeWrapper.CreateDelegate(new _JniMarshal_PPLLIIIL_I(n_MultiReadWrite_arrayBarrayBIIIarrayI));
			return cb_multiReadWrite_arrayBarrayBIIIarrayI;
		}

		/// <summary>
		/// Turns the three Java arrays into managed arrays, calls the virtual method, then writes
		/// each managed array back, so values an override stores in readBuffer or sizeOfRead are
		/// seen by the Java caller; a null Java array stays null and is skipped.
		/// </summary>
		static int n_MultiReadWrite_arrayBarrayBIIIarrayI(IntPtr jnienv, IntPtr native__this, IntPtr native_readBuffer, IntPtr native_writeBuffer, int singleWriteBytes, int multiWriteBytes, int multiReadBytes, IntPtr native_sizeOfRead) {
			FT_4222_Spi_Master self = GetSelf(jnienv, native__this);
			byte[] readBuffer = (byte[]) JNIEnv.GetArray(native_readBuffer, JniHandleOwnership.DoNotTransfer, typeof(byte));
			byte[] writeBuffer = (byte[]) JNIEnv.GetArray(native_writeBuffer, JniHandleOwnership.DoNotTransfer, typeof(byte));
			int[] sizeOfRead = (int[]) JNIEnv.GetArray(native_sizeOfRead, JniHandleOwnership.DoNotTransfer, typeof(int));
			int result = self.MultiReadWrite(readBuffer, writeBuffer, singleWriteBytes, multiWriteBytes, multiReadBytes, sizeOfRead);
			if (readBuffer != null)
				JNIEnv.CopyArray(readBuffer, native_readBuffer);
			if (writeBuffer != null)
				JNIEnv.CopyArray(writeBuffer, native_writeBuffer);
			if (sizeOfRead != null)
				JNIEnv.CopyArray(sizeOfRead, native_sizeOfRead);
			return result;
		}

		/// <summary>
		/// Set to the multi read write
		/// </summary>
		[Register("multiReadWrite", "([B[BIII[I)I", "GetMultiReadWrite_arrayBarrayBIIIarrayIHandler")]
		public virtual unsafe int MultiReadWrite(byte[] readBuffer, byte[] writeBuffer, int singleWriteBytes, int multiWriteBytes, int multiReadBytes, int[] sizeOfRead) {
			// Creates Java-side copies of the managed arrays; the Java method sees and writes only
			// these copies until the finally block copies them back.
			IntPtr native_readBuffer = JNIEnv.NewArray(readBuffer);
			IntPtr native_writeBuffer = JNIEnv.NewArray(writeBuffer);
			IntPtr native_sizeOfRead = JNIEnv.NewArray(sizeOfRead);
			// The finally block runs even when the Java call throws, so copy-back and release of
			// the local references still happen.
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue[6];
				__args[0] = new JniArgumentValue(native_readBuffer);
				__args[1] = new JniArgumentValue(native_writeBuffer);
				__args[2] = new JniArgumentValue(singleWriteBytes);
				__args[3] = new JniArgumentValue(multiWriteBytes);
				__args[4] = new JniArgumentValue(multiReadBytes);
				__args[5] = new JniArgumentValue(native_sizeOfRead);
				return _members.InstanceMethods.InvokeVirtualInt32Method("multiReadWrite.([B[BIII[I)I", this, __args);
			} finally {
				if (readBuffer != null) {
					// Copies the Java array back before its local reference is deleted, because
					// the handle is no longer usable after deletion; for example, if Java stores 4
					// in sizeOfRead[0], the caller's sizeOfRead[0] reads 4 afterwards.
					JNIEnv.CopyArray(native_readBuffer, readBuffer);
					JNIEnv.DeleteLocalRef(native_readBuffer);
				}
				if (writeBuffer != null) {
					JNIEnv.CopyArray(native_writeBuffer, writeBuffer);
					JNIEnv.DeleteLocalRef(native_writeBuffer);
				}
				if (sizeOfRead != null) {
					JNIEnv.CopyArray(native_sizeOfRead, sizeOfRead);
					JNIEnv.DeleteLocalRef(native_sizeOfRead);
				}
				// Keeps the managed arrays reachable until the copy-back is done, so the GC cannot
				// collect them during the native call.
				GC.KeepAlive(readBuffer);
				GC.KeepAlive(writeBuffer);
				GC.KeepAlive(sizeOfRead);
			}
		}

		/// <summary>
		/// Connector for reset, built on first use and cached.
		/// </summary>
		static Delegate GetResetHandler() {
			if (cb_reset == null)
				cb_reset = JNINativeWrapper.CreateDelegate(new _JniMarshal_PP_I(n_Reset));
			return cb_reset;
		}

		/// <summary>
		/// Callback for Java calls to reset; it only resolves the peer and forwards.
		/// </summary>
		static int n_Reset(IntPtr jnienv, IntPtr native__this) {
			return GetSelf(jnienv, native__this).Reset();
		}

		/// <summary>
		/// Reset the device
		/// </summary>
		[Register("reset", "()I", "GetResetHandler")]
		public virtual unsafe int Reset() {
			// reset takes no arguments, so null is passed in place of an argument buffer.
			return _members.InstanceMethods.InvokeVirtualInt32Method("reset.()I", this, null);
		}

		/// <summary>
		/// Connector for setDrivingStrength, cached after the first call.
		/// </summary>
		static Delegate GetSetDrivingStrength_IIIHandler() {
			if (cb_setDrivingStrength_III == null)
				cb_setDrivingStrength_III = JNINativeWrapper.CreateDelegate(new _JniMarshal_PPIII_I(n_SetDrivingStrength_III));
			return cb_setDrivingStrength_III;
		}

		/// <summary>
		/// Passes the three strengths through unchanged and in order; the callback checks no
		/// ranges, so valid values are whatever the Java side accepts.
		/// </summary>
		static int n_SetDrivingStrength_III(IntPtr jnienv, IntPtr native__this, int clkStrength, int ioStrength, int ssoStregth) {
			return GetSelf(jnienv, native__this).SetDrivingStrength(clkStrength, ioStrength, ssoStregth);
		}

		/// <summary>
		/// Set the up the device driving strength
		/// </summary>
		[Register("setDrivingStrength", "(III)I", "GetSetDrivingStrength_IIIHandler")]
		public virtual unsafe int SetDrivingStrength(int clkStrength, int ioStrength, int ssoStregth) {
			// Three int slots in signature order (III): clock, IO, then slave-select strength.
			JniArgumentValue* __args = stackalloc JniArgumentValue[3];
			__args[0] = new JniArgumentValue(clkStrength);
			__args[1] = new JniArgumentValue(ioStrength);
			__args[2] = new JniArgumentValue(ssoStregth);
			return _members.InstanceMethods.InvokeVirtualInt32Method("setDrivingStrength.(III)I", this, __args);
		}

		/// <summary>
		/// Connector for setLines, cached after the first call.
		/// </summary>
		static Delegate GetSetLines_IHandler() {
			if (cb_setLines_I == null)
				cb_setLines_I = JNINativeWrapper.CreateDelegate(new _JniMarshal_PPI_I(n_SetLines_I));
			return cb_setLines_I;
		}

		/// <summary>
		/// Forwards spiMode unchanged; its allowed values are set by the Java side, not by this
		/// callback.
		/// </summary>
		static int n_SetLines_I(IntPtr jnienv, IntPtr native__this, int spiMode) {
			return GetSelf(jnienv, native__this).SetLines(spiMode);
		}

		/// <summary>
		/// Set the up the lines as single/dual/quad
		/// </summary>
		[Register("setLines", "(I)I", "GetSetLines_IHandler")]
		public virtual unsafe int SetLines(int spiMode) {
			JniArgumentValue* __args = stackalloc JniArgumentValue[1];
			__args[0] = new JniArgumentValue(spiMode);
			return _members.InstanceMethods.InvokeVirtualInt32Method("setLines.(I)I", this, __args);
		}

		/// <summary>
		/// Connector for singleRead, cached after the first call.
		/// </summary>
		static Delegate GetSingleRead_arrayBIarrayIZHandler() {
			if (cb_singleRead_arrayBIarrayIZ == null)
				cb_singleRead_arrayBIarrayIZ = JNINativeWrapper.CreateDelegate(new _JniMarshal_PPLILZ_I(n_SingleRead_arrayBIarrayIZ));
			return cb_singleRead_arrayBIarrayIZ;
		}

		/// <summary>
		/// Reads both Java arrays into managed copies, calls the virtual read, then writes
		/// readBuffer and sizeOfRead back so data filled in by an override returns to Java.
		/// </summary>
		static int n_SingleRead_arrayBIarrayIZ(IntPtr jnienv, IntPtr native__this, IntPtr native_readBuffer, int sizeToTransfer, IntPtr native_sizeOfRead, bool isEndTransaction) {
			FT_4222_Spi_Master self = GetSelf(jnienv, native__this);
			byte[] readBuffer = (byte[]) JNIEnv.GetArray(native_readBuffer, JniHandleOwnership.DoNotTransfer, typeof(byte));
			int[] sizeOfRead = (int[]) JNIEnv.GetArray(native_sizeOfRead, JniHandleOwnership.DoNotTransfer, typeof(int));
			int result = self.SingleRead(readBuffer, sizeToTransfer, sizeOfRead, isEndTransaction);
			if (readBuffer != null)
				JNIEnv.CopyArray(readBuffer, native_readBuffer);
			if (sizeOfRead != null)
				JNIEnv.CopyArray(sizeOfRead, native_sizeOfRead);
			return result;
		}

		/// <summary>
		/// This perform a single SPI read command
		/// </summary>
		[Register("singleRead", "([BI[IZ)I", "GetSingleRead_arrayBIarrayIZHandler")]
		public virtual unsafe int SingleRead(byte[] readBuffer, int sizeToTransfer, int[] sizeOfRead, bool isEndTransaction) {
			// Copies readBuffer to Java before the call even though Java fills it, so the Java
			// array has the same length as the caller's buffer.
			IntPtr native_readBuffer = JNIEnv.NewArray(readBuffer);
			IntPtr native_sizeOfRead = JNIEnv.NewArray(sizeOfRead);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue[4];
				__args[0] = new JniArgumentValue(native_readBuffer);
				__args[1] = new JniArgumentValue(sizeToTransfer);
				__args[2] = new JniArgumentValue(native_sizeOfRead);
				// The bool goes as the JNI boolean in the last slot, matching Z at the end of
				// ([BI[IZ)I.
				__args[3] = new JniArgumentValue(isEndTransaction);
				return _members.InstanceMethods.InvokeVirtualInt32Method("singleRead.([BI[IZ)I", this, __args);
			} finally {
				if (readBuffer != null) {
					JNIEnv.CopyArray(native_readBuffer, readBuffer);
					JNIEnv.DeleteLocalRef(native_readBuffer);
				}
				if (sizeOfRead != null) {
					JNIEnv.CopyArray(native_sizeOfRead, sizeOfRead);
					JNIEnv.DeleteLocalRef(native_sizeOfRead);
				}
				GC.KeepAlive(readBuffer);
				GC.KeepAlive(sizeOfRead);
			}
		}

		/// <summary>
		/// Connector for singleReadWrite, cached after the first call.
		/// </summary>
		static Delegate GetSingleReadWrite_arrayBarrayBIarrayIZHandler() {
			if (cb_singleReadWrite_arrayBarrayBIarrayIZ == null)
				cb_singleReadWrite_arrayBarrayBIarrayIZ = JNINativeWrapper.CreateDelegate(new _JniMarshal_PPLLILZ_I(n_SingleReadWrite_arrayBarrayBIarrayIZ));
			return cb_singleReadWrite_arrayBarrayBIarrayIZ;
		}

		/// <summary>
		/// Same copy-in, call, copy-back pattern for two byte arrays and the transferred-size
		/// array; each array is copied back only when it is not null.
		/// </summary>
		static int n_SingleReadWrite_arrayBarrayBIarrayIZ(IntPtr jnienv, IntPtr native__this, IntPtr native_readBuffer, IntPtr native_writeBuffer, int sizeToTransfer, IntPtr native_sizeTransferred, bool isEndTransaction) {
			FT_4222_Spi_Master self = GetSelf(jnienv, native__this);
			byte[] readBuffer = (byte[]) JNIEnv.GetArray(native_readBuffer, JniHandleOwnership.DoNotTransfer, typeof(byte));
			byte[] writeBuffer = (byte[]) JNIEnv.GetArray(native_writeBuffer, JniHandleOwnership.DoNotTransfer, typeof(byte));
			int[] sizeTransferred = (int[]) JNIEnv.GetArray(native_sizeTransferred, JniHandleOwnership.DoNotTransfer, typeof(int));
			int result = self.SingleReadWrite(readBuffer, writeBuffer, sizeToTransfer, sizeTransferred, isEndTransaction);
			if (readBuffer != null)
				JNIEnv.CopyArray(readBuffer, native_readBuffer);
			if (writeBuffer != null)
				JNIEnv.CopyArray(writeBuffer, native_writeBuffer);
			if (sizeTransferred != null)
				JNIEnv.CopyArray(sizeTransferred, native_sizeTransferred);
			return result;
		}

		/// <summary>
		/// This perform a single SPI read write command
		/// </summary>
		[Register("singleReadWrite", "([B[BI[IZ)I", "GetSingleReadWrite_arrayBarrayBIarrayIZHandler")]
		public virtual unsafe int SingleReadWrite(byte[] readBuffer, byte[] writeBuffer, int sizeToTransfer, int[] sizeTransferred, bool isEndTransaction) {
			// Each of the three arrays gets its own Java copy; the send and receive buffers stay
			// separate arrays.
			IntPtr native_readBuffer = JNIEnv.NewArray(readBuffer);
			IntPtr native_writeBuffer = JNIEnv.NewArray(writeBuffer);
			IntPtr native_sizeTransferred = JNIEnv.NewArray(sizeTransferred);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue[5];
				__args[0] = new JniArgumentValue(native_readBuffer);
				__args[1] = new JniArgumentValue(native_writeBuffer);
				__args[2] = new JniArgumentValue(sizeToTransfer);
				__args[3] = new JniArgumentValue(native_sizeTransferred);
				__args[4] = new JniArgumentValue(isEndTransaction);
				// The result is captured before the finally block runs, so copying back and
				// releasing references never changes the returned value.
				return _members.InstanceMethods.InvokeVirtualInt32Method("singleReadWrite.([B[BI[IZ)I", this, __args);
			} finally {
				// readBuffer is copied back to receive the bytes read in, and sizeTransferred
				// below is copied back to receive the count Java reports.
				if (readBuffer != null) {
					JNIEnv.CopyArray(native_readBuffer, readBuffer);
					JNIEnv.DeleteLocalRef(native_readBuffer);
				}
				if (writeBuffer != null) {
					JNIEnv.CopyArray(native_writeBuffer, writeBuffer);
					JNIEnv.DeleteLocalRef(native_writeBuffer);
				}
				if (sizeTransferred != null) {
					JNIEnv.CopyArray(native_sizeTransferred, sizeTransferred);
					JNIEnv.DeleteLocalRef(native_sizeTransferred);
				}
				GC.KeepAlive(readBuffer);
				GC.KeepAlive(writeBuffer);
				GC.KeepAlive(sizeTransferred);
			}
		}

		/// <summary>
		/// Connector for singleWrite, cached after the first call.
		/// </summary>
		static Delegate GetSingleWrite_arrayBIarrayIZHandler() {
			if (cb_singleWrite_arrayBIarrayIZ == null)
				cb_singleWrite_arrayBIarrayIZ = JNINativeWrapper.CreateDelegate(new _JniMarshal_PPLILZ_I(n_SingleWrite_arrayBIarrayIZ));
			return cb_singleWrite_arrayBIarrayIZ;
		}

		/// <summary>
		/// Same pattern for a write; writeBuffer is still copied back after the call, so changes an
		/// override makes to it reach the Java caller.
		/// </summary>
		static int n_SingleWrite_arrayBIarrayIZ(IntPtr jnienv, IntPtr native__this, IntPtr native_writeBuffer, int sizeToTransfer, IntPtr native_sizeTransferred, bool isEndTransaction) {
			FT_4222_Spi_Master self = GetSelf(jnienv, native__this);
			byte[] writeBuffer = (byte[]) JNIEnv.GetArray(native_writeBuffer, JniHandleOwnership.DoNotTransfer, typeof(byte));
			int[] sizeTransferred = (int[]) JNIEnv.GetArray(native_sizeTransferred, JniHandleOwnership.DoNotTransfer, typeof(int));
			int result = self.SingleWrite(writeBuffer, sizeToTransfer, sizeTransferred, isEndTransaction);
			if (writeBuffer != null)
				JNIEnv.CopyArray(writeBuffer, native_writeBuffer);
			if (sizeTransferred != null)
				JNIEnv.CopyArray(sizeTransferred, native_sizeTransferred);
			return result;
		}

		/// <summary>
		/// This perform a single SPI write command
		/// </summary>
		[Register("singleWrite", "([BI[IZ)I", "GetSingleWrite_arrayBIarrayIZHandler")]
		public virtual unsafe int SingleWrite(byte[] writeBuffer, int sizeToTransfer, int[] sizeTransferred, bool isEndTransaction) {
			// The write buffer and the one-slot-style size array are copied into new Java arrays
			// before the call.
			IntPtr native_writeBuffer = JNIEnv.NewArray(writeBuffer);
			IntPtr native_sizeTransferred = JNIEnv.NewArray(sizeTransferred);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue[4];
				__args[0] = new JniArgumentValue(native_writeBuffer);
				__args[1] = new JniArgumentValue(sizeToTransfer);
				__args[2] = new JniArgumentValue(native_sizeTransferred);
				__args[3] = new JniArgumentValue(isEndTransaction);
				return _members.InstanceMethods.InvokeVirtualInt32Method("singleWrite.([BI[IZ)I", this, __args);
			} finally {
				// Copy-back order matches the other methods: copy the contents first, then delete
				// the local reference.
				if (writeBuffer != null) {
					JNIEnv.CopyArray(native_writeBuffer, writeBuffer);
					JNIEnv.DeleteLocalRef(native_writeBuffer);
				}
				if (sizeTransferred != null) {
					JNIEnv.CopyArray(native_sizeTransferred, sizeTransferred);
					JNIEnv.DeleteLocalRef(native_sizeTransferred);
				}
				// Both managed arrays stay reachable until every copy-back has finished.
				GC.KeepAlive(writeBuffer);
				GC.KeepAlive(sizeTransferred);
			}
		}
	}
}
