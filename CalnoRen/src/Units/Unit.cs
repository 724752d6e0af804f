/*
 * Represents a unit of measurement by its symbol, quantity name and abbreviation, and turns
 * numbers into text scaled by a prefix picked from the value's magnitude. GetPrefix chooses the
 * prefix, Format divides by its factor, and ToString, ToLongString and GetUnitWithPrefix build
 * labels from that prefix and the symbol. Units round-trip three ways: a pipe-separated string
 * (Serialize and the string constructor), a JsonBag keyed by the JsonKey names (ToJsonBag and
 * FromJsonBag, which finds the concrete type by reflection), and a forward-only JsonReader stream
 * (FromJsonBagAsync, which maps the short type name to a concrete unit).
 */
namespace CalnoRen.Units
{
    using Newtonsoft.Json;
    using JsonToken = Newtonsoft.Json.JsonToken;
    using CalnoRen.DataFiles;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Subclasses supply Clone and may override Format, ToString, ToLongString, ConvertValue and
    /// ToJsonBag; nothing in this class adds entries to Prefixes, so every prefix-based member
    /// works on whatever list other code places there.
    /// </summary>
    public abstract class Unit
    {
        /// <summary>
        /// Returned by GetPrefix only when Prefixes is empty, because the loop otherwise always
        /// returns an element of the list.
        /// </summary>
        protected Prefix DefaultPrefix;
        /// <summary>
        /// Symbol, Quantity and Abbreviation are readonly and set only in the constructors; any of
        /// them can be null, for example when the pipe-separated string has fewer than three
        /// fields.
        /// </summary>
        public readonly string Symbol;
        public readonly string Quantity;
        public readonly string Abbreviation;
        /// <summary>
        /// Switches the display members to a log10 form and takes part in Equals, but the base
        /// Serialize and ToJsonBag do not write it, so it does not survive those round trips.
        /// </summary>
        public bool IsLogarithmic;
        public abstract Unit Clone();

        /// <summary>
        /// GetPrefix scans this list in order and picks a sensible prefix only when entries run
        /// from smallest to largest Factor; ZeroPrefix and ToString() throw if it is empty.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        internal List<Prefix> Prefixes = new List<Prefix>();

        /// <summary>
        /// Numeric format handed to double.ToString by Format(Prefix, double); it is protected and
        /// not readonly, so subclasses can replace it.
        /// </summary>
        protected string FormatString = StringTable.Get(-932455574);

        /// <summary>Symbol of the potential unit.</summary>
        public const string EnergyVolt = "V";

        /// <param name="symbol">the label which will be shown</param>
        /// <param name="abbrev">can an empty string</param>
        protected Unit(string symbol, string quantity, string abbrev)
        {
            // Values are stored unchanged, with no validation.
            this.Symbol = symbol;
            this.Quantity = quantity;
            this.Abbreviation = abbrev;
        }

        /// <summary>
        /// Reads the three strings under the JsonKey names S, Q and A, the same keys ToJsonBag
        /// writes, so renaming an enum member changes the keys and breaks reading bags written
        /// under the old names.
        /// </summary>
        protected Unit(JsonBag bag, Version coreVersion)
        {
            this.Symbol = bag.GetValue<string>(JsonKey.S.ToString());
            this.Quantity = bag.GetValue<string>(JsonKey.Q.ToString());
            this.Abbreviation = bag.GetValue<string>(JsonKey.A.ToString());
        }

