/*
 * Decides whether an OpenTK joystick is an Xbox 360 controller by querying the Windows multimedia
 * joystick capabilities. OpenTK's non-public device Id is read through reflection and passed to
 * joyGetDevCaps. That call fills a JoyCaps structure, whose manufacturer and product IDs are
 * compared against a fixed list. A null device, a native error or any exception, including a
 * missing Id property, yields false.
 */
using OpenTK.Input;
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace ARPGGame
{
    static class XboxControllerDetection
    {
        public static bool IsXbox360Controller(JoystickDevice device)
        {
            try
            {
                if (device == null)
                    return false;
                // Get opentk joystick device's id by reflection :/
                int id = (int)device.GetType().GetProperty("Id", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(device, null);
                // Call joyGetDevCaps. Device id is directly mapped from opentk.
                JoyCaps c;
                // The size argument must equal the marshaled size of the managed layout, which is
                // why SizeInBytes is passed here.
                JoystickError err =
                    UnsafeNativeMethods.joyGetDevCaps(id, out c, JoyCaps.SizeInBytes);
                // Any non-zero result, such as Unplugged, means the caps were not filled and the
                // device is rejected.
                if (err != JoystickError.NoError)
                    return false;

                // Both IDs are logged for every device that answers, whether it matches or not.
                DortaZa.Drawing.ResourceContext.Log("USB Controller device ID: " + c.Mid+" : "+c.ProductId); 
                // Manufacturer ID = 1118 = 0x045E = Microsoft Corporation
                if (c.Mid == 1118)
                {
                    /* 654 = Microsoft Xbox 360 Controller for Windows
                       655 = Microsoft Xbox 360 Wireless Receiver for Windows
                       657 = Microsoft Wireless Receiver for Windows (Model 1678)
                       658 = Microsoft Xbox 360 Wireless Controller for Windows
                       1817 = Microsoft Xbox 360 Wireless Receiver for Windows
                       673 = Microsoft Xbox 360 Wireless Controller for Windows
                    */
                    if (c.ProductId == 654 || 
                        c.ProductId == 655 ||
                        c.ProductId == 657 ||
                        c.ProductId == 658 ||
                        c.ProductId == 1817 ||
                        c.ProductId == 673)
                        return true;
                }
                // Devices from other manufacturers, and Microsoft devices with unlisted product
                // IDs, fall through to here.
                return false;
            }catch(Exception)
            {
               // Every exception, whether from reflection or from the native call, is treated as
               // not an Xbox 360 controller.
               return false;
            }
        }

        enum JoystickError : uint
        {
            NoError = 0,
            InvalidParameters = 165, // 0xA5, JOYERR_PARMS
            NoCanDo = 166, // 0xA6, JOYERR_NOCANDO
            Unplugged = 167, // 0xA7, JOYERR_UNPLUGGED
        }

        [Flags]
        enum JoystCapsFlags : int
        {
            HasZ = 1,//JOYCAPS_HASZ
            HasR = 2,//JOYCAPS_HASR 
            HasU = 4,//JOYCAPS_HASU
            HasV = 8,//JOYCAPS_HASV
            HasPov = 22,//JOYCAPS_HASPOV
            HasPov4Dir = 50,//JOYCAPS_POV4DIR 
            HasPovContinuous = 100//JOYCAPS_POVCTS  
        }

        /// <summary>
        /// Fields are marshaled in declaration order, so their order and types must match the
        /// native JOYCAPS structure for joyGetDevCaps to fill them correctly.
        /// </summary>
        struct JoyCaps
        {
            public ushort Mid;
            public ushort ProductId;
            /// <summary>
            /// A fixed-length inline buffer of 32 characters, copied to a managed string on return.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string ProductName;
            public int XMin;
            public int XMax;
            public int YMin;
            public int YMax;
            public int ZMin;
            public int ZMax;
            public int NumButtons;
            public int PeriodMin;
            public int PeriodMax;
            public int RMin;
            public int RMax;
            public int UMin;
            public int UMax;
            public int VMin;
            public int VMax;
            public JoystCapsFlags Capabilities;
            public int MaxAxes;
            public int NumAxes;
            public int MaxButtons;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string RegKey;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string OemVxD;
            /// <summary>
            /// Computed once in the static constructor from the marshaled layout, including the
            /// fixed string buffers.
            /// </summary>
            public static readonly int SizeInBytes;

            static JoyCaps()
            {
                SizeInBytes = Marshal.SizeOf(default(JoyCaps));
            }
        }

        static class UnsafeNativeMethods
        {
            /// <summary>
            /// Entry point in Winmm.dll; the out parameter receives the filled structure.
            /// </summary>
            [DllImport("Winmm.dll")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            public static extern JoystickError joyGetDevCaps(int uJoyID, out JoyCaps pjc, int cbjc);
        }

    }
}
