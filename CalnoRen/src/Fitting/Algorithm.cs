/*
 * Choice of fit algorithm; an unset value reads as LevenbergMarquardt.
 */
namespace CalnoRen.Fitting
{
    public enum Algorithm
    {
        LevenbergMarquardt = 0,
        NelderMead = 1,
    }
}
