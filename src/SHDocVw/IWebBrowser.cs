using System.Runtime.InteropServices;

namespace SHDocVw
{
    /// <summary>
    /// The root of the browser interfaces; only its GUID is needed, as the members used are
    /// declared on IWebBrowser2.
    /// </summary>
    [ComImport]
    [TypeIdentifier]
    [Guid("EAB22AC1-30C1-11CF-A7EB-0000C05BAE0B")]
    public interface IWebBrowser
    {
    }
}
