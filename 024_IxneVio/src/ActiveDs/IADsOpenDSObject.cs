/*
 * Declares a COM interface, identified by its GUID, whose one call takes a distinguished name,
 * user name, password and reserved integer as BSTR strings and returns a late-bound IDispatch
 * object as dynamic.
 */
namespace ActiveDs {
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    [ComImport]
    [TypeIdentifier]
    [Guid("DDF2891E-0F9C-11D0-8AD4-00C04FD8D503")]
    public interface IADsOpenDSObject {
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        dynamic OpenDSObject([MarshalAs(UnmanagedType.BStr), In] string lpszDNName, [MarshalAs(UnmanagedType.BStr), In] string lpszUserName, [MarshalAs(UnmanagedType.BStr), In] string lpszPassword, [In] int lnReserved);
    }
}
