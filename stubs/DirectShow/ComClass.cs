// Stands in for COM activation of the DirectShow classes the library creates with new and frees
// with Marshal.ReleaseComObject (FilterGraph, MediaDet). Mono takes a class derived from a
// ComImport class for a COM class: new asks ExtensibleClassFactory for the object's IUnknown,
// given here over the COM callable wrapper of the managed object doing the work, and hands back a
// runtime callable wrapper, which Marshal.ReleaseComObject accepts. As a COM class's last Release
// destroys it, the wrapper's last release frees that object (IDisposable): a graph left running or
// paused stops, and libvlc threads it had attached to the runtime end rather than keep it alive.
using System;
using System.Runtime.InteropServices;
using System.Threading;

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
            ExtensibleClassFactory.RegisterObjectCreationCallback(outer => new Unknown(create()).Pointer);
        }

        /// <summary>
        /// An IUnknown whose interfaces come from the object's COM callable wrapper, counting its
        /// own references.
        /// </summary>
        private class Unknown
        {
            private delegate int QueryInterfaceMethod(IntPtr self, ref Guid iid, out IntPtr itf);
            private delegate int CountMethod(IntPtr self);

            public readonly IntPtr Pointer = Marshal.AllocHGlobal(4 * IntPtr.Size);
            private readonly object target;
            private readonly IntPtr ccw;
            private readonly Delegate[] methods;
            private GCHandle alive;
            private int count = 1;

            public Unknown(object target)
            {
                this.target = target;
                ccw = Marshal.GetIUnknownForObject(target);
                methods = new Delegate[] { (QueryInterfaceMethod)QueryInterface, (CountMethod)AddRef, (CountMethod)Release };
                Marshal.WriteIntPtr(Pointer, Pointer + IntPtr.Size);
                for (var i = 0; i < methods.Length; i++)
                {
                    Marshal.WriteIntPtr(Pointer, (i + 1) * IntPtr.Size, Marshal.GetFunctionPointerForDelegate(methods[i]));
                }
                alive = GCHandle.Alloc(this);
            }

            private int QueryInterface(IntPtr self, ref Guid iid, out IntPtr itf)
            {
                return Marshal.QueryInterface(ccw, ref iid, out itf);
            }

            private int AddRef(IntPtr self)
            {
                return Interlocked.Increment(ref count);
            }

            private int Release(IntPtr self)
            {
                var left = Interlocked.Decrement(ref count);
                if (left == 0)
                {
                    Marshal.Release(ccw);
                    (target as IDisposable)?.Dispose();
                    Marshal.FreeHGlobal(Pointer);
                    alive.Free();
                }
                return left;
            }
        }
    }
}
