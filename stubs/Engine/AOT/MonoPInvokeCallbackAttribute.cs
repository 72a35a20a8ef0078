// Stands in for AOT.MonoPInvokeCallbackAttribute (marks native callbacks under IL2CPP; only has to exist here).
using System;
namespace AOT
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type) { }
    }
}
