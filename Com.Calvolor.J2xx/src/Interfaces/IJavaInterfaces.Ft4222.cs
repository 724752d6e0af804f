/*
 * Declares managed interfaces registered against the Java interfaces Gpio, I2cMaster, I2cSlave,
 * SpiMaster and SpiSlave, plus SpiSlaveListener in a second namespace. Each interface's Register
 * attribute binds it to a Java interface name and names an invoker type, which is used when a Java
 * object is handed to C# as that interface. Each method's Register attribute gives the Java method
 * name, its JNI signature, and a handler method with the assembly-qualified type that supplies the
 * callback delegate. Parameters are named p0, p1 and onward in the order of the JNI signature.
 */
using System;
using Android.Runtime;
using Java.Lang;
using Java.Util;
using Com.Calvolor.J2xx.Interfaces;

namespace Com.Calvolor.J2xx.Interfaces
{
    [Register("com/calvolor/j2xx/interfaces/Gpio", "", "Com.Calvolor.J2xx.Interfaces.IGpioInvoker")]
    public interface IGpio : IJavaObject, IDisposable, Java.Interop.IJavaPeerable
    {

        [Register("getInterruptStatus", "([Z)I", "GetGetInterruptStatus_arrayZHandler:Com.Calvolor.J2xx.Interfaces.IGpioInvoker, CALVOLOR")]
        int GetInterruptStatus(bool[]? p0);

        [Register("init", "([I)I", "GetInit_arrayIHandler:Com.Calvolor.J2xx.Interfaces.IGpioInvoker, CALVOLOR")]
        int Init(int[]? p0);

        [Register("read", "(I[Z)I", "GetRead_IarrayZHandler:Com.Calvolor.J2xx.Interfaces.IGpioInvoker, CALVOLOR")]
        int Read(int p0, bool[]? p1);

        [Register("write", "(IZ)I", "GetWrite_IZHandler:Com.Calvolor.J2xx.Interfaces.IGpioInvoker, CALVOLOR")]
        int Write(int p0, bool p1);
    }
    [Register("com/calvolor/j2xx/interfaces/I2cMaster", "", "Com.Calvolor.J2xx.Interfaces.II2cMasterInvoker")]
    public interface II2cMaster : IJavaObject, IDisposable, Java.Interop.IJavaPeerable
    {

        [Register("getStatus", "(I[B)I", "GetGetStatus_IarrayBHandler:Com.Calvolor.J2xx.Interfaces.II2cMasterInvoker, CALVOLOR")]
        int GetStatus(int p0, byte[]? p1);

        [Register("init", "(I)I", "GetInit_IHandler:Com.Calvolor.J2xx.Interfaces.II2cMasterInvoker, CALVOLOR")]
        int Init(int p0);

        [Register("read", "(I[BI[I)I", "GetRead_IarrayBIarrayIHandler:Com.Calvolor.J2xx.Interfaces.II2cMasterInvoker, CALVOLOR")]
        int Read(int p0, byte[]? p1, int p2, int[]? p3);

        [Register("readEx", "(II[BI[I)I", "GetReadEx_IIarrayBIarrayIHandler:Com.Calvolor.J2xx.Interfaces.II2cMasterInvoker, CALVOLOR")]
        int ReadEx(int p0, int p1, byte[]? p2, int p3, int[]? p4);

        [Register("reset", "()I", "GetResetHandler:Com.Calvolor.J2xx.Interfaces.II2cMasterInvoker, CALVOLOR")]
        int Reset();

        [Register("write", "(I[BI[I)I", "GetWrite_IarrayBIarrayIHandler:Com.Calvolor.J2xx.Interfaces.II2cMasterInvoker, CALVOLOR")]
        int Write(int p0, byte[]? p1, int p2, int[]? p3);

        [Register("writeEx", "(II[BI[I)I", "GetWriteEx_IIarrayBIarrayIHandler:Com.Calvolor.J2xx.Interfaces.II2cMasterInvoker, CALVOLOR")]
        int WriteEx(int p0, int p1, byte[]? p2, int p3, int[]? p4);
    }
    /// <summary>
    /// Has the same init, reset, read and write shapes as ISpiSlave, plus an address getter that
    /// takes an int array and a setter that takes a plain int.
    /// </summary>
    [Register("com/calvolor/j2xx/interfaces/I2cSlave", "", "Com.Calvolor.J2xx.Interfaces.II2cSlaveInvoker")]
    public interface II2cSlave : IJavaObject, IDisposable, Java.Interop.IJavaPeerable
    {

        [Register("getAddress", "([I)I", "GetGetAddress_arrayIHandler:Com.Calvolor.J2xx.Interfaces.II2cSlaveInvoker, CALVOLOR")]
        int GetAddress(int[]? p0);

        [Register("init", "()I", "GetInitHandler:Com.Calvolor.J2xx.Interfaces.II2cSlaveInvoker, CALVOLOR")]
        int Init();

        [Register("read", "([BI[I)I", "GetRead_arrayBIarrayIHandler:Com.Calvolor.J2xx.Interfaces.II2cSlaveInvoker, CALVOLOR")]
        int Read(byte[]? p0, int p1, int[]? p2);

        [Register("reset", "()I", "GetResetHandler:Com.Calvolor.J2xx.Interfaces.II2cSlaveInvoker, CALVOLOR")]
        int Reset();

        [Register("setAddress", "(I)I", "GetSetAddress_IHandler:Com.Calvolor.J2xx.Interfaces.II2cSlaveInvoker, CALVOLOR")]
        int SetAddress(int p0);

