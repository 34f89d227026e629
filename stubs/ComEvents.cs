// Stand-in for the CLR's COM event glue, which Mono lacks: on Windows the CLR creates, once per COM
// object, the event provider that [ComEventInterface] on the event interface names, passing the object,
// and adds the handlers there. Programs here subscribe through the provider that Of returns.
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Stubs
{
    public static class ComEvents
    {
        static readonly ConditionalWeakTable<object, object> providers = new ConditionalWeakTable<object, object>();

        public static T Of<T>(object comObject) where T : class
        {
            Type provider = ((ComEventInterfaceAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(ComEventInterfaceAttribute))).EventProvider;
            return (T)providers.GetValue(comObject, o => Activator.CreateInstance(provider,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { o }, null));
        }
    }
}
