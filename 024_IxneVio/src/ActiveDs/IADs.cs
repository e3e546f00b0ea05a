namespace ActiveDs {
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// COM import of the ADSI directory object interface, as far as the callers use it: Get reads
    /// one attribute of the bound object (e.g. a naming context of RootDSE). The eight slots
    /// before Get (Name, Class, GUID, ADsPath, Parent, Schema, GetInfo, SetInfo) are not called
    /// and are kept as a vtable gap.
    /// </summary>
    [ComImport]
    [TypeIdentifier]
    [Guid("FD8256D0-FD15-11CE-ABC4-02608C9E7553")]
    public interface IADs {
        void _VtblGap1_8();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        dynamic Get([MarshalAs(UnmanagedType.BStr), In] string bstrName);
    }
}