        /// <summary>
        /// Inverse of Serialize: "a|b|c" gives Symbol a, Quantity b and Abbreviation c, while "a"
        /// leaves Quantity and Abbreviation null; fields after the third are ignored, and a '|'
        /// inside a field shifts every following field.
        /// </summary>
        protected Unit(string serializedString)
        {
            string[] tokens = serializedString.Split('|');
            // string.Split always returns at least one element, so Symbol is always assigned, to
            // an empty string when the input is empty.
            if (tokens.Length >= 1)
            {
                this.Symbol = tokens[0];
            }
            if (tokens.Length > 1)
            {
                this.Quantity = tokens[1];
            }
            if (tokens.Length > 2)
            {
                this.Abbreviation = tokens[2];
            }
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Joins the fields with '|'; null fields become empty segments, so reading the result back
        /// yields empty strings instead of null.
        /// </summary>
        public string Serialize()
        {
            return $"{Symbol}|{Quantity}|{Abbreviation}";
        }

        /// <summary>
        /// String representation with the appropriate SI prefix.
        /// </summary>
        /// <param name="f">Value.</param>
        public virtual string Format(double f)
        {
            // The prefix comes from the value itself: with factors 0.001, 1 and 1000, the value
            // 0.05 gets the 0.001 prefix and is scaled to 50 before formatting.
            return Format(GetPrefix(f), f);
        }

        /// <summary>
        /// String representation with a specific SI prefix.
        /// </summary>
        /// <param name="pf">SI prefix.</param>
        /// <param name="f">Value.</param>
        public string Format(Prefix pf, double f)
        {
            // Divides by the prefix factor, so 2500 with a factor-1000 prefix becomes 2.5; a zero
            // factor gives infinity or NaN.
            double num = f / pf.Factor;
            return num.ToString(FormatString);
        }

        /// <summary>
        /// String representation.
        /// </summary>
        public virtual string ToString(Prefix pf)
        {
            // Concatenation calls the prefix's ToString, so the label is the prefix text directly
            // followed by the symbol, wrapped in log10(...) when logarithmic.
            return IsLogarithmic ? "log10(" + pf + Symbol + ")" : pf + Symbol;
        }

        /// <summary>
        /// Full quantity name and symbol.
        /// </summary>
        public virtual string ToLongString(Prefix pf)
        {
            // With Quantity "Potential", a prefix printing "m" and Symbol "V" this gives
            // "Potential in mV", or "Potential Log10 (mV)" when logarithmic; a null or empty
            // Quantity drops the quantity part. Only the linear branch goes through the virtual
            // ToString(Prefix), so overrides of it show up there.
            return IsLogarithmic ?
                (string.IsNullOrEmpty(Quantity) ? string.Format("Log10 ({0}{1})", pf, Symbol) : string.Format("{0} Log10 ({1}{2})", Quantity, pf, Symbol)) :
                (string.IsNullOrEmpty(Quantity) ? string.Empty : Quantity + " in ") + ToString(pf);
        }

        /// <summary>
        /// Prefers the entry whose Factor is exactly 1.0, the unscaled unit, and otherwise falls
        /// back to the first entry; an empty Prefixes list makes the indexer throw.
        /// </summary>
        public Prefix ZeroPrefix
        {
            get
            {
                foreach (Prefix prefix in Prefixes)
                {
                    if (prefix.Factor == 1.0)
                    {
                        return prefix;
                    }
                }
                return Prefixes[0];
            }
        }

        /// <summary>
        /// Labels the unscaled unit, so it fails the same way as ZeroPrefix on an empty Prefixes
        /// list.
        /// </summary>
        public override string ToString()
        {
            return ToString(ZeroPrefix);
        }

        /// <summary>
        /// Get the value for the SI prefix.
        /// </summary>
        /// <param name="f">Value.</param>
        /// <returns>Appropriate prefix.</returns>
        public Prefix GetPrefix(double f)
        {
            // Returns the first prefix whose next larger prefix would scale the value below 0.1 in
            // magnitude, or else the last one. With factors 0.001, 1 and 1000 and f = 0.5: 0.5/1
            // is not below 0.1 but 0.5/1000 is, so the factor-1 prefix wins; f = 0 returns the
            // first entry.
            Prefix currentPf = DefaultPrefix;
            for (int i = 0; i < Prefixes.Count; i++)
            {
                currentPf = Prefixes[i];
                // The end-of-list test comes first so Prefixes[i + 1] is never read past the end;
                // Math.Abs gives a negative value the same prefix as its magnitude.
                if (i == Prefixes.Count - 1 || Math.Abs(f / Prefixes[i + 1].Factor) < 0.1)
                {
                    return currentPf;
                }
            }
            return currentPf;
        }

        /// <summary>
        /// Get the SI prefix and symbol string.
        /// </summary>
        /// <param name="f">Value.</param>
        /// <returns>String with the appropriate SI prefix.</returns>
        public string GetUnitWithPrefix(double f)
        {
            // Uses the same choice as Format(double), so the label matches the scaled number.
            Prefix pf = GetPrefix(f);
            return pf + Symbol;
        }

        /// <summary>
        /// Returns the given prefix's text followed by the symbol, the label that goes with
        /// Format(pf, f).
        /// </summary>
        public string GetUnitWithPrefix(Prefix pf, double f)
        {
            return pf + Symbol;
        }

        /// <summary>
        /// Units are equal when IsLogarithmic, Symbol, Abbreviation and Quantity all match, with
        /// strings compared ordinally; the concrete type and Prefixes are not compared, so
        /// different subclasses with the same four values are equal.
        /// </summary>
        public override bool Equals(object o)
        {
            bool result;
            // Anything that is not a Unit, null included, is unequal.
            if (!(o is Unit))
            {
                result = false;
            }
            else
            {
                Unit unit = (Unit)o;
                if (unit.IsLogarithmic != this.IsLogarithmic)
                {
                    result = false;
                }
                else if (!unit.Symbol.Equals(this.Symbol))
                {
                    result = false;
                }
                else if (!unit.Abbreviation.Equals(this.Abbreviation))
                {
                    result = false;
                }
                else
                {
                    result = unit.Quantity.Equals(this.Quantity) ? true : false;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the value unchanged by default; subclasses can override to rescale values.
        /// </summary>
        public virtual float ConvertValue(float originalvalue)
        {
            return originalvalue;
        }

        public Task<JsonBag> ToJsonBagAsync(CancellationToken cancellationToken)
        {
            // Runs ToJsonBag on the thread pool; ToJsonBag does not observe the token, so it only
            // stops the work if it is already cancelled before the task starts.
            Task<JsonBag> task = Task.Run(new Func<JsonBag>(ToJsonBag), cancellationToken);
            return task;
        }

        public virtual JsonBag ToJsonBag()
        {
            // Type holds GetType().ToString(), the namespace-qualified name without the assembly,
            // which FromJsonBag passes to Type.GetType and FromJsonBagAsync reduces to its last
            // dot-separated part.
            JsonBag result = new JsonBag
            {
                [JsonKey.Type.ToString()] = GetType().ToString(),
                [JsonKey.S.ToString()] = this.Symbol,
                [JsonKey.Q.ToString()] = this.Quantity,
                [JsonKey.A.ToString()] = this.Abbreviation
            };
            return result;
        }

        /// <summary>
        /// Rebuilds a unit from its stored type name; Type.GetType resolves a name without an
        /// assembly only in the calling assembly or the core library, and a stored type that is not
        /// a Unit raises InvalidCastException.
        /// </summary>
        public static Unit FromJsonBag(JsonBag bag, Version coreVersion)
        {
            Unit unit;
            Type type = Type.GetType(bag.GetValue<string>(JsonKey.Type.ToString()));
            if (type != null && !typeof(Unit).IsAssignableFrom(type))
            {
                throw new InvalidCastException("The stored type is not a unit type.");
            }
            // Set when the type declares a (JsonBag, Version) constructor of any accessibility,
            // since DeclaredConstructors also lists non-public ones.
            bool flag = false;
            foreach (ConstructorInfo constructorInfo in type.GetTypeInfo().DeclaredConstructors)
            {
                ParameterInfo[] parameters = constructorInfo.GetParameters();
                if (parameters.Length == 2 && parameters[0].ParameterType == typeof(JsonBag) && parameters[1].ParameterType == typeof(Version))
                {
                    flag = true;
                }
            }
            if (flag)
            {
                // An abstract type cannot be instantiated, so the two abstract prefix-unit bases
                // are mapped to a concrete subclass by the stored symbol; any other abstract type,
                // or a symbol with no match, reaches Activator.CreateInstance, which throws for
                // abstract types.
                if ((type.Attributes & TypeAttributes.Abstract) == TypeAttributes.Abstract)
                {
                    if (type.Equals(typeof(AdjustedSIPrefixUnit)))
                    {
                        // The as-cast yields null when the value is not a string, which skips all
                        // the symbol checks.
                        string text = bag["Symbol"] as string;
                        if (text != null)
                        {
                            if (text == StringTable.Get(-932526096))
                            {
                                return new MicroAmpere(bag, coreVersion);
                            }
                            if (text == StringTable.Get(-932455630))
                            {
                                return new MicroCoulomb(bag, coreVersion);
                            }
                            if (text == StringTable.Get(-932455633))
                            {
                                return new MicroWatt(bag, coreVersion);
                            }
                        }
                    }
                    else if (type.Equals(typeof(SIPrefixUnit)))
                    {
                        string text2 = bag["Symbol"] as string;
                        if (text2 != null)
                        {
                            if (text2 == StringTable.Get(-932527982))
                            {
                                return new Volt(bag, coreVersion);
                            }
                            if (text2 == StringTable.Get(-932522180))
                            {
                                return new Hertz(bag, coreVersion);
                            }
                        }
                    }
                }
                // Activator.CreateInstance with arguments binds only public constructors by
                // default, so this path needs a public (JsonBag, Version) constructor.
                unit = (Unit)Activator.CreateInstance(type, new object[]
                {
                    bag,
                    coreVersion
                });
            }
            else
            {
                // The unit is built with its public parameterless constructor, so the bag's values
                // are not applied.
                unit = (Unit)Activator.CreateInstance(type);
            }
            return unit;
        }

        /// <summary>
        /// Reads one unit object from a forward-only reader; since it cannot go back, Type must
        /// come before S, Q and A, and each property a branch reads must follow the ones already
        /// skipped.
        /// </summary>
        public static async Task<Unit> FromJsonBagAsync(JsonReader jr)
        {
            await JsonReaderExtensions.SkipUntilTokenAsync(jr, JsonToken.StartObject).ConfigureAwait(false);
            // Depth of the object's start, used at the end to skip exactly to this object's
            // closing brace past any nested objects.
            int depth = jr.Depth;
            await JsonReaderExtensions.SkipPropertiesAsync(jr, JsonKey.Type).ConfigureAwait(false);
            string fullTypeName = await jr.ReadAsStringAsync().ConfigureAwait(false);
            // Only the part after the last dot is compared, so the stored namespace does not
            // matter.
            string text = fullTypeName.Split('.').Last();
            Unit unit = null;

            if (text == StringTable.Get(-932447156))
            {
                unit = new Time();
            }
            else if (text == StringTable.Get(-932455518))
            {
                unit = new SquareRootTime();
            }
            else if (text == StringTable.Get(-932455849))
            {
                unit = new InverseSquareRootTime();
            }
            else if (text == StringTable.Get(-932447115))
            {
                unit = new Temperature();
            }
            else if (text == StringTable.Get(-932455821))
            {
                // This kind is resolved by the Q value further along the same object; a value
                // matching none of the checks leaves unit null, and null is returned.
                await JsonReaderExtensions.SkipPropertiesAsync(jr, JsonKey.Q).ConfigureAwait(false);
                string quantity = await jr.ReadAsStringAsync().ConfigureAwait(false);
                if (quantity == StringTable.Get(-932526096))
                {
                    unit = new MicroAmpere();
                }
                else if (quantity == StringTable.Get(-932455630))
                {
                    unit = new MicroCoulomb();
                }
                else if (quantity == StringTable.Get(-932455633))
                {
                    unit = new MicroWatt(new MicroAmpere());
                }
            }
            else if (text == StringTable.Get(-932455834))
            {
                unit = new Volt();
            }
            else if (text == StringTable.Get(-932455907))
            {
                unit = new Hertz();
            }
            else if (text == StringTable.Get(-932455927))
            {
                unit = new Ampere();
            }
            else if (text == StringTable.Get(-932455878))
            {
                unit = new FahradReal();
            }
            else if (text == StringTable.Get(-932455893))
            {
                unit = new FahradImaginary();
            }
            else if (text == StringTable.Get(-932522196))
            {
                unit = new RealImpedanceUnit();
            }
            else if (text == StringTable.Get(-932522022))
            {
                unit = new ImaginaryImpedanceUnit();
            }
            else if (text == StringTable.Get(-932519240))
            {
                unit = new ImpedanceUnit();
            }
            else if (text == StringTable.Get(-932519464))
            {
                unit = new AdmittanceUnit();
            }
            else if (text == StringTable.Get(-932455715))
            {
                unit = new RealAdmittanceUnit();
            }
            else if (text == StringTable.Get(-932455733))
            {
                unit = new ImaginaryAdmittanceUnit();
            }
            else if (text == StringTable.Get(-932455743))
            {
                unit = new Farad();
            }
            else if (text == StringTable.Get(-932455683))
            {
                unit = new Ohm();
            }
            else if (text == StringTable.Get(-932455701))
            {
                // Same pattern: the Q value selects the concrete unit, and no match returns null.
                await JsonReaderExtensions.SkipPropertiesAsync(jr, JsonKey.Q).ConfigureAwait(false);
                string quantity = await jr.ReadAsStringAsync().ConfigureAwait(false);
                if (quantity == StringTable.Get(-932527982))
                {
                    unit = new Volt();
                }
                else if (quantity == StringTable.Get(-932522180))
                {
                    unit = new Hertz();
                }
            }
            else if (text == StringTable.Get(-932455786))
            {
                unit = new MicroAmpere();
            }
            else if (text == StringTable.Get(-932455804))
            {
                unit = new MicroWatt(new MicroAmpere());
            }
            else if (text == StringTable.Get(-932455756))
            {
                // Delegated readers return at once and skip the final SkipTokenToDepthAsync, so
                // each one must consume the rest of the object.
                return await Log10Current.Log10CurrentFromJson(jr).ConfigureAwait(false);
            }
            else if (text == StringTable.Get(-932456101))
            {
                unit = new MicroCoulomb();
            }
            else if (text == StringTable.Get(-932456114))
            {
                // S, Q and A are read in that order, which must match their order in the stream.
                await JsonReaderExtensions.SkipPropertiesAsync(jr, JsonKey.S).ConfigureAwait(false);
                string symbol = await jr.ReadAsStringAsync().ConfigureAwait(false);
                await JsonReaderExtensions.SkipPropertiesAsync(jr, JsonKey.Q).ConfigureAwait(false);
                string quantity = await jr.ReadAsStringAsync().ConfigureAwait(false);
                await JsonReaderExtensions.SkipPropertiesAsync(jr, JsonKey.A).ConfigureAwait(false);
                string abbreviation = await jr.ReadAsStringAsync().ConfigureAwait(false);
                string separator = StringTable.Get(-932522737);
                string name;
                // Null parts are dropped with their separator: symbol "x", quantity "y" and no
                // abbreviation give "x", separator, "y"; a null quantity leaves only the symbol,
                // even when an abbreviation exists, and a null symbol becomes empty.
                if (quantity != null)
                {
                    name = abbreviation != null
                        ? (symbol ?? string.Empty) + separator + quantity + separator + abbreviation
                        : (symbol ?? string.Empty) + separator + quantity;
                }
                else
                {
                    name = symbol ?? string.Empty;
                }
                unit = new FixedUnit(name);
            }
            else if (text == StringTable.Get(-932456066))
            {
                unit = new VauxV();
            }
            else if (text == StringTable.Get(-932456086))
            {
                return await Log10Unit.Log10UnitFromJson(jr).ConfigureAwait(false);
            }
            else if (text == StringTable.Get(-932456166))
            {
                return await DerivativeUnit.DerivativeUnitFromJson(jr).ConfigureAwait(false);
            }
            else if (text == StringTable.Get(-932456177))
            {
                return await SecondDerivativeUnit.SecondDerivativeUnitFromJson(jr).ConfigureAwait(false);
            }
            else if (text == StringTable.Get(-932456150))
            {
                return await IntegralUnit.IntegralUnitFromJson(jr).ConfigureAwait(false);
            }
            else if (text == StringTable.Get(-932522032))
            {
                unit = new Phase();
            }
            else if (text == StringTable.Get(-932523923))
            {
                unit = new Index();
            }
            else
            {
                // An unlisted type name ends reading here, leaving the reader inside the
                // unfinished object.
                throw new IndexOutOfRangeException(StringTable.Get(-932455975));
            }

            // Advances to this object's EndObject at the recorded depth, so the caller continues
            // with the token after the unit.
            await JsonReaderExtensions.SkipTokenToDepthAsync(jr, JsonToken.EndObject, depth).ConfigureAwait(false);
            return unit;
        }

        /// <summary>
        /// ToString() on these members gives the property names used by ToJsonBag, the JsonBag
        /// constructor and the stream reader, so their names are the stored keys.
        /// </summary>
        private enum JsonKey
        {
            Type,
            S,
            Q,
            A
        }
    }
}
