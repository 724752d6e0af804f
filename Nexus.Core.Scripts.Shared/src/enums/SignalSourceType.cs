/*
 * Values for ScriptInputSignalDescription.SignalSource, which its Equals compares; numbering
 * starts at 1.
 */
namespace Nexus.Core.Scripts.Shared.enums;

public enum SignalSourceType
{
   Signal = 1,
   ScriptOutput = 2
}
