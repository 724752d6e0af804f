/*
 * Potential ranges numbered 0 to 7 in order of size; an unset value reads as pr1mV.
 */
namespace CalnoRen
{
    public enum PotentialRanges
    {
        pr1mV= 0,
        pr10mV = 1,
        pr20mV = 2,
        pr50mV = 3,
        pr100mV = 4,
        pr200mV = 5,
        pr500mV = 6,
        pr1V = 7,
    }
}
