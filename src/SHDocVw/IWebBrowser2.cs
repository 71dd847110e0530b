/*
 * Declares a COM-imported browser interface, identified by its GUID, through which managed code
 * reads three string properties of a live browser object; each getter is supplied by the runtime's
 * COM interop, and its BSTR result is marshalled to a .NET string.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SHDocVw
{
    [ComImport]
    [DefaultMember("Name")]
    [TypeIdentifier]
    [Guid("D30C1661-CDAF-11D0-8A3E-00C04FC9E26E")]
    public interface IWebBrowser2 : IWebBrowserApp
    {
        [DispId(211)]
        string LocationURL { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [DispId(211)] [return: MarshalAs(UnmanagedType.BStr)] get; }

        /// <summary>
        /// DispId 0 makes Name the default dispatch member, matching the DefaultMember attribute on
        /// the interface.
        /// </summary>
        [DispId(0)]
        string Name { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [DispId(0)] [return: MarshalAs(UnmanagedType.BStr)] get; }

        [DispId(400)]
        string FullName { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [DispId(400)] [return: MarshalAs(UnmanagedType.BStr)] get; }
    }
}
