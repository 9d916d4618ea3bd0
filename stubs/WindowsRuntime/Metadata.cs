// Stand-in for the Windows Runtime metadata attributes (Windows.Foundation.Metadata and
// System.Runtime.InteropServices.WindowsRuntime.ReadOnlyArrayAttribute). They carry no behaviour
// on .NET; the code applies them to classes, interfaces, methods and parameters.
using System;

namespace Windows.Foundation.Metadata
{
    public enum ThreadingModel { STA = 1, MTA = 2, Both = 3, InvalidThreading = 0 }
    public enum MarshalingType { None = 1, Agile = 2, Standard = 3, InvalidMarshaling = 0 }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class VersionAttribute : Attribute { public VersionAttribute(uint version) { } }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class ActivatableAttribute : Attribute
    {
        public ActivatableAttribute(uint version) { }
        public ActivatableAttribute(Type type, uint version) { }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class StaticAttribute : Attribute { public StaticAttribute(Type type, uint version) { } }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class ThreadingAttribute : Attribute { public ThreadingAttribute(ThreadingModel model) { } }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class MarshalingBehaviorAttribute : Attribute { public MarshalingBehaviorAttribute(MarshalingType behavior) { } }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class ExclusiveToAttribute : Attribute { public ExclusiveToAttribute(Type type) { } }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class DefaultOverloadAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class OverloadAttribute : Attribute { public OverloadAttribute(string method) { } }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class LengthIsAttribute : Attribute { public LengthIsAttribute(int indexLengthParameter) { } }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class GuidAttribute : Attribute
    {
        public GuidAttribute(uint a, ushort b, ushort c, byte d, byte e, byte f, byte g, byte h, byte i, byte j, byte k) { }
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class ReadOnlyArrayAttribute : Attribute { }
}
