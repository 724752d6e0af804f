/*
 * Declares the attribute that the nullable annotations refer to, with one byte per annotated type
 * position held in NullableFlags.
 */
using System;
using System.Diagnostics.CodeAnalysis;

//// These types are needed to support: # nullable 
//// See: https://devblogs.microsoft.com/dotnet/embrace-nullable-reference-types-in-net-standard-2-0/

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Event | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = false)]
    sealed class NullableAttribute : Attribute
    {
        public readonly byte[] NullableFlags;
        public NullableAttribute(byte a)
        {
            // A single flag is wrapped into a one-element array.
            NullableFlags = new byte[] { a };
        }

        /// <summary>
        /// Stores the array reference it is given.
        /// </summary>
        public NullableAttribute(byte[] a) => NullableFlags = a;

    }
}
