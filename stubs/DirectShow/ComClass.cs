// Stands in for COM activation of the DirectShow classes the library creates with new and frees
// with Marshal.ReleaseComObject (FilterGraph, MediaDet). Mono takes a class derived from a
// ComImport class for a COM class: new asks ExtensibleClassFactory for the object's IUnknown,
// given here as the COM callable wrapper of the managed object doing the work, and hands back a
// runtime callable wrapper, which Marshal.ReleaseComObject accepts.
using System;
using System.Runtime.InteropServices;

namespace Brarovo.VideoUtils.DirectShow
{
    [ComImport, Guid("ca98f0bc-0d93-497a-a839-c73ad470e0db")]
    public class ComClass
    {
    }

    internal static class ComActivation
    {
        private delegate void Constructor(IntPtr self);

        // The C# compiler leaves ComClass's constructor to the runtime; registered as a no-op, Mono
        // neither warns that it is missing nor is the wrapper affected.
        private static readonly Constructor NoOp = self => { };
        private static bool constructorRegistered;

        [DllImport("__Internal")]
        private static extern void mono_add_internal_call(string name, IntPtr method);

        /// <summary>
        /// Called from the static constructor of a class derived from ComClass: each new instance
        /// of it wraps a new object from create.
        /// </summary>
        public static void Register(Func<object> create)
        {
            lock (NoOp)
            {
                if (!constructorRegistered)
                {
                    mono_add_internal_call(typeof(ComClass).FullName + "::.ctor", Marshal.GetFunctionPointerForDelegate(NoOp));
                    constructorRegistered = true;
                }
            }
            ExtensibleClassFactory.RegisterObjectCreationCallback(outer => Marshal.GetIUnknownForObject(create()));
        }
    }
}
