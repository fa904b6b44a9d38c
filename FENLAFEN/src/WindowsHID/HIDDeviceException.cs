/*
 * Exception whose GenerateWithWinError helper appends the value of Marshal.GetLastWin32Error, as
 * eight uppercase hex digits, to the given message.
 */
using System;
using static FENLAFEN.Win32.Win32Device;

namespace FENLAFEN.WindowsHID
{
    class HIDDeviceException : ApplicationException
    {
        internal HIDDeviceException(string strMessage) : base(strMessage)
        {

        }

        static internal HIDDeviceException GenerateWithWinError(string strMessage)
        {
            return new HIDDeviceException(
                String.Format("Msg:{0} WinEr:{1:X8}", strMessage,
                System.Runtime.InteropServices.Marshal.GetLastWin32Error()));
        }
    }
}
