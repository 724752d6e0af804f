/*
 * Engine versions with values 2 and 3; zero stands for Undefined.
 */
namespace Nexus.Core.Scripts.Shared.enums;

public enum PythonEngineVersion
{
    Undefined = 0,
    Version2 = 2,
    Version3 = 3
}
