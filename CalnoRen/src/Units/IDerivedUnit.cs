/*
 * Declares one read-only property that returns an original Unit.
 */
namespace CalnoRen.Units
{
    public interface IDerivedUnit
    {
        Units.Unit OriginalUnit { get; }
    }
}
