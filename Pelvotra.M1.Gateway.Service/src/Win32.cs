using System;

namespace Pelvotra.M1.Gateway.Service
{
    /// <summary>Windows service control declarations the service keeps a handler field of.</summary>
    public static class Win32
    {
        public delegate int ServiceControlHandlerEx(int control, int eventType, IntPtr eventData, IntPtr context);
    }
}
