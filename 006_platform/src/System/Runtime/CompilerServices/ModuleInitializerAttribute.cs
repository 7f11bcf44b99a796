/*
 * Declares the compiler-recognized module initializer attribute, allowed only on methods and not
 * inherited.
 */
#pragma warning disable
using System;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
        public ModuleInitializerAttribute() { }
    }
}
