using CalnoRen.Data;
using System.Numerics;

namespace CalnoRen.Plottables
{
    /// <summary> Event handler for EISData events. </summary>
    public delegate void EISDataEventHandler(object sender, EISData eisdata);

    /// <summary>
    /// Values must not change; None, -1, marks an invalid set of options.
    /// </summary>
    public enum EISPlotModes
    {
        /// <summary>
        /// 	Invalid options set
        /// </summary>
        None = -1,

        /// <summary>
        /// 	Nyquist plot : -Z(im) vs -Z(re), (units="Ohm")
        /// </summary>
        ZZvsX = 0,

        /// <summary>
        /// 	Bode plot : log(Z) vs logf, log10_Z(Ohm), Phaze (rad), (units="Ohm","°","rad/s","Hz")
        /// </summary>
        LogZPhasevsLogF = 1,

        /// <summary>
        /// 	Phasehoek (rad)Ig vs logf,  (units="Ohm","°","rad/s","Hz")
        /// </summary>
        ZPhasevsX =2,

        /// <summary>
        /// 	 ReCt Ig vs EDC,   (units="C","F", "V")
        /// </summary>
        RctvsX = 3,

        /// <summary>
        /// 	Nyquist plot of Z with a symmetrical range on the x and y axes.(units="Ohm")
        /// </summary>
        ZvsZ = 4,

        /// <summary>
        /// 	Z log of Z vs log of frequency (units="Ohm")
        /// </summary>
        LogZvsLogF = 5,

        /// <summary>
        /// 	Admittance plot : -Z(im) vs -Z(re), (units="S","mhos")
        /// </summary>
        YvsY = 6,

        /// <summary>
        /// 	Yre Yim vs log of frequency (units="S","mhos")
        /// </summary>
        YYvsLogF = 7,

        /// <summary>
        /// 	Y log of Y vs log of frequency (units="S","mhos")
        /// </summary>
        LogYvsLogF = 8,

        /// <summary>
        /// 	Yre Yim vs x (units="S","mhos")
        /// </summary>
        YYvsX = 9,

        /// <summary>
        /// 	Y vs x (units="S","mhos")
        /// </summary>
        YvsX = 10,

        /// <summary>
        /// 	(y axis is reversed but od not use that as "hint" anymore, because for low capacitance, using that reversed y-axis, the x axis is on top of the 'graph'. Not as one wants.) -CsIm vs C, (units="F"),
        /// </summary>
        CsImvsCsRe = 11,

        /// <summary>
        /// 	C vs x (units="F"),
        /// </summary>
        CvsX = 12,

        /// <summary>
        /// 	Z.phaze versus frequency.
        /// </summary>
        ZPhasevsLogF = 13,
        /// <summary>
        /// Both capacitance components plotted against x.
        /// </summary>
        CCvsX = 14,
        ZVsFrequency = 15
    }
}
