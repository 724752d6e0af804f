using System;

namespace CalnoRen
{
    /// <summary>
    /// Describes the variable names that can be used in procedure generation depending on the capabilities of the device.
    /// </summary>
    public class MethodScriptParameters
    {
        /// <summary>
        /// Gets the device capability object
        /// </summary>
        private readonly Devices.MethodScriptDeviceCapabilities capabilities;

        /// <summary>
        /// Initialize an instance of MethodScriptParameters.
        /// </summary>
        /// <param name="capabilities">The capability object of the device to generate the method for.</param>
        public MethodScriptParameters(Devices.MethodScriptDeviceCapabilities capabilities)
        {
            // The capabilities object may be null; every name property then falls back to the
            // descriptive names, because SupportsExplicitVariableNames defaults to true.
            this.capabilities = capabilities;
        }

        /// <summary>
        /// Whether the device supports declaring variable names explicitly.
        /// </summary>
        protected bool SupportsExplicitVariableNames => capabilities?.SupportsExplicitVariableNames ?? true;

        /// <summary>
        /// With descriptive names, CurrentVariable and PotentialVariable become the shorter "cur"
        /// and "pot". These full words are used only when the device does not support explicit
        /// names.
        /// </summary>
        private readonly string currentVariable = "current";
        /// <summary>
        /// Legacy names for VsOCPVariables. This array instance is returned as is, so a caller that
        /// changes an element changes it for every later call on this object. The descriptive
        /// branch builds a new array on each call instead.
        /// </summary>
        private readonly string[] _vsOCPVariables = new string[] { "cacp", "ccap", "cap" };
        private readonly string potentialVariable = "potential";

        /// <summary>
        /// Variable representing the measured current.
        /// </summary>
        public string CurrentVariable => SupportsExplicitVariableNames ? "cur" : currentVariable;

        /// <summary>
        /// Variable representing the AC current.
        /// </summary>
        public string ACCurrentVariable => "cellacimcurr";

        /// <summary>
        /// Variable representing the DC current.
        /// </summary>
        public string DCCurrentVariable => "cellachdcimcurr";

        /// <summary>
        /// Variable representing the current applied or measured potential.
        /// </summary>
        public string PotentialVariable => SupportsExplicitVariableNames ? "pot" : potentialVariable;

        /// <summary>
        /// Variable representing the AC potential.
        /// </summary>
        public string ACPotentialVariable => "cellacimpot";

        /// <summary>
        /// Variable representing the DC potential.
        /// </summary>
        public string DCPotentialVariable => "celldcimpot";

        /// <summary>
        /// Variable representing the ac variable that is returned with the current and potential in NPV measurements.
        /// </summary>
        public string ACAdditionalVariable => "aux";

        /// <summary>
        /// Variable representing the dc variable that is returned with the current and potential in the IVSweep.
        /// </summary>
        public string DCAdditionalVariable => "test";

        /// <summary>
        /// Gets the time variable.
        /// </summary>
        public string TimeVariable => SupportsExplicitVariableNames ? "time" : "t";

        /// <summary>
        /// With legacy names, the loop indices are "i" and "j" (Index2Variable). Nested loops must
        /// use the two different properties to avoid sharing a counter.
        /// </summary>
        private readonly string indexVariable = "i";
        /// <summary>
        /// Variable representing the index of the for loop.
        /// </summary>
        public string IndexVariable => SupportsExplicitVariableNames ? "index" : indexVariable;

        private readonly string extraVariable = "aux1";
        /// <summary>
        /// Gets an extra variable.
        /// </summary>
        public string ExtraVariable => SupportsExplicitVariableNames ? "ch1_pot" : extraVariable;

        /// <summary>
        /// The legacy name aux2 is shared by ExtraVariable2, REPotentialVariable and
        /// WECurrentVariable. With descriptive names, REPotentialVariable is "ch1_pot" instead, the
        /// same as ExtraVariable. Which names collide therefore depends on the capability.
        /// </summary>
        private readonly string extraVariable2 = "aux2";
        /// <summary>
        /// Gets an extra variable.
        /// </summary>
        public string ExtraVariable2 => SupportsExplicitVariableNames ? "ch2_pot" : extraVariable2;

