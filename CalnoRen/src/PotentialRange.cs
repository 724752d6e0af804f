/*
 * Models a potential range as an enum value paired with a display string and a full-scale factor
 * in volts, both looked up from the enum by the two static switch tables. Instances are equal when
 * their enum values match, but they order by factor, so sorting a list puts ranges in ascending
 * factor order. Lower and Higher step one supported range down or up within the bounds of a
 * RangingPotential, and Nearest picks the tightest range that still covers a given factor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalnoRen.DataFiles;
using static CalnoRen.Method;

namespace CalnoRen
{
    public class PotentialRange : IComparable, IRange
    {
        /// <summary>
        /// Member names become the JSON keys through ToString in ToJsonBag, so renaming a member
        /// changes the serialized key.
        /// </summary>
        private enum JsonKey : int
        {
            Description,
            Factor,
            PR
        }

        /// <summary>
        /// Description and factor always come from the enum, so two instances built from the same
        /// value carry identical data.
        /// </summary>
        public PotentialRange(PotentialRanges pr) => SetAll(pr, GetPRString(pr), GetPRFactor(pr));

        /// <summary>
        /// Default set of four ranges, listed in descending factor order.
        /// </summary>
        public static PotentialRange[] AvailablePotentialRanges =
        {
            new PotentialRange(PotentialRanges.pr1V),
            new PotentialRange(PotentialRanges.pr100mV),
            new PotentialRange(PotentialRanges.pr10mV),
            new PotentialRange(PotentialRanges.pr1mV),
        };

        private void SetAll(PotentialRanges a, string b, float c)
        {
            PR = a;
            Factor = c;
            Description = b;
        }

        private const string Description_1V = "1 V", Description_500mV = "500 mV", Description_200mV = "200 mV",
            Description_100mV = "100 mV", Description_50mV = "50 mV", Description_20mV = "20 mV",
            Description_10mV = "10 mV", Description_1mV = "1 mV", Description_UKN = "Unknown";

        public static string GetPRString(PotentialRanges cr)
        {
            switch (cr)
            {
                case PotentialRanges.pr1V:
                    return Description_1V;
                case PotentialRanges.pr500mV:
                    return Description_500mV;
                case PotentialRanges.pr200mV:
                    return Description_200mV;
                case PotentialRanges.pr100mV:
                    return Description_100mV;
                case PotentialRanges.pr50mV:
                    return Description_50mV;
                case PotentialRanges.pr20mV:
                    return Description_20mV;
                case PotentialRanges.pr10mV:
                    return Description_10mV;
                case PotentialRanges.pr1mV:
                    return Description_1mV;
                default:
                    return Description_UKN;
            }
        }

        /// <summary>
        /// Factor is the full scale in volts, e.g. pr20mV gives 0.02; an unlisted value falls back
        /// to 1, the same factor as 1 V, while its description reads Unknown.
        /// </summary>
        public static float GetPRFactor(PotentialRanges cr)
        {
            switch (cr)
            {
                case PotentialRanges.pr1V:
                    return 1;
                case PotentialRanges.pr500mV:
                    return 0.5f;
                case PotentialRanges.pr200mV:
                    return 0.2f;
                case PotentialRanges.pr100mV:
                    return 0.1f;
                case PotentialRanges.pr50mV:
                    return 0.05f;
                case PotentialRanges.pr20mV:
                    return 0.02f;
                case PotentialRanges.pr10mV:
                    return 0.01f;
                case PotentialRanges.pr1mV:
                    return 0.001f;
                default:
                    return 1;
            }
        }

        /// <summary>
        /// Creates one instance per input value, in input order; duplicates are kept, and an empty
        /// array gives an empty list.
        /// </summary>
        public static List<PotentialRange> GetRanges(PotentialRanges[] pranges)
        {
            List<PotentialRange> b = new List<PotentialRange>();
            foreach (var x in pranges) { b.Add(new PotentialRange(x)); }
            return b;
        }
        /// <summary>
        /// Hashes only PR, matching Equals, so description and factor never affect set or
        /// dictionary lookups.
        /// </summary>
        public override int GetHashCode()
        {
            var result = PR.GetHashCode();
            return result;
        }
        public override bool Equals(object obj)
        {
            PotentialRange that = obj as PotentialRange;
            return that != null && this.PR == that.PR;
        }

        public string Description { get; private set; }
        public float Factor { get; private set; }
        public PotentialRanges PR { get; private set; }

        /// <summary>
        /// The sign of the factor difference gives -1, 0 or 1, so List.Sort orders by ascending
        /// factor; a null argument or one of another type throws from the member access or the
        /// cast.
        /// </summary>
        public int CompareTo(object that) => Math.Sign(Factor - ((PotentialRange)that).Factor);

        public static bool operator !=(PotentialRange a, PotentialRange b) => !(a == b);
        /// <summary>
        /// Two nulls are equal, a null and an instance are not, and two instances are equal when
        /// their PR matches; the casts to object keep the null checks from recursing into this
        /// operator.
        /// </summary>
        public static bool operator ==(PotentialRange a, PotentialRange b) => ((object)a != null && (object)b != null && a.PR == b.PR || ((object)a == null && (object)b == null));
        /// <summary>
        /// The ordering operators compare Factor, not PR, and read it from both sides, so a null
        /// operand throws.
        /// </summary>
        public static bool operator <(PotentialRange a, PotentialRange b) => a.Factor < b.Factor;
        public static bool operator >(PotentialRange a, PotentialRange b) => a.Factor > b.Factor;
        public static bool operator >=(PotentialRange a, PotentialRange b) => a.Factor >= b.Factor;
        public static bool operator <=(PotentialRange a, PotentialRange b) => a.Factor <= b.Factor;

        /// <summary>
        /// If this range is not supported, p starts at the nearest supported one, and a p below
        /// this is returned directly. Otherwise the loop keeps the supported range with the
        /// smallest factor gap below this. With 1 mV, 10 mV, 100 mV and 1 V supported and this at
        /// 100 mV, the gaps are 0.099 and 0.09, so 10 mV wins. With no lower range, p stays
        /// unchanged.
        /// </summary>
        public PotentialRange Lower(RangingPotential range)
        {
            PotentialRange res;
            var p = (!range.SupportedPotentialRanges.Contains(this)) ? Nearest(range.SupportedPotentialRanges) : this;
            if (p <= range.MinimumPotentialRange)
            {
                res = range.MinimumPotentialRange;
            }
            else if (p < this)
            {
                res = p;
            }
            else
            {
                var d = float.MaxValue;
                foreach (var r in range.SupportedPotentialRanges)
                {
                    if (r < this && d > this.Factor - r.Factor)
                    {
                        d = this.Factor - r.Factor;
                        p = r;
                    }
                }
                if (p >= range.MaximumPotentialRange)
                {
                    res = range.MaximumPotentialRange;
                }
                else
                {
                    res = p;
                }
            }
            return res;
        }
        /// <summary>
        /// Mirror of Lower going up: this.Factor - r.Factor is negative for every higher r, so
        /// keeping the largest difference picks the closest higher range. For the same four ranges
        /// and this at 10 mV, the differences are -0.09 for 100 mV and -0.99 for 1 V, so 100 mV is
        /// returned.
        /// </summary>
        public PotentialRange Higher(RangingPotential range)
        {
            PotentialRange res;
            var p = (!range.SupportedPotentialRanges.Contains(this)) ? Nearest(range.SupportedPotentialRanges) : this;
            if (p >= range.MaximumPotentialRange)
            {
                res = range.MaximumPotentialRange;
            }
            else if (p > this)
            {
                res = p;
            }
            else
            {
                var d = float.MinValue;
                foreach (var r in range.SupportedPotentialRanges)
                {
                    if (r > this && d < this.Factor - r.Factor)
                    {
                        d = this.Factor - r.Factor;
                        p = r;
                    }
                }
                if (p <= range.MinimumPotentialRange)
                {
                    res = range.MinimumPotentialRange;
                }
                else
                {
                    res = p;
                }
            }
            return res;
        }
        public PotentialRange Nearest(List<PotentialRange> ranges) => CalnoRen.PotentialRange.Nearest(ranges, this.Factor);

        /// <summary>
        /// Returns the range with the smallest factor at or above the requested one. If no range
        /// reaches it, the last element is returned, which is the largest only when the list is
        /// sorted ascending. An empty list makes Last throw. For 0.05 over the four default ranges,
        /// the result is 100 mV.
        /// </summary>
        public static PotentialRange Nearest(List<PotentialRange> ranges, float factor)
        {
            var d = float.MaxValue;
            var p = ranges.Last();
            foreach (var r in ranges)
            {
                var a = Math.Abs(r.Factor - factor);
                if (r.Factor >= factor && d > a)
                {
                    d = a;
                    p = r;
                }
            }
            return p;
        }

        public override string ToString() => Description;

        /// <summary>
        /// Scales the potential into units of this range, so 0.05 on the 100 mV range prints about
        /// 0.5, followed by "100 mV".
        /// </summary>
        public string Format(double potential)
        {
            var v = potential / Factor;
            return string.Format("{0} {1}", v, this);
        }
        /// <summary>
        /// Prints the unscaled value directly joined to the description, with no separator.
        /// </summary>
        public string Format2(double potential)
        {
            return string.Format("{0}{1}", potential, this);
        }

        public virtual JsonBag ToJsonBag()
        {
            var j = new JsonBag();
            j[JsonKey.Description.ToString()] = Description;
            j[JsonKey.Factor.ToString()] = Factor;
            // PR is stored as its numeric value cast to ushort.
            j[JsonKey.PR.ToString()] = (ushort)PR;
            return j;
        }
    }
}