        [Register("write", "([BI[I)I", "GetWrite_arrayBIarrayIHandler:Com.Calvolor.J2xx.Interfaces.II2cSlaveInvoker, CALVOLOR")]
        int Write(byte[]? p0, int p1, int[]? p2);
    }
    [Register("com/calvolor/j2xx/interfaces/SpiMaster", "", "Com.Calvolor.J2xx.Interfaces.ISpiMasterInvoker")]
    public interface ISpiMaster : IJavaObject, IDisposable, Java.Interop.IJavaPeerable
    {

        [Register("init", "(IIIIB)I", "GetInit_IIIIBHandler:Com.Calvolor.J2xx.Interfaces.ISpiMasterInvoker, CALVOLOR")]
        int Init(int p0, int p1, int p2, int p3, sbyte p4);

        /// <summary>
        /// ([B[BIII[I)I: two byte arrays, three ints, then an int array.
        /// </summary>
        [Register("multiReadWrite", "([B[BIII[I)I", "GetMultiReadWrite_arrayBarrayBIIIarrayIHandler:Com.Calvolor.J2xx.Interfaces.ISpiMasterInvoker, CALVOLOR")]
        int MultiReadWrite(byte[]? p0, byte[]? p1, int p2, int p3, int p4, int[]? p5);

        [Register("reset", "()I", "GetResetHandler:Com.Calvolor.J2xx.Interfaces.ISpiMasterInvoker, CALVOLOR")]
        int Reset();

        [Register("setLines", "(I)I", "GetSetLines_IHandler:Com.Calvolor.J2xx.Interfaces.ISpiMasterInvoker, CALVOLOR")]
        int SetLines(int p0);

        /// <summary>
        /// The trailing Z is a boolean passed after the int array. singleWrite and singleReadWrite
        /// end the same way.
        /// </summary>
        [Register("singleRead", "([BI[IZ)I", "GetSingleRead_arrayBIarrayIZHandler:Com.Calvolor.J2xx.Interfaces.ISpiMasterInvoker, CALVOLOR")]
        int SingleRead(byte[]? p0, int p1, int[]? p2, bool p3);

        [Register("singleReadWrite", "([B[BI[IZ)I", "GetSingleReadWrite_arrayBarrayBIarrayIZHandler:Com.Calvolor.J2xx.Interfaces.ISpiMasterInvoker, CALVOLOR")]
        int SingleReadWrite(byte[]? p0, byte[]? p1, int p2, int[]? p3, bool p4);

        [Register("singleWrite", "([BI[IZ)I", "GetSingleWrite_arrayBIarrayIZHandler:Com.Calvolor.J2xx.Interfaces.ISpiMasterInvoker, CALVOLOR")]
        int SingleWrite(byte[]? p0, int p1, int[]? p2, bool p3);
    }
    /// <summary>
    /// FT_4222_Spi_Slave implements this interface with matching handler names. It also adds
    /// setDrivingStrength and setRxQuickResponse, which this interface does not declare.
    /// </summary>
    [Register("com/calvolor/j2xx/interfaces/SpiSlave", "", "Com.Calvolor.J2xx.Interfaces.ISpiSlaveInvoker")]
    public interface ISpiSlave : IJavaObject, IDisposable, Java.Interop.IJavaPeerable
    {

        [Register("getRxStatus", "([I)I", "GetGetRxStatus_arrayIHandler:Com.Calvolor.J2xx.Interfaces.ISpiSlaveInvoker, CALVOLOR")]
        int GetRxStatus(int[]? p0);

        [Register("init", "()I", "GetInitHandler:Com.Calvolor.J2xx.Interfaces.ISpiSlaveInvoker, CALVOLOR")]
        int Init();

        [Register("read", "([BI[I)I", "GetRead_arrayBIarrayIHandler:Com.Calvolor.J2xx.Interfaces.ISpiSlaveInvoker, CALVOLOR")]
        int Read(byte[]? p0, int p1, int[]? p2);

        [Register("reset", "()I", "GetResetHandler:Com.Calvolor.J2xx.Interfaces.ISpiSlaveInvoker, CALVOLOR")]
        int Reset();

        [Register("setMode", "(II)I", "GetSetMode_IIHandler:Com.Calvolor.J2xx.Interfaces.ISpiSlaveInvoker, CALVOLOR")]
        int SetMode(int p0, int p1);

        [Register("write", "([BI[I)I", "GetWrite_arrayBIarrayIHandler:Com.Calvolor.J2xx.Interfaces.ISpiSlaveInvoker, CALVOLOR")]
        int Write(byte[]? p0, int p1, int[]? p2);
    }
}

namespace Com.Calvolor.J2xx.Protocol
{
    [Register("com/calvolor/j2xx/protocol/SpiSlaveListener", "", "Com.Calvolor.J2xx.Protocol.ISpiSlaveListenerInvoker")]
    public interface ISpiSlaveListener : IJavaObject, IDisposable, Java.Interop.IJavaPeerable
    {

        /// <summary>
        /// The L...; signature takes one Java object of the event class and returns a Java boolean,
        /// mapped to bool.
        /// </summary>
        [Register("OnDataReceived", "(Lcom/calvolor/j2xx/protocol/SpiSlaveResponseEvent;)Z", "GetOnDataReceived_Lcom_calvolor_j2xx_protocol_SpiSlaveResponseEvent_Handler:Com.Calvolor.J2xx.Protocol.ISpiSlaveListenerInvoker, CALVOLOR")]
        bool OnDataReceived(Com.Calvolor.J2xx.Protocol.SpiSlaveResponseEvent? p0);
    }
}
