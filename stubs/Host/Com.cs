// Stand-in for the host's COM helpers: the running object of a ProgID, as Windows hands it out, and late-bound member access.
using System;
using System.Dynamic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Finkit.ManicTime.Common.Win32.COM
{
    public static class MarshalEx
    {
        [DllImport("ole32.dll", CharSet = CharSet.Unicode)]
        static extern int CLSIDFromProgID(string progId, out Guid clsid);

        [DllImport("oleaut32.dll")]
        static extern int GetActiveObject(ref Guid clsid, IntPtr reserved, [MarshalAs(UnmanagedType.IUnknown)] out object activeObject);

        public static object GetActiveObject(string progId)
        {
            Marshal.ThrowExceptionForHR(CLSIDFromProgID(progId, out var clsid));
            Marshal.ThrowExceptionForHR(GetActiveObject(ref clsid, IntPtr.Zero, out var activeObject));
            return activeObject;
        }
    }

    public static class ReflectionDynamicWrapperExtension
    {
        public static dynamic ToReflectionDynamic(object target) => new ReflectionDynamicWrapper(target);

        class ReflectionDynamicWrapper(object target) : DynamicObject
        {
            public override bool TryGetMember(GetMemberBinder binder, out object result)
            {
                result = target.GetType().InvokeMember(binder.Name, BindingFlags.GetProperty, null, target, null);
                return true;
            }
        }
    }
}
