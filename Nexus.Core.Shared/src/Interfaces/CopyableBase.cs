/*
 * Copies an object by reflecting over the public properties of T, building a fresh T through its
 * parameterless constructor and moving each readable and writable property across. A property
 * whose declared type implements the generic ICopyable interface gets a copy made through that
 * interface's Copy method. Every other value, including reference types, is assigned as-is, so the
 * original and the copy share it.
 */
using Nexus.Core.Shared.Interfaces;
using System.Linq;
using System.Reflection;

namespace Nexus.Core.Shared.Interfaces
{
    public abstract class CopyableBase<T> : ICopyable<T> where T : class, new()
    {
        public T Copy()
        {
            T copy = new T();

            foreach (PropertyInfo property in typeof(T).GetProperties())
            {
                // Read-only and write-only properties are skipped, so on the copy they keep
                // whatever the T constructor gave them.
                if (property.CanWrite && property.CanRead)
                {
                    object value = property.GetValue(this);

                    if (value == null)
                    {
                        property.SetValue(copy, null);
                    }
                    else if (property.PropertyType.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICopyable<>)))
                    {
                        // Copy the object using the Copy method if the property implements ICopyable
                        System.Type copyableInterface = property.PropertyType.GetInterfaces().First(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICopyable<>));
                        // The test looks at the interfaces of the declared property type, not the
                        // runtime type of the value. A property declared as object that holds a
                        // copyable value is therefore assigned directly.
                        property.SetValue(copy, copyableInterface.GetMethod("Copy").Invoke(value, null));
                    }
                    else
                    {
                        // Assign the value directly if it doesn't implement ICopyable
                        property.SetValue(copy, value);
                    }
                }
            }

            return copy;
        }
    }
}
