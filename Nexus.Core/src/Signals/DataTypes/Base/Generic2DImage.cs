/*
 * Empty marker base classes that limit which value types each signal dimension accepts.
 */
namespace Nexus.Core.Signals.DataTypes.Base
{
    public class Signal1DType
    {
    }
    public class Signal2DType
    {
    }
    public class Signal3DType
    {
    }
}    
