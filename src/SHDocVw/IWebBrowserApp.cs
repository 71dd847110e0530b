/*
 * Declares the COM interface that IWebBrowser2 extends, adding only Name as its default dispatch
 * member, read through DispId 0; it derives in turn from IWebBrowser.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SHDocVw
{
    [ComImport]
    [TypeIdentifier]
    [Guid("0002DF05-0000-0000-C000-000000000046")]
    [DefaultMember("Name")]
    public interface IWebBrowserApp : IWebBrowser
    {
        [DispId(0)]
        string Name { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [DispId(0)] [return: MarshalAs(UnmanagedType.BStr)] get; }
    }
}