        /// <summary>
        /// The legacy name aux3 is shared by ExtraVariable3, SEvsSE2PotentialVariable and
        /// REvsSE2PotentialVariable. A script that reads more than one of them at once gets a
        /// single variable on older firmware.
        /// </summary>
        private readonly string extraVariable3 = "aux3";
        /// <summary>
        /// Gets an extra variable.
        /// </summary>
        public string ExtraVariable3 => SupportsExplicitVariableNames ? "ch3_pot" : extraVariable3;

        private readonly string extraVariable4 = "aux4";
        /// <summary>
        /// Gets an extra variable.
        /// </summary>
        public string ExtraVariable4 => SupportsExplicitVariableNames ? "ch4_pot" : extraVariable4;

        /// <summary>
        /// The Reference Electrode Potential variable.
        /// </summary>
        public string REPotentialVariable => SupportsExplicitVariableNames ? "ch1_pot" : extraVariable2;

        /// <summary>
        /// The Working Electrode Current variable.
        /// </summary>
        public string WECurrentVariable => SupportsExplicitVariableNames ? "ch1_cur" : extraVariable2;

        /// <summary>
        /// The Secondary Electrode Potential variable.
        /// </summary>
        public string SEvsSE2PotentialVariable => SupportsExplicitVariableNames ? "ch3_pot" : extraVariable3;

        /// <summary>
        /// The Reference Electrode vs Secondary Electrode Potential variable.
        /// </summary>
        public string REvsSE2PotentialVariable => SupportsExplicitVariableNames ? "ch2_pot" : extraVariable3;

        /// <summary>
        /// With descriptive names, the impedance parts are "pot_yr" and "pot_yi".
        /// RealImpedanceVariable2 and ImaginaryImpedanceVariable2 keep a "ch21_" prefixed form of
        /// these for both capabilities.
        /// </summary>
        private readonly string realImpedanceVariable = "cellrez";
        /// <summary>
        /// Variable representing the Real impedance in FRA measurements.
        /// </summary>
        public string RealImpedanceVariable => SupportsExplicitVariableNames ? "pot_yr" : realImpedanceVariable;

        private readonly string imaginaryImpedanceVariable = "cellimz";
        /// <summary>
        /// Variable representing the imaginary impedance in FRA measurements.
        /// </summary>
        public string ImaginaryImpedanceVariable => SupportsExplicitVariableNames ? "pot_yi" : imaginaryImpedanceVariable;

        /// <summary>
        /// Gets the real impedance variable of the second complementary channel of the EIS MUX8R2 mux.
        /// </summary>
        public string RealImpedanceVariable2 => "ch21_pot_yr";

        /// <summary>
        /// Gets the imaginary impedance variable of the second complementary channel of the EIS MUX8R2 mux.
        /// </summary>
        public string ImaginaryImpedanceVariable2 => "ch21_pot_yi";

        private readonly string frequencyVariable = "respfrequency";
        /// <summary>
        /// Variable representing the frequency in FRA measurements.
        /// </summary>
        public string FrequencyVariable => SupportsExplicitVariableNames ? "freq" : frequencyVariable;

        /// <summary>
        /// With descriptive names, AuxiliaryVariable returns "aux", the same string as
        /// ACAdditionalVariable, which is fixed for both capabilities.
        /// </summary>
        private readonly string auxiliaryVariable = "cellauxv";
        /// <summary>
        /// Variable representing auxiliary variable in PSTrace.
        /// </summary>
        public string AuxiliaryVariable => SupportsExplicitVariableNames ? "aux" : auxiliaryVariable;

        /// <summary>
        /// With descriptive names, BipotCurrentVarialble returns "ch3_cur". The misspelt member
        /// name is part of the public surface, so renaming it changes callers.
        /// </summary>
        private readonly string bipotCurrentVarialble = "wesecvsephcurr";
        /// <summary>
        /// Variable representing the current through the secondary electrode in external bipotentiostat mode.
        /// </summary>
        public string BipotCurrentVarialble => SupportsExplicitVariableNames ? "ch3_cur" : bipotCurrentVarialble;

        /// <summary>
        /// With descriptive names, CEPotentialVariable returns "ch2_pot", the same string as
        /// ExtraVariable2, REvsSE2PotentialVariable and the first entry of VsOCPVariables.
        /// </summary>
        private readonly string cepotentialVariable = "ceref0vsefphpot";
        /// <summary>
        /// Variable representing the potential between the counter and reference electrode vs secondary ground in external bipotentiostat mode.
        /// </summary>
        public string CEPotentialVariable => SupportsExplicitVariableNames ? "ch2_pot" : cepotentialVariable;

