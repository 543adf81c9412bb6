// Stand-in for ReactiveUI.Fody's [Reactive] (the weaver is not served): a marker only, so the
// properties it marks stay plain properties.
using System;

namespace ReactiveUI.Fody.Helpers
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ReactiveAttribute : Attribute
    {
    }
}
