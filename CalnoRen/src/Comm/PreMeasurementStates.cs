/*
 * Stages take the distinct bits 1, 2, 4 and 8, with None as 0, but the enum has no [Flags]
 * attribute.
 */
namespace CalnoRen.Comm
{
	public enum PreMeasurementStates
	{
		None = 0,
		Depositing = 0x1,
		Conditioning = 0x2,
		VsOCP = 0x04,
		Equilibrating = 0x08,
	}
}
