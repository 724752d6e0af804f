/*
 * Gives each unit type its constructors: a parameterless form that hands the base three fixed
 * texts, such as "V", "Potential" and "E" for Volt, and a form that restores the unit from a
 * JsonBag together with a core version. Several units also offer a JsonBag-only form that passes a
 * null version on. SIPrefixUnit runs InitPrefixes after either base constructor. Time, Temperature
 * and SquareRootTime contribute only a private TypeID here.
 */
using System;
using CalnoRen.DataFiles;

// Constructors of the unit classes (their partial files with the constructors are not in the
// tree). The (JsonBag, Version) form is the one Unit.FromJsonBag looks for.
namespace CalnoRen.Units
{
    public abstract partial class SIPrefixUnit
    {
        /// <summary>
        /// InitPrefixes runs only after the base constructor has finished, in both forms, so a unit
        /// read from a bag is prepared the same way as one built from its three texts.
        /// </summary>
        protected SIPrefixUnit(string s, string q, string a) : base(s, q, a) { InitPrefixes(); }
        protected SIPrefixUnit(JsonBag bag, Version coreVersion) : base(bag, coreVersion) { InitPrefixes(); }
    }

    public partial class Volt
    {
        public Volt() : base("V", "Potential", "E") { }
        /// <summary>
        /// Chains to the two-argument form with a null version, so a caller without a core version
        /// still goes through the same base path.
        /// </summary>
        public Volt(JsonBag bag) : this(bag, null) { }
        public Volt(JsonBag bag, Version coreVersion) : base(bag, coreVersion) { }
    }

    public partial class Ampere
    {
        public Ampere() : base("A", "Current", "i") { }
        public Ampere(JsonBag bag, Version coreVersion) : base(bag, coreVersion) { }
    }

    public partial class Hertz
    {
        public Hertz() : base("Hz", "Frequency", "f") { }
        public Hertz(JsonBag bag, Version coreVersion) : base(bag, coreVersion) { }
    }

    public partial class Ohm
    {
        /// <summary>
        /// The unit text "Ω" is also used by the three impedance units further down.
        /// </summary>
        public Ohm() : base("Ω", "Resistance", "R") { }
        public Ohm(JsonBag bag, Version coreVersion) : base(bag, coreVersion) { }
    }

    public partial class Farad
    {
        public Farad() : base("F", "Capacitance", "C") { }
        public Farad(JsonBag bag, Version coreVersion) : base(bag, coreVersion) { }
    }

    public partial class FahradReal
    {
        /// <summary>
        /// The second and third texts are the same string here, as they are for the impedance and
        /// admittance units below.
        /// </summary>
        public FahradReal() : base("F", "Cs'", "Cs'") { }
        public FahradReal(JsonBag bag, Version coreVersion) : base(bag, coreVersion) { }
    }

    public partial class FahradImaginary
    {
        public FahradImaginary() : base("F", "-Cs''", "-Cs''") { }
        public FahradImaginary(JsonBag bag, Version coreVersion) : base(bag, coreVersion) { }
    }

    public partial class CustomSIUnit
    {
        public CustomSIUnit(string s, string q, string a) : base(s, q, a) { }
        public CustomSIUnit(JsonBag bag, Version coreVersion) : base(bag, coreVersion) { }
    }

    public partial class ImpedanceUnit
    {
        public ImpedanceUnit() : base("Ω", "Z", "Z") { }
        public ImpedanceUnit(JsonBag bag) : this(bag, null) { }
        public ImpedanceUnit(JsonBag bag, Version coreVersion) : base(bag, coreVersion) { }
    }

    public partial class RealImpedanceUnit
    {
        public RealImpedanceUnit() : base("Ω", "Z'", "Z'") { }
        public RealImpedanceUnit(JsonBag bag) : this(bag, null) { }
        public RealImpedanceUnit(JsonBag bag, Version coreVersion) : base(bag, coreVersion) { }
    }

    public partial class ImaginaryImpedanceUnit
    {
        public ImaginaryImpedanceUnit() : base("Ω", "-Z''", "-Z''") { }
        public ImaginaryImpedanceUnit(JsonBag bag) : this(bag, null) { }
        public ImaginaryImpedanceUnit(JsonBag bag, Version coreVersion) : base(bag, coreVersion) { }
    }

    public partial class AdmittanceUnit
    {
        public AdmittanceUnit() : base("S", "Y", "Y") { }
        public AdmittanceUnit(JsonBag bag) : this(bag, null) { }
        public AdmittanceUnit(JsonBag bag, Version coreVersion) : base(bag, coreVersion) { }
    }

    public partial class RealAdmittanceUnit
    {
        public RealAdmittanceUnit() : base("S", "Y'", "Y'") { }
        public RealAdmittanceUnit(JsonBag bag) : this(bag, null) { }
        public RealAdmittanceUnit(JsonBag bag, Version coreVersion) : base(bag, coreVersion) { }
    }

    public partial class ImaginaryAdmittanceUnit
    {
        public ImaginaryAdmittanceUnit() : base("S", "Y''", "Y''") { }
        public ImaginaryAdmittanceUnit(JsonBag bag) : this(bag, null) { }
        public ImaginaryAdmittanceUnit(JsonBag bag, Version coreVersion) : base(bag, coreVersion) { }
    }

    public partial class MicroAmpere
    {
        /// <summary>
        /// Shares the quantity text and short label of Ampere and differs only in its unit text
        /// "µA".
        /// </summary>
        public MicroAmpere() : base("µA", "Current", "i") { }
        public MicroAmpere(JsonBag bag, Version coreVersion) : base(bag, coreVersion) { }
    }

    public partial class MicroCoulomb
    {
        public MicroCoulomb() : base("µC", "Charge", "Q") { }
        public MicroCoulomb(JsonBag bag, Version coreVersion) : base(bag, coreVersion) { }
    }

    public partial class MicroWatt
    {
        public MicroWatt(JsonBag bag, Version coreVersion) : base(bag, coreVersion) { }
    }

    public partial class Index
    {
        public Index() : base(string.Empty, "Index", "#") { }
        public Index(JsonBag bag, Version coreVersion) : base(bag, coreVersion) { }
    }

    public partial class Phase
    {
        public Phase() : base("°", "Phase", "φ") { }
        public Phase(JsonBag bag, Version coreVersion) : base(bag, coreVersion) { }
    }

    public partial class VauxV
    {
        public VauxV() : base("V", "Aux input", "V") { }
        /// <summary>
        /// Passes a null version straight to the base constructor.
        /// </summary>
        public VauxV(JsonBag bag) : base(bag, null) { }
    }

    public partial class Time
    {
        /// <summary>
        /// Private, so only the other parts of Time can read it; it differs from Temperature's "T"
        /// only in letter case, so any comparison between these IDs has to be case-sensitive.
        /// </summary>
        private const string TypeID = "t";
    }

    public partial class Temperature
    {
        private const string TypeID = "T";
    }

    public partial class SquareRootTime
    {
        private const string TypeID = "√t";
    }
}
