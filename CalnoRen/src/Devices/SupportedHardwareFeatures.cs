using System;

namespace CalnoRen.Devices
{

	public interface IFrequencyDependentMaxISAmplitudeCurrent
	{
		/// <summary>
		/// Largest galvanostatic EIS amplitude, as RMS current, allowed at the given frequency.
		/// </summary>
		float GetMaxGEISAmplitudeiRMSAtFrequency(float frequency);
	}

	public interface IFrequencyDependentMaxISAmplitudePotential
	{
		/// <summary>
		/// Calculate the maximum EIS amplitude (Erms) within the hardware limits at a given frequency
		/// </summary>
		float GetMaxEISAmplitudeERMSAtFrequency(float frequency);
	}


	#region hibernation
	/// <summary>
	/// Bit flags; a device can support several wake triggers at once.
	/// </summary>
	[Flags]
	public enum WakeOnTriggers
	{
		None = 0x00,
		Communication = 0x01,
		GPIO = 0x02,
		Timer = 0x04,
		DoubleTap = 0x08,
	}

	public interface IHibernationCapabilities
	{
		WakeOnTriggers SupportedWakeOnTriggers { get; }
	}
	#endregion

}
