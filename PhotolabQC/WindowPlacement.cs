/*
 * Saves and restores a window's size, position and state as XML by serializing the Win32
 * WINDOWPLACEMENT structure. It uses NativeMethods' GetWindowPlacement and SetWindowPlacement.
 * GetPlacement produces the string a caller stores, and SetPlacement later reads it back through
 * the same shared XmlSerializer. The Window extension overloads take the handle from
 * WindowInteropHelper, which is zero before the window's source exists.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using System.Xml;
using System.Xml.Serialization;

namespace PhotoLabQc;

public static class WindowPlacement
{
    private const int SW_SHOWNORMAL = 1;
    private const int SW_SHOWMINIMIZED = 2;

    private static readonly Encoding encoding = new UTF8Encoding();
    private static readonly XmlSerializer serializer = new XmlSerializer(typeof(WINDOWPLACEMENT));

    /// <summary>
    ///     Sets the window placement.
    /// </summary>
    /// <param name="windowHandle">The window handle.</param>
    /// <param name="placementXml">The placement XML.</param>
    public static void SetPlacement(IntPtr windowHandle, string placementXml)
    {
        // Null or empty XML, for example when nothing has been saved yet, leaves the window as it
        // is.
        if (string.IsNullOrEmpty(placementXml)) return;

        var b = encoding.GetBytes(placementXml);

        try
        {
            WINDOWPLACEMENT xmlPlacement;
            using (var stream = new MemoryStream(b))
            {
                var obj = serializer.Deserialize(stream);
                if (obj == null) return;
                xmlPlacement = (WINDOWPLACEMENT)obj;
            }

            // Win32 requires length to equal the structure size, so it is set here rather than
            // taken from the stored XML.
            xmlPlacement.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
            xmlPlacement.flags = 0;
            // A window saved while minimized is restored in its normal state, so it does not
            // reopen minimized.
            xmlPlacement.showCmd = xmlPlacement.showCmd == SW_SHOWMINIMIZED ? SW_SHOWNORMAL : xmlPlacement.showCmd;
            NativeMethods.SetWindowPlacement(windowHandle, ref xmlPlacement);
        }
        catch (InvalidOperationException)
        {
            // Parsing placement XML failed. Fail silently.
        }
    }

    /// <summary>
    ///     Gets the window placement.
    /// </summary>
    /// <param name="windowHandle">The window handle.</param>
    public static string GetPlacement(IntPtr windowHandle)
    {
        var placement = new WINDOWPLACEMENT();
        // Failure throws instead of returning empty XML, so callers saving placement on close must
        // expect an exception.
        if (!NativeMethods.GetWindowPlacement(windowHandle, out placement))
            throw new Exception("Cannot get placement");

        MemoryStream? ms = null;
        try
        {
            ms = new MemoryStream();
            using (var xmlTextWriter = new XmlTextWriter(ms, Encoding.UTF8))
            {
                serializer.Serialize(xmlTextWriter, placement);
                var xmlBytes = ms.ToArray();
                return encoding.GetString(xmlBytes);
            }
        }
        finally
        {
            ms?.Dispose();
        }
    }

    public static void SetPlacement(this Window window, string placementXml)
    {
        // The handle is IntPtr.Zero until the window's source is created, so calling this before
        // SourceInitialized passes a zero handle.
        SetPlacement(new WindowInteropHelper(window).Handle, placementXml);
    }

    public static string GetPlacement(this Window window)
    {
        return GetPlacement(new WindowInteropHelper(window).Handle);
    }
}
