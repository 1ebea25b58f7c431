using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NetFwTypeLib
{
    /// <summary>
    /// An enumerable rule collection; only the lookup by rule name is declared, and it is the only
    /// member used here. The gap placeholder stands for Count, Add and Remove before it.
    /// </summary>
    [Guid("9C4C6277-5027-441E-AFAE-CA1F542DA009")]
    [ComImport]
    [TypeIdentifier]
    public interface INetFwRules : IEnumerable
    {
        void _VtblGap1_3();

        [DispId(4)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        INetFwRule Item([In][MarshalAs(UnmanagedType.BStr)] string Name);
    }
}
