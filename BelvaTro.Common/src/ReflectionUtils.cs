/*
 * Wraps reflection calls. It loads an assembly from a file path, finds the concrete public classes
 * assignable to a given type, creates instances with or without constructor arguments, and sets a
 * public property by name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace BelvaTro.Common
{
    public static class ReflectionUtils
    {
        public static Assembly LoadAssembly(string assemblyFile)
        {
            // Relative paths are resolved against the current directory before loading.
            return Assembly.LoadFrom(Path.GetFullPath(assemblyFile));
        }

        /// <summary>
        /// Tipi pubblici dell'assembly che sono il tipo dato o ne derivano.
        /// </summary>
        public static List<Type> GetImplements(Type type, string assemblyFile)
        {
            // Only non-abstract classes pass the filter, so interfaces and abstract bases are
            // excluded. A concrete class equal to type itself is included.
            return LoadAssembly(assemblyFile).GetExportedTypes()
                .Where(t => t.IsClass && !t.IsAbstract && type.IsAssignableFrom(t))
                .ToList();
        }

        public static object GetNewInstance(Type type)
        {
            return Activator.CreateInstance(type);
        }

        public static object GetNewInstance(Type type, object[] parametri)
        {
            return Activator.CreateInstance(type, parametri);
        }

        public static object GetNewInstance(string assemblyFile, Type type)
        {
            // The type is resolved by full name inside the assembly loaded from the file, so the
            // instance comes from that assembly even when type came from another. The true flag
            // makes a missing type throw.
            return Activator.CreateInstance(LoadAssembly(assemblyFile).GetType(type.FullName, true));
        }

        public static object CreateInstanceFromType(Type type, object[] parametri)
        {
            return Activator.CreateInstance(type, parametri);
        }

        public static void SetProperty(object obj, string nomeProprieta, object valore)
        {
            // The lookup is case-sensitive and public-only. An unknown name makes GetProperty
            // return null, and the SetValue call on it then throws.
            obj.GetType().GetProperty(nomeProprieta).SetValue(obj, valore, null);
        }
    }
}
