// Stand-in for the plug-in maker's SDK (Plugin.Sdk): the marker attribute on the processors.
using System;

namespace Plugin.Sdk.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PrecreationAttribute : Attribute
    {
    }
}
