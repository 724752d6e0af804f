using System;

namespace Nexus.Core.Shared
{
    /// <summary>
    /// Bit flags. Base is 0, so HasFlag(Feature.Base) is always true and adds nothing to a
    /// combination.
    /// </summary>
    [Flags]
    public enum Feature
    {
        /// <summary>
        /// Base feature for imaging software.
        /// Users with this permission enabled are in the imaging team.
        /// </summary>
        Base = 0,

        /// <summary>
        /// Required for the Python features.
        /// Users with this permission enabled have access to Python and the notebook features which has it at its core.
        /// </summary>
        Python = 1 << 0,

        /// <summary>
        /// Not yet defined.
        /// </summary>
        NotDefined1 = 1 << 1,

        /// <summary>
        /// Not yet defined.
        /// </summary>
        NotDefined2 = 1 << 2,

        /// <summary>
        /// Not yet defined.
        /// </summary>
        NotDefined3 = 1 << 3,

        /// <summary>
        /// Not yet defined.
        /// </summary>
        NotDefined4 = 1 << 4,

        /// <summary>
        /// Not yet defined.
        /// </summary>
        NotDefined5 = 1 << 5
    }

    public static class AppFeatures
    {
        /// <summary>
        /// One mutable static value for the whole process. It starts as Base, meaning no feature
        /// bits are set.
        /// </summary>
        public static Feature EnabledFeatures;
    }
}