        /// <summary>
        /// Gets the open circuit potential between the working and secondary electrode vs secondary ground in external bipotentiostat mode.
        /// </summary>
        public string OCPPotentialVariable => SupportsExplicitVariableNames ? "ch3_pot" : "wesecvsephocirpot";

        /// <summary>
        /// Variables representing the potential between the reference and working electrodes and the current through the working electrode in external bipotentiostat mode.
        /// </summary>
        public string[] VsOCPVariables => SupportsExplicitVariableNames ? new string[] { "ch2_pot", "ch1_cur", "ch1_pot" } : _vsOCPVariables;

        /// <summary>
        /// The SWV forward and reverse components become "cur_forw" and "cur_rev" with descriptive
        /// names. They stay distinct from CurrentVariable in both modes.
        /// </summary>
        private readonly string forwardCurrentVariable = "cellforwcurrent";
        /// <summary>
        /// Variable representing the forward current component in SWV.
        /// </summary>
        public string ForwardCurrentVariable => SupportsExplicitVariableNames ? "cur_forw" : forwardCurrentVariable;

        private readonly string reverseCurrentVariable = "cellrevcurrent";
        /// <summary>
        /// Variable representing the reverse current component in SWV.
        /// </summary>
        public string ReverseCurrentVariable => SupportsExplicitVariableNames ? "cur_rev" : reverseCurrentVariable;

        /// <summary>
        /// With descriptive names, the potential and current arrays become "pot_array" and
        /// "cur_array". These legacy array names are mixed case, unlike the other legacy names.
        /// </summary>
        private readonly string potentialArray = "Et";
        /// <summary>
        /// Variable where applied potentials are stored in.
        /// </summary>
        public string PotentialArray => SupportsExplicitVariableNames ? "pot_array" : potentialArray;

        private readonly string currentArray = "Idc";
        /// <summary>
        /// Variable where measured currents are stored in.
        /// </summary>
        public string CurrentArray => SupportsExplicitVariableNames ? "cur_array" : currentArray;

        /// <summary>
        /// Variable storing the pin number used by multiplexer.
        /// </summary>
        public string MuxChannelArray;

        /// <summary>
        /// Variable where in-/outputted pins are stored.
        /// </summary>
        public string PinVariable => SupportsExplicitVariableNames ? "pins" : "AIO";

        /// <summary>
        /// With descriptive names, ChargeVariable returns "charge". PreviousCurrentValue switches
        /// in the same way between "cur_prev" and "cellprevcurrent".
        /// </summary>
        private readonly string chargeVariable = "cellcharge";
        /// <summary>
        /// Variable holding the last charge supplied by a charge-passing measurement.
        /// </summary>
        public string ChargeVariable => SupportsExplicitVariableNames ? "charge" : chargeVariable;

        /// <summary>
        /// Gets the variable holding the previously measured current.
        /// </summary>
        public string PreviousCurrentValue => SupportsExplicitVariableNames ? "cur_prev" : "cellprevcurrent";

        /// <summary>
        /// Gets the second index variable.
        /// </summary>
        public string Index2Variable => SupportsExplicitVariableNames ? "index2" : "j";

        /// <summary>
        /// Array variable for storing temporary data
        /// </summary>
        public string AdditionalTimeDomainArray = "tempD";
        /// <summary>Opening and closing of an array element reference: array[index].</summary>
        public string ArrayVariableIndex => "[";
        public string ArrayVariableIndex2 => "]";
        /// <summary>
        /// With descriptive names, TempVariable is "temp" while Temp2Variable keeps "temp2" for
        /// both capabilities. Temp3Variable is always "temp3", so the three names stay distinct in
        /// either mode.
        /// </summary>
        private readonly string tempVariable = "temp1";
        /// <summary>
        /// Gets a variable for storing a temporary value.
        /// </summary>
        public string TempVariable => SupportsExplicitVariableNames ? "temp" : tempVariable;
        private readonly string temp2Variable = "temp2";
        /// <summary>
        /// Gets a variable for storing a temporary value.
        /// </summary>
        public string Temp2Variable => SupportsExplicitVariableNames ? "temp2" : temp2Variable;
        /// <summary>
        /// Gets a variable for storing a temporary value.
        /// </summary>
        public string Temp3Variable => "temp3";
    }
}
