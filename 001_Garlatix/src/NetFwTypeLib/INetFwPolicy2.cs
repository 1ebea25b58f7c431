using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NetFwTypeLib
{
    /// <summary>
    /// Declares only the Rules property of the Windows Firewall policy interface; the Guid and the
    /// DispId must match that interface. The gap placeholder stands for the 11 members before Rules,
    /// so that Rules is called through its own vtable slot.
    /// </summary>
    [ComImport]
    [Guid("98325047-C671-4174-8D81-DEFCD3F03186")]
    [TypeIdentifier]
    public interface INetFwPolicy2
    {
        void _VtblGap1_11();

        [DispId(7)]
        INetFwRules Rules
        {
            [DispId(7)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
        }
    }
}
