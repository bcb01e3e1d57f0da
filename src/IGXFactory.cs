/*
 * Declares the abstract factory that callers get through GetInstance, plus the enums, constants
 * and fixed-layout structs that carry values between managed code and unmanaged memory. Pixel
 * formats are built by OR-ing a mono or colour flag, a bits-per-pixel field and a 16-bit
 * identifier from GX_PIXEL_MASK. The interop structs rely on sequential or explicit layout and on
 * MarshalAs sizes, so field order and array lengths fix every byte offset. Several records
 * describe the same kind of frame or device data with different field orders or string handling,
 * so values must be copied between them by name rather than by position.
 */
using System;
using System.Runtime.InteropServices;

namespace GxIAPINET
{
    /// <summary>
    /// The entry point of every caller: GetInstance gives the process-wide factory, which starts
    /// and stops the library, enumerates interfaces and cameras, opens cameras and makes the
    /// image tools.
    /// </summary>
    public abstract class IGXFactory
    {
        /// <summary>
        /// Each call forwards to CGXFactory.GetInstance; this abstract type holds no state of its
        /// own, so which object comes back is decided entirely there.
        /// </summary>
        public static IGXFactory GetInstance()
        {
            return CGXFactory.GetInstance();
        }

        public abstract void Init();
        public abstract void Uninit();
        /// <summary>
        /// The level is a plain uint rather than GX_LOG_TYPE_LIST, so callers cast, and an OR of
        /// several levels fits; for example ERROR | WARN is 0x10 | 0x100 = 0x110.
        /// </summary>
        public abstract void SetLogType(uint emLogType);
        /// <summary>
        /// Passed by ref so the implementation can write the current setting back into the caller's
        /// variable.
        /// </summary>
        public abstract void GetLogType(ref uint emLogType);
        /// <summary>
        /// Two forms share this name: this one writes results into a list that the caller creates
        /// and keeps owning, while the next returns them as an array.
        /// </summary>
        public abstract void UpdateDeviceList(uint nTimeout, System.Collections.Generic.List<IGXDeviceInfo> listDeviceInfo);
        public abstract IGXDeviceInfo[] UpdateDeviceList(uint nTimeout);
        public abstract void UpdateAllDeviceList(uint nTimeout, System.Collections.Generic.List<IGXDeviceInfo> listDeviceInfo);
        /// <summary>
        /// nTLType is a UInt64 rather than GX_TL_TYPE_LIST, so callers cast the enum; OR-ing USB
        /// (1) and U3V (4) gives 5.
        /// </summary>
        public abstract void UpdateAllDeviceListEx(UInt64 nTLType, uint nTimeout, System.Collections.Generic.List<IGXDeviceInfo> listDeviceInfo);
        public abstract void GetAllInterfaceInfo(System.Collections.Generic.List<IGXInterfaceInfo> vectorInterfaceInfo);
        public abstract IGXInterface GetInterface(uint nIndex);
        /// <summary>
        /// The four open methods take the same GX_ACCESS_MODE and differ only in the text that
        /// identifies the camera; GX_OPEN_PARAM below pairs such a text with a GX_OPEN_MODE and an
        /// access mode.
        /// </summary>
        public abstract IGXDevice OpenDeviceByIP(string strIP, GX_ACCESS_MODE emAccessMode);
        public abstract IGXDevice OpenDeviceByMAC(string strMAC, GX_ACCESS_MODE emAccessMode);
        public abstract IGXDevice OpenDeviceBySN(string strSN, GX_ACCESS_MODE emAccessMode);
        public abstract IGXDevice OpenDeviceByUserID(string strUserID, GX_ACCESS_MODE emAccessMode);
        /// <summary>
        /// This and the next two GigE calls name the camera by a MAC address string rather than by
        /// an IGXDevice, so their signatures need no opened device; all addresses are passed as
        /// text.
        /// </summary>
        public abstract void GigEIpConfiguration(string strDeviceMacAddress, GX_IP_CONFIGURE_MODE emIpConfigMode, string strIpAddress, string strSubnetMask, string strDefaultGateway, string strUserID);
        public abstract void GigEForceIp(string strDeviceMacAddress, string strIpAddress, string strSubnetMask, string strDefaultGateway);
        public abstract void GigEResetDevice(string strDeviceMacAddress, GX_RESET_DEVICE_MODE ui32FeatureInfo);
        /// <summary>
        /// pNumResults is passed by ref so the callee can both read and update the count, while
        /// pResults is a bare IntPtr that the marshaller passes through without copying or sizing
        /// any buffer behind it.
        /// </summary>
        public abstract void GigEIssueActionCommand(uint deviceKey, uint groupKey, uint groupMask, string pBroadcastAddress, string pSpecialAddress, uint timeoutMs, ref uint pNumResults, IntPtr pResults);
        public abstract void GigEIssueScheduledActionCommand(uint deviceKey, uint groupKey, uint groupMask, ulong actiontimeNs, string pBroadcastAddress, string pSpecialAddress, uint timeoutMs, ref uint pNumResults, IntPtr pResults);
        public abstract IGXImageFormatConvert CreateImageFormatConvert();
        public abstract IGXImageSpecialFunction CreateImageSpecialFunction();
        public abstract IGXImageProcess CreateImageProcess();
    }

    /// <summary>
    /// Carries no StructLayout attribute, but C# structs default to sequential layout; the string
    /// field marshals as a pointer to a character string rather than as inline characters, and
    /// pszContent is read according to openMode.
    /// </summary>
    internal struct GX_OPEN_PARAM
    {
        public string pszContent;
        public GX_OPEN_MODE openMode;
        public GX_ACCESS_MODE accessMode;
    }

    /// <summary>
    /// nBayerType uses the public GX_PIXEL_COLOR_FILTER, whose values match the internal
    /// GX_PIXEL_COLOR_FILTER_ENTRY one for one, so a cast between the two keeps the meaning.
    /// </summary>
    public struct GX_STATIC_DEFECT_CORRECTION
    {
        public uint nImgWidth;
        public uint nImgHeight;
        public uint nImgOffsetX;
        public uint nImgOffsetY;
        public uint nImgWidthMax;
        public GX_PIXEL_COLOR_FILTER nBayerType;
        public GX_ACTUAL_BITS emActualBits;
    }
    /// <summary>
    /// The struct carries no byte count, so the size of the buffer behind pInputBuffer is implied
    /// only by width, height and format; 640 by 480 at 8 bits per pixel is 307,200 bytes.
    /// </summary>
    public struct GX_IMAGE_INFO
    {
        public IntPtr pInputBuffer;
        public uint nWidth;
        public uint nHeight;
        public GX_PIXEL_FORMAT_ENTRY emSrcFormat;
    }

    /// <summary>
    /// Each value equals its bit count, so it can be used directly in size arithmetic: a row of
    /// 1920 pixels at BPP24 is 1920 × 24 / 8 = 5760 bytes.
    /// </summary>
    internal enum GX_PIXEL_SIZE_ENTRY
    {
        GX_PIXEL_SIZE_BPP8 = 8,
        GX_PIXEL_SIZE_BPP10 = 10,
        GX_PIXEL_SIZE_BPP12 = 12,
        GX_PIXEL_SIZE_BPP16 = 16,
        GX_PIXEL_SIZE_BPP24 = 24,
        GX_PIXEL_SIZE_BPP30 = 30,
        GX_PIXEL_SIZE_BPP32 = 32,
        GX_PIXEL_SIZE_BPP36 = 36,
        GX_PIXEL_SIZE_BPP48 = 48,
        GX_PIXEL_SIZE_BPP64 = 64
    }

    /// <summary>
    /// Despite [Flags], this packs three fields rather than single bits: the top byte is the mono
    /// or colour flag (GX_PIXEL_COLOR_MASK), bits 16 to 23 hold the bit count as a number (12BIT is
    /// 0x0C &lt;&lt; 16), and GX_PIXEL_ID_MASK keeps the low 16 bits. Size values are counts, so
    /// OR-ing two of them yields a third: 8BIT | 16BIT is 0x00180000, the same as 24BIT.
    /// </summary>
    [Flags]
    internal enum GX_PIXEL_MASK: uint
    {
        GX_PIXEL_MONO         = 0x01000000,
        GX_PIXEL_COLOR        = 0x02000000,
        GX_PIXEL_8BIT         = 0x00080000,
        GX_PIXEL_10BIT        = 0x000A0000,
        GX_PIXEL_12BIT        = 0x000C0000,
        GX_PIXEL_14BIT        = 0x000E0000,
        GX_PIXEL_16BIT        = 0x00100000,
        GX_PIXEL_24BIT        = 0x00180000,
        GX_PIXEL_30BIT        = 0x001E0000,
        GX_PIXEL_32BIT        = 0x00200000,
        GX_PIXEL_36BIT        = 0x00240000,
        GX_PIXEL_48BIT        = 0x00300000,
        GX_PIXEL_64BIT        = 0x00400000,
        GX_PIXEL_96BIT        = 0x00600000,
        GX_PIXEL_COLOR_MASK   = 0xFF000000,
        GX_PIXEL_ID_MASK      = 0x0000FFFF
    }

    /// <summary>
    /// Each built value is flag | size | identifier: MONO8 is 0x01000000 | 0x00080000 | 0x0001 =
    /// 0x01080001, so (value &gt;&gt; 16) &amp; 0xFF gives 8 and value &amp; 0xFFFF gives 1. Every
    /// top byte is 0x01 or 0x02, so every value stays below 0x80000000 and also fits a non-negative
    /// Int32.
    /// </summary>
    public enum GX_PIXEL_FORMAT_ENTRY : uint
    {
        GX_PIXEL_FORMAT_UNDEFINED            = 0,
        //Mono Format
        GX_PIXEL_FORMAT_MONO8                = ((uint)GX_PIXEL_MASK.GX_PIXEL_MONO | (uint)GX_PIXEL_MASK.GX_PIXEL_8BIT  | 0x0001),
        GX_PIXEL_FORMAT_MONO8_SIGNED         = ((uint)GX_PIXEL_MASK.GX_PIXEL_MONO | (uint)GX_PIXEL_MASK.GX_PIXEL_8BIT  | 0x0002),
        /// <summary>
        /// The size field records storage per pixel: MONO10 is declared with the 16-bit size
        /// (0x01100003), while MONO10_P uses the 10-bit size (0x010A0046).
        /// </summary>
        GX_PIXEL_FORMAT_MONO10               = ((uint)GX_PIXEL_MASK.GX_PIXEL_MONO | (uint)GX_PIXEL_MASK.GX_PIXEL_16BIT | 0x0003),
        GX_PIXEL_FORMAT_MONO10_P             = ((uint)GX_PIXEL_MASK.GX_PIXEL_MONO | (uint)GX_PIXEL_MASK.GX_PIXEL_10BIT | 0x0046),
        GX_PIXEL_FORMAT_MONO12               = ((uint)GX_PIXEL_MASK.GX_PIXEL_MONO | (uint)GX_PIXEL_MASK.GX_PIXEL_16BIT | 0x0005),
        GX_PIXEL_FORMAT_MONO12_P             = ((uint)GX_PIXEL_MASK.GX_PIXEL_MONO | (uint)GX_PIXEL_MASK.GX_PIXEL_12BIT | 0x0047),
        GX_PIXEL_FORMAT_MONO14               = ((uint)GX_PIXEL_MASK.GX_PIXEL_MONO | (uint)GX_PIXEL_MASK.GX_PIXEL_16BIT | 0x0025),
        GX_PIXEL_FORMAT_MONO14_P             = ((uint)GX_PIXEL_MASK.GX_PIXEL_MONO | (uint)GX_PIXEL_MASK.GX_PIXEL_14BIT | 0x0104),
        GX_PIXEL_FORMAT_MONO16               = ((uint)GX_PIXEL_MASK.GX_PIXEL_MONO | (uint)GX_PIXEL_MASK.GX_PIXEL_16BIT | 0x0007),

        //Bayer Format
        GX_PIXEL_FORMAT_BAYER_BG8            = ((uint)GX_PIXEL_MASK.GX_PIXEL_MONO | (uint)GX_PIXEL_MASK.GX_PIXEL_8BIT  | 0x000B),
        /// <summary>
        /// Bayer entries carry GX_PIXEL_MONO, not GX_PIXEL_COLOR, so a test on the top byte groups
        /// raw Bayer data with monochrome; the colour order lives only in the identifier, e.g.
        /// BAYER_BG10 is 0x0110000F and BAYER_GB10 is 0x0110000E.
        /// </summary>
        GX_PIXEL_FORMAT_BAYER_BG10           = ((uint)GX_PIXEL_MASK.GX_PIXEL_MONO | (uint)GX_PIXEL_MASK.GX_PIXEL_16BIT | 0x000F),
        GX_PIXEL_FORMAT_BAYER_BG10_P         = ((uint)GX_PIXEL_MASK.GX_PIXEL_MONO | (uint)GX_PIXEL_MASK.GX_PIXEL_10BIT | 0x0052),
        GX_PIXEL_FORMAT_BAYER_BG12           = ((uint)GX_PIXEL_MASK.GX_PIXEL_MONO | (uint)GX_PIXEL_MASK.GX_PIXEL_16BIT | 0x0013),
        GX_PIXEL_FORMAT_BAYER_BG12_P         = ((uint)GX_PIXEL_MASK.GX_PIXEL_MONO | (uint)GX_PIXEL_MASK.GX_PIXEL_12BIT | 0x0053),
        GX_PIXEL_FORMAT_BAYER_BG14           = ((uint)GX_PIXEL_MASK.GX_PIXEL_MONO | (uint)GX_PIXEL_MASK.GX_PIXEL_16BIT | 0x010C),
        GX_PIXEL_FORMAT_BAYER_BG14_P         = ((uint)GX_PIXEL_MASK.GX_PIXEL_MONO | (uint)GX_PIXEL_MASK.GX_PIXEL_14BIT | 0x0108),
        GX_PIXEL_FORMAT_BAYER_BG16           = ((uint)GX_PIXEL_MASK.GX_PIXEL_MONO | (uint)GX_PIXEL_MASK.GX_PIXEL_16BIT | 0x0031),

        GX_PIXEL_FORMAT_BAYER_GB8            = ((uint)GX_PIXEL_MASK.GX_PIXEL_MONO | (uint)GX_PIXEL_MASK.GX_PIXEL_8BIT  | 0x000A),
        GX_PIXEL_FORMAT_BAYER_GB10           = ((uint)GX_PIXEL_MASK.GX_PIXEL_MONO | (uint)GX_PIXEL_MASK.GX_PIXEL_16BIT | 0x000E),
        GX_PIXEL_FORMAT_BAYER_GB10_P         = ((uint)GX_PIXEL_MASK.GX_PIXEL_MONO | (uint)GX_PIXEL_MASK.GX_PIXEL_10BIT | 0x0054),
        GX_PIXEL_FORMAT_BAYER_GB12           = ((uint)GX_PIXEL_MASK.GX_PIXEL_MONO | (uint)GX_PIXEL_MASK.GX_PIXEL_16BIT | 0x0012),
        GX_PIXEL_FORMAT_BAYER_GB12_P         = ((uint)GX_PIXEL_MASK.GX_PIXEL_MONO | (uint)GX_PIXEL_MASK.GX_PIXEL_12BIT | 0x0055),
        GX_PIXEL_FORMAT_BAYER_GB14           = ((uint)GX_PIXEL_MASK.GX_PIXEL_MONO | (uint)GX_PIXEL_MASK.GX_PIXEL_16BIT | 0x010B),
        GX_PIXEL_FORMAT_BAYER_GB14_P         = ((uint)GX_PIXEL_MASK.GX_PIXEL_MONO | (uint)GX_PIXEL_MASK.GX_PIXEL_14BIT | 0x0107),
        GX_PIXEL_FORMAT_BAYER_GB16           = ((uint)GX_PIXEL_MASK.GX_PIXEL_MONO | (uint)GX_PIXEL_MASK.GX_PIXEL_16BIT | 0x0030),

        GX_PIXEL_FORMAT_BAYER_GR8            = ((uint)GX_PIXEL_MASK.GX_PIXEL_MONO | (uint)GX_PIXEL_MASK.GX_PIXEL_8BIT  | 0x0008),
        GX_PIXEL_FORMAT_BAYER_GR10           = ((uint)GX_PIXEL_MASK.GX_PIXEL_MONO | (uint)GX_PIXEL_MASK.GX_PIXEL_16BIT | 0x000C),
        GX_PIXEL_FORMAT_BAYER_GR10_P         = ((uint)GX_PIXEL_MASK.GX_PIXEL_MONO | (uint)GX_PIXEL_MASK.GX_PIXEL_10BIT | 0x0056),
        GX_PIXEL_FORMAT_BAYER_GR12           = ((uint)GX_PIXEL_MASK.GX_PIXEL_MONO | (uint)GX_PIXEL_MASK.GX_PIXEL_16BIT | 0x0010),
        GX_PIXEL_FORMAT_BAYER_GR12_P         = ((uint)GX_PIXEL_MASK.GX_PIXEL_MONO | (uint)GX_PIXEL_MASK.GX_PIXEL_12BIT | 0x0057),
        GX_PIXEL_FORMAT_BAYER_GR14           = ((uint)GX_PIXEL_MASK.GX_PIXEL_MONO | (uint)GX_PIXEL_MASK.GX_PIXEL_16BIT | 0x0109),
        GX_PIXEL_FORMAT_BAYER_GR14_P         = ((uint)GX_PIXEL_MASK.GX_PIXEL_MONO | (uint)GX_PIXEL_MASK.GX_PIXEL_14BIT | 0x0105),
        GX_PIXEL_FORMAT_BAYER_GR16           = ((uint)GX_PIXEL_MASK.GX_PIXEL_MONO | (uint)GX_PIXEL_MASK.GX_PIXEL_16BIT | 0x002E),

        GX_PIXEL_FORMAT_BAYER_RG8            = ((uint)GX_PIXEL_MASK.GX_PIXEL_MONO | (uint)GX_PIXEL_MASK.GX_PIXEL_8BIT  | 0x0009),
        GX_PIXEL_FORMAT_BAYER_RG10           = ((uint)GX_PIXEL_MASK.GX_PIXEL_MONO | (uint)GX_PIXEL_MASK.GX_PIXEL_16BIT | 0x000D),
        GX_PIXEL_FORMAT_BAYER_RG10_P         = ((uint)GX_PIXEL_MASK.GX_PIXEL_MONO | (uint)GX_PIXEL_MASK.GX_PIXEL_10BIT | 0x0058),
        GX_PIXEL_FORMAT_BAYER_RG12           = ((uint)GX_PIXEL_MASK.GX_PIXEL_MONO | (uint)GX_PIXEL_MASK.GX_PIXEL_16BIT | 0x0011),
        GX_PIXEL_FORMAT_BAYER_RG12_P         = ((uint)GX_PIXEL_MASK.GX_PIXEL_MONO | (uint)GX_PIXEL_MASK.GX_PIXEL_12BIT | 0x0059),
        GX_PIXEL_FORMAT_BAYER_RG14           = ((uint)GX_PIXEL_MASK.GX_PIXEL_MONO | (uint)GX_PIXEL_MASK.GX_PIXEL_16BIT | 0x010A),
        GX_PIXEL_FORMAT_BAYER_RG14_P         = ((uint)GX_PIXEL_MASK.GX_PIXEL_MONO | (uint)GX_PIXEL_MASK.GX_PIXEL_14BIT | 0x0106),
        GX_PIXEL_FORMAT_BAYER_RG16           = ((uint)GX_PIXEL_MASK.GX_PIXEL_MONO | (uint)GX_PIXEL_MASK.GX_PIXEL_16BIT | 0x002F),

        // RGB format
        GX_PIXEL_FORMAT_RGBA8              = ((uint)GX_PIXEL_MASK.GX_PIXEL_COLOR | (uint)GX_PIXEL_MASK.GX_PIXEL_32BIT | 0x0016),
        /// <summary>
        /// RGB8 is 0x02000000 | 0x00180000 | 0x0014 = 0x02180014; RGB8_PLANAR has the same flag and
        /// size field and differs only in its identifier, 0x0021.
        /// </summary>
        GX_PIXEL_FORMAT_RGB8               = ((uint)GX_PIXEL_MASK.GX_PIXEL_COLOR | (uint)GX_PIXEL_MASK.GX_PIXEL_24BIT | 0x0014),
        GX_PIXEL_FORMAT_RGB8_PLANAR        = ((uint)GX_PIXEL_MASK.GX_PIXEL_COLOR | (uint)GX_PIXEL_MASK.GX_PIXEL_24BIT | 0x0021),
        /// <summary>
        /// The wider RGB and BGR entries all use the 48-bit size field, so RGB10, RGB12, RGB14 and
        /// RGB16 are told apart only by their identifiers.
        /// </summary>
        GX_PIXEL_FORMAT_RGB10              = ((uint)GX_PIXEL_MASK.GX_PIXEL_COLOR | (uint)GX_PIXEL_MASK.GX_PIXEL_48BIT | 0x0018),
        GX_PIXEL_FORMAT_RGB10_PLANAR       = ((uint)GX_PIXEL_MASK.GX_PIXEL_COLOR | (uint)GX_PIXEL_MASK.GX_PIXEL_48BIT | 0x0022),
        GX_PIXEL_FORMAT_RGB12              = ((uint)GX_PIXEL_MASK.GX_PIXEL_COLOR | (uint)GX_PIXEL_MASK.GX_PIXEL_48BIT | 0x001a),
        GX_PIXEL_FORMAT_RGB12_PLANAR       = ((uint)GX_PIXEL_MASK.GX_PIXEL_COLOR | (uint)GX_PIXEL_MASK.GX_PIXEL_48BIT | 0x0023),
        GX_PIXEL_FORMAT_RGB14              = ((uint)GX_PIXEL_MASK.GX_PIXEL_COLOR | (uint)GX_PIXEL_MASK.GX_PIXEL_48BIT | 0x005e),
        GX_PIXEL_FORMAT_RGB16              = ((uint)GX_PIXEL_MASK.GX_PIXEL_COLOR | (uint)GX_PIXEL_MASK.GX_PIXEL_48BIT | 0x0033),
        GX_PIXEL_FORMAT_RGB16_PLANAR       = ((uint)GX_PIXEL_MASK.GX_PIXEL_COLOR | (uint)GX_PIXEL_MASK.GX_PIXEL_48BIT | 0x0024),

        // BGR Format
        GX_PIXEL_FORMAT_BGRA8              = ((uint)GX_PIXEL_MASK.GX_PIXEL_COLOR | (uint)GX_PIXEL_MASK.GX_PIXEL_32BIT | 0x0017),
        GX_PIXEL_FORMAT_BGR8               = ((uint)GX_PIXEL_MASK.GX_PIXEL_COLOR | (uint)GX_PIXEL_MASK.GX_PIXEL_24BIT | 0x0015),
        GX_PIXEL_FORMAT_BGR10              = ((uint)GX_PIXEL_MASK.GX_PIXEL_COLOR | (uint)GX_PIXEL_MASK.GX_PIXEL_48BIT | 0x0019),
        GX_PIXEL_FORMAT_BGR12              = ((uint)GX_PIXEL_MASK.GX_PIXEL_COLOR | (uint)GX_PIXEL_MASK.GX_PIXEL_48BIT | 0x001b),
        GX_PIXEL_FORMAT_BGR14              = ((uint)GX_PIXEL_MASK.GX_PIXEL_COLOR | (uint)GX_PIXEL_MASK.GX_PIXEL_48BIT | 0x004a),
        GX_PIXEL_FORMAT_BGR16              = ((uint)GX_PIXEL_MASK.GX_PIXEL_COLOR | (uint)GX_PIXEL_MASK.GX_PIXEL_48BIT | 0x004b),

        // Monochrome, RGB or BGR
        GX_PIXEL_FORMAT_R8               = ((uint)GX_PIXEL_MASK.GX_PIXEL_MONO | (uint)GX_PIXEL_MASK.GX_PIXEL_8BIT | 0x00C9),
        /// <summary>
        /// R8, G8 and B8 carry the mono flag and 8-bit size, exactly as MONO8 does, so only the
        /// identifiers 0x00C9, 0x00CD and 0x00D1 separate them from it and from each other.
        /// </summary>
        GX_PIXEL_FORMAT_G8               = ((uint)GX_PIXEL_MASK.GX_PIXEL_MONO | (uint)GX_PIXEL_MASK.GX_PIXEL_8BIT | 0x00CD),
        GX_PIXEL_FORMAT_B8               = ((uint)GX_PIXEL_MASK.GX_PIXEL_MONO | (uint)GX_PIXEL_MASK.GX_PIXEL_8BIT | 0x00D1),

        // 3D Format
        GX_PIXEL_FORMAT_COORD3D_ABC32F        = ((uint)GX_PIXEL_MASK.GX_PIXEL_COLOR | (uint)GX_PIXEL_MASK.GX_PIXEL_96BIT | 0x00C0),
        /// <summary>
        /// The 96-bit size field is 0x60 &lt;&lt; 16, so ABC32F_PLANAR is 0x02000000 | 0x00600000 |
        /// 0x00C1 = 0x026000C1 and (value &gt;&gt; 16) &amp; 0xFF yields 96.
        /// </summary>
        GX_PIXEL_FORMAT_COORD3D_ABC32F_PLANAR = ((uint)GX_PIXEL_MASK.GX_PIXEL_COLOR | (uint)GX_PIXEL_MASK.GX_PIXEL_96BIT | 0x00C1),
        GX_PIXEL_FORMAT_COORD3D_C16 = ((uint)GX_PIXEL_MASK.GX_PIXEL_MONO | (uint)GX_PIXEL_MASK.GX_PIXEL_16BIT | 0x00B8),

        // YUV Format
        GX_PIXEL_FORMAT_YCBCR444_8         = ((uint)GX_PIXEL_MASK.GX_PIXEL_COLOR | (uint)GX_PIXEL_MASK.GX_PIXEL_24BIT | 0x005b),
        /// <summary>
        /// The 4:1:1 entries use the 12-bit size field and the 4:2:2 entries the 16-bit one, so the
        /// size field here is an average per pixel rather than a per-sample width.
        /// </summary>
        GX_PIXEL_FORMAT_YCBCR411_8         = ((uint)GX_PIXEL_MASK.GX_PIXEL_COLOR | (uint)GX_PIXEL_MASK.GX_PIXEL_12BIT | 0x005a),
        GX_PIXEL_FORMAT_YCBCR422_8         = ((uint)GX_PIXEL_MASK.GX_PIXEL_COLOR | (uint)GX_PIXEL_MASK.GX_PIXEL_16BIT | 0x003B),

        GX_PIXEL_FORMAT_YCBCR601_444_8     = ((uint)GX_PIXEL_MASK.GX_PIXEL_COLOR | (uint)GX_PIXEL_MASK.GX_PIXEL_24BIT | 0x003d),
        GX_PIXEL_FORMAT_YCBCR601_411_8     = ((uint)GX_PIXEL_MASK.GX_PIXEL_COLOR | (uint)GX_PIXEL_MASK.GX_PIXEL_12BIT | 0x003f),
        GX_PIXEL_FORMAT_YCBCR601_422_8     = ((uint)GX_PIXEL_MASK.GX_PIXEL_COLOR | (uint)GX_PIXEL_MASK.GX_PIXEL_16BIT | 0x003e),

        GX_PIXEL_FORMAT_YCBCR709_444_8     = ((uint)GX_PIXEL_MASK.GX_PIXEL_COLOR | (uint)GX_PIXEL_MASK.GX_PIXEL_24BIT | 0x0040),
        GX_PIXEL_FORMAT_YCBCR709_411_8     = ((uint)GX_PIXEL_MASK.GX_PIXEL_COLOR | (uint)GX_PIXEL_MASK.GX_PIXEL_12BIT | 0x0042),
        GX_PIXEL_FORMAT_YCBCR709_422_8     = ((uint)GX_PIXEL_MASK.GX_PIXEL_COLOR | (uint)GX_PIXEL_MASK.GX_PIXEL_16BIT | 0x0041),

        GX_PIXEL_FORMAT_YUV444_8           = ((uint)GX_PIXEL_MASK.GX_PIXEL_COLOR | (uint)GX_PIXEL_MASK.GX_PIXEL_24BIT | 0x0020),
        GX_PIXEL_FORMAT_YUV411_8           = ((uint)GX_PIXEL_MASK.GX_PIXEL_COLOR | (uint)GX_PIXEL_MASK.GX_PIXEL_12BIT | 0x001E),
        GX_PIXEL_FORMAT_YUV422_8           = ((uint)GX_PIXEL_MASK.GX_PIXEL_COLOR | (uint)GX_PIXEL_MASK.GX_PIXEL_16BIT | 0x0032),
        /// <summary>
        /// Written as a literal rather than built from GX_PIXEL_MASK, so changing the mask
        /// constants leaves this value as it is.
        /// </summary>
        GX_PIXEL_FORMAT_YUV422_8_UYVY      = 0x0210001F,

        //Extra
        GX_PIXEL_FORMAT_MONO10_PACKED        = ((uint)GX_PIXEL_MASK.GX_PIXEL_MONO | (uint)GX_PIXEL_MASK.GX_PIXEL_12BIT | 0x0004),
        /// <summary>
        /// Both packed mono entries use the 12-bit size field: MONO10_PACKED is 0x010C0004 and
        /// MONO12_PACKED is 0x010C0006, so the size field alone does not tell them apart.
        /// </summary>
        GX_PIXEL_FORMAT_MONO12_PACKED        = ((uint)GX_PIXEL_MASK.GX_PIXEL_MONO | (uint)GX_PIXEL_MASK.GX_PIXEL_12BIT | 0x0006),

        GX_PIXEL_FORMAT_BAYER_BG10_PACKED    = ((uint)GX_PIXEL_MASK.GX_PIXEL_MONO | (uint)GX_PIXEL_MASK.GX_PIXEL_12BIT | 0x0029),
        GX_PIXEL_FORMAT_BAYER_BG12_PACKED    = ((uint)GX_PIXEL_MASK.GX_PIXEL_MONO | (uint)GX_PIXEL_MASK.GX_PIXEL_12BIT | 0x002D),

        GX_PIXEL_FORMAT_BAYER_GB10_PACKED    = ((uint)GX_PIXEL_MASK.GX_PIXEL_MONO | (uint)GX_PIXEL_MASK.GX_PIXEL_12BIT | 0x0028),
        GX_PIXEL_FORMAT_BAYER_GB12_PACKED    = ((uint)GX_PIXEL_MASK.GX_PIXEL_MONO | (uint)GX_PIXEL_MASK.GX_PIXEL_12BIT | 0x002C),

        GX_PIXEL_FORMAT_BAYER_GR10_PACKED    = ((uint)GX_PIXEL_MASK.GX_PIXEL_MONO | (uint)GX_PIXEL_MASK.GX_PIXEL_12BIT | 0x0026),
        GX_PIXEL_FORMAT_BAYER_GR12_PACKED    = ((uint)GX_PIXEL_MASK.GX_PIXEL_MONO | (uint)GX_PIXEL_MASK.GX_PIXEL_12BIT | 0x002A),

        GX_PIXEL_FORMAT_BAYER_RG10_PACKED    = ((uint)GX_PIXEL_MASK.GX_PIXEL_MONO | (uint)GX_PIXEL_MASK.GX_PIXEL_12BIT | 0x0027),
        GX_PIXEL_FORMAT_BAYER_RG12_PACKED    = ((uint)GX_PIXEL_MASK.GX_PIXEL_MONO | (uint)GX_PIXEL_MASK.GX_PIXEL_12BIT | 0x002B),

        /// <summary>
        /// YUV420_8_PLANAR (0x020C0040) shares identifier 0x0040 with YCBCR709_444_8 (0x02180040)
        /// and differs only in the size field, so matching on GX_PIXEL_ID_MASK alone cannot
        /// identify a format.
        /// </summary>
        GX_PIXEL_FORMAT_YUV420_8_PLANAR      = ((uint)GX_PIXEL_MASK.GX_PIXEL_COLOR | (uint)GX_PIXEL_MASK.GX_PIXEL_12BIT | 0x0040),

        /// <summary>
        /// Likewise ARGB8 (0x02200018) and RGB10 (0x02300018) share identifier 0x0018, and ABGR8
        /// (0x02200019) and BGR10 (0x02300019) share 0x0019; whole values must be compared.
        /// </summary>
        GX_PIXEL_FORMAT_ARGB8            = ((uint)GX_PIXEL_MASK.GX_PIXEL_COLOR | (uint)GX_PIXEL_MASK.GX_PIXEL_32BIT | 0x0018),
        GX_PIXEL_FORMAT_ABGR8            = ((uint)GX_PIXEL_MASK.GX_PIXEL_COLOR | (uint)GX_PIXEL_MASK.GX_PIXEL_32BIT | 0x0019),

        // 3D coordinate mode.
        GX_PIXEL_FORMAT_COORD3D_C16_I16 = 0x0110FF02,
        /// <summary>
        /// Like YUV422_8_UYVY, these three are literals and do not follow from the mask constants.
        /// </summary>
        GX_PIXEL_FORMAT_COORD3D_C16_S16 = 0x0110FF03,
        GX_PIXEL_FORMAT_COORD3D_C16_I16_S16 = 0x0110FF04,

    }

    /// <summary>
    /// Values match GX_PIXEL_COLOR_FILTER member for member, so
    /// (GX_PIXEL_COLOR_FILTER)GX_COLOR_FILTER_BAYER_GR is BAYERGR, both 3.
    /// </summary>
    internal enum GX_PIXEL_COLOR_FILTER_ENTRY
    {
        GX_COLOR_FILTER_NONE = 0,
        GX_COLOR_FILTER_BAYER_RG = 1,
        GX_COLOR_FILTER_BAYER_GB = 2,
        GX_COLOR_FILTER_BAYER_GR = 3,
        GX_COLOR_FILTER_BAYER_BG = 4
    }

    public enum GX_PIXEL_COLOR_FILTER
    {
        NONE = 0,
        BAYERRG = 1,
        BAYERGB = 2,
        BAYERGR = 3,
        BAYERBG = 4
    }

    internal enum GX_OPEN_MODE
    {
        GX_OPEN_SN = 0,
        GX_OPEN_IP = 1,
        GX_OPEN_MAC = 2,
        GX_OPEN_INDEX = 3,
        GX_OPEN_USERID = 4
    }

    public enum GX_IP_CONFIGURE_MODE
    {
        IP_CONFIGURE_LLA = 4,
        IP_CONFIGURE_STATIC_IP = 5,
        IP_CONFIGURE_DHCP = 6,
        IP_CONFIGURE_DEFAULT = 7
    }

    /// <summary>
    /// Apart from OFF, each level is 1 shifted left by a multiple of four (1, 0x10, 0x100, up to
    /// 0x100000), so the levels never overlap and an OR of several keeps each one recoverable.
    /// </summary>
    public enum GX_LOG_TYPE_LIST
    {
        GX_LOG_TYPE_OFF   = 0,
        GX_LOG_TYPE_FATAL = 0x00000001 << 0,
        GX_LOG_TYPE_ERROR = 0x00000001 << 4,
        GX_LOG_TYPE_WARN  = 0x00000001 << 8,
        GX_LOG_TYPE_INFO  = 0x00000001 << 12,
        GX_LOG_TYPE_DEBUG = 0x00000001 << 16,
        GX_LOG_TYPE_TRACE = 0x00000001 << 20
    }

    internal enum GX_NODE_ACCESS_MODE
    {
        GX_NODE_ACCESS_MODE_NI = 0,
        GX_NODE_ACCESS_MODE_NA = 1,
        GX_NODE_ACCESS_MODE_WO = 2,
        GX_NODE_ACCESS_MODE_RO = 3,
        GX_NODE_ACCESS_MODE_RW = 4,
        GX_NODE_ACCESS_MODE_UNDEF = 5
    }

    public enum GX_RESET_DEVICE_MODE
    {
        GX_MANUFACTURER_SPECIFIC_RECONNECT  = 0x00000001,    ///< specific reset device
        GX_MANUFACTURER_SPECIFIC_RESET      = 0x00000002     ///<Manufacturer specific
    }

    /// <summary>
    /// Apart from UNKNOWN, each value is a power of two (1, 2, 4, 8, 16), so types can be combined by
    /// OR.
    /// </summary>
    public enum GX_TL_TYPE_LIST
    {
        GX_TL_TYPE_UNKNOWN = 0,
        GX_TL_TYPE_USB = 1,
        GX_TL_TYPE_GEV = 2,
        GX_TL_TYPE_U3V = 4,
        GX_TL_TYPE_CXP = 8,
        GX_TL_TYPE_CL = 16
    }

    /// <summary>
    /// The 16-byte array is marshalled inline, so Status follows at offset 16 and each record takes
    /// 20 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct GX_GIGE_ACTION_COMMAND_RESULT
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] DeviceAddress;
        public Int32 Status;
    }

    /// <summary>
    /// Sequential layout puts pBuffer at offset 8 after the 8-byte Address; Size then sits at 16 in
    /// a 64-bit process (24 bytes in all with padding) or at 12 in a 32-bit one (16 bytes).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct GX_REGISTER_STACK_ENTRY
    {
        public UInt64 Address;
        public IntPtr pBuffer;
        public UInt32 Size;
    }

    /// <summary>
    /// The header is emTLayerType plus four reserved UInt32 values; the union that follows is
    /// marshalled at whatever offset its alignment requires.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct GX_INTERFACE_INFO
    {
        public GX_TL_TYPE_LIST emTLayerType;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public UInt32[] nReserved;

        public IFInfo ifInfo;

        /// <summary>
        /// All five fields start at offset 0, so they are alternative views of the same bytes and
        /// the marshalled union is as large as its largest member.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct IFInfo
        {
            [FieldOffset(0)]
            public GX_CXP_INTERFACE_INFO stCXPIFInfo;

            [FieldOffset(0)]
            public GX_GEV_INTERFACE_INFO stGEVIFInfo;

            [FieldOffset(0)]
            public GX_U3V_INTERFACE_INFO stU3VIFInfo;

            [FieldOffset(0)]
            public GX_USB_INTERFACE_INFO stUSBIFInfo;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            [FieldOffset(0)]
            public UInt32[] nReserved;
        }
    }

    /// <summary>
    /// Has one more reserved UInt32 than GX_INTERFACE_INFO, so the two headers differ in length and
    /// neither record can be read with the other's layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct GX_INTERFACE_SPECIAL_INFO
    {
        public GX_TL_TYPE_LIST emTLayerType;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public UInt32[] nReserved;

        public IFInfo ifInfo;

        /// <summary>
        /// Size = 1024 keeps the union at 1024 bytes, four times the size of the one in
        /// GX_INTERFACE_INFO. A reserved array at offset 0 would share the managed slot of every
        /// member's chModelName and, marshalled last, replace the model name.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 1024)]
        public struct IFInfo
        {
            [FieldOffset(0)]
            public GX_CXP_SPECIAL_INTERFACE_INFO stCXPIFInfo;

            [FieldOffset(0)]
            public GX_GEV_SPECIAL_INTERFACE_INFO stGEVIFInfo;

            [FieldOffset(0)]
            public GX_U3V_SPECIAL_INTERFACE_INFO stU3VIFInfo;

            [FieldOffset(0)]
            public GX_USB_SPECIAL_INTERFACE_INFO stUSBIFInfo;
        }
    }

    /// <summary>
    /// Three 64-byte text fields and a 256-byte description make 448 bytes, and the 64 reserved
    /// UInt32 values add 256 more, 704 bytes in all; text stays as raw bytes and decoding is left
    /// to the reader.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct GX_GEV_INTERFACE_INFO
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[] chInterfaceID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[] chDisplayName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[] chSerialNumber;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_256)]
        public Byte[] szDescription;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public UInt32[] nReserved;
    }

    /// <summary>
    /// Each single-element array marshals as one inline value, so nCurrentIp[0] and the other [0]
    /// elements hold the numbers; the four UInt32 fields take offsets 0 to 15.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct GX_GEV_DEVICE_INFO
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public UInt32[] nCurrentIp;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public UInt32[] nCurrentSubNetMask;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public UInt32[] nDefaultGateWay;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public UInt32[] nNetExport;
        /// <summary>
        /// After four 4-byte fields the UInt64 starts at offset 16, already 8-aligned, so no
        /// padding is inserted; six 64-byte text fields then run from 24 to 408 and the reserved
        /// words end the record at 664 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public UInt64[] nMacAddress;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[] chVendorName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[] chModelName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[] chManufacturerInfo;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[] chDeviceVersion;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[] chSerialNumber;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[] chUserDefinedName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public UInt32[] nReserved;
    }

    /// <summary>
    /// Offsets: four 64-byte text fields and the 256-byte description fill 0 to 511, the four
    /// UInt32 values take 512 to 527, nMacAddress sits at 528 and the reserved words end at 792,
    /// inside the 1024 bytes the special union reserves.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct GX_GEV_SPECIAL_INTERFACE_INFO
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[] chModelName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[] chInterfaceID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[] chDisplayName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public Byte[] chSerialNumber;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_256)]
        public Byte[] szDescription;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public UInt32[] nIp;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public UInt32[] nSubNetMask;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public UInt32[] nGateWay;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public UInt32[] nNop;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public UInt64[] nMacAddress;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public UInt32[] nReserved;
    }
    /// <summary>
    /// Unlike the byte-array records, text here uses ByValTStr, so the marshaller turns each fixed
    /// buffer into a string when reading; with the default Ansi character set each field spans
    /// SizeConst bytes, seven of 64 and one of 128 for chDisplayName, 576 bytes before the reserved
    /// words.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct GX_FULL_CXP_DEVICE_INFO
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public string chVendorName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst =GX_INFO_LENGTH.BYTE_64)]
        public string chModelName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public string chSerialNumber;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst =GX_INFO_LENGTH.BYTE_128)]
        public string chDisplayName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst =GX_INFO_LENGTH.BYTE_64)]
        public string chDeviceID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public string chManufacturerInfo;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public string chDeviceVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public string chUserDefinedName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public UInt32[] nReserved;
    }

    /// <summary>
    /// The string order differs from GX_GEV_DEVICE_INFO: there, serial number comes after device
    /// version, here it follows model name, and display name and device ID are added, so copying
    /// fields by position between the two would mismatch them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct GX_FULL_GEV_DEVICE_INFO
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public UInt32[] nCurrentIp;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public UInt32[] nCurrentSubNetMask;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public UInt32[] nDefaultGateWay;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public UInt32[] nNetExport;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public UInt64[] nMacAddress;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public string chVendorName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public string chModelName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public string chSerialNumber;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_128)]
        public string chDisplayName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public string chDeviceID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public string chManufacturerInfo;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public string chDeviceVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public string chUserDefinedName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public UInt32[] nReserved;
    }

    /// <summary>
    /// Same field list, types and sizes as GX_FULL_CXP_DEVICE_INFO, 832 bytes with the reserved
    /// words, but declared separately, so a change to one does not reach the other.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct GX_FULL_U3V_DEVICE_INFO
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public string chVendorName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public string chModelName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public string chSerialNumber;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_128)]
        public string chDisplayName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public string chDeviceID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public string chManufacturerInfo;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public string chDeviceVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public string chUserDefinedName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public UInt32[] nReserved;
    }

    /// <summary>
    /// Also matches the CXP and U3V records field for field; any edit must be repeated in each
    /// declaration by hand.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct GX_FULL_USB_DEVICE_INFO
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public string chVendorName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public string chModelName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public string chSerialNumber;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_128)]
        public string chDisplayName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public string chDeviceID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public string chManufacturerInfo;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public string chDeviceVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public string chUserDefinedName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = GX_INFO_LENGTH.BYTE_64)]
        public UInt32[] nReserved;
    }

    /// <summary>
    /// These constants feed MarshalAs SizeConst, which counts elements, not bytes: a byte array
    /// sized BYTE_64 takes 64 bytes, but a UInt32 array sized BYTE_64, as in several nReserved
    /// fields, takes 256.
    /// </summary>
    internal struct GX_INFO_LENGTH
    {
        public const int BYTE_16  = 16;  // Length: 16 bytes
        public const int BYTE_64  = 64;  // Type length: 64 bytes
        public const int BYTE_128 = 128; // Type length: 128 bytes
        public const int BYTE_256 = 256; // Type length: 256 bytes
    }


    /// <summary>
    /// No StructLayout attribute, but the C# default is sequential: four Int64 values take 32 bytes
    /// and the 16 reserved Int32 values add 64, 96 bytes in all.
    /// </summary>
    internal struct GX_INT_VALUE
    {
        public Int64 nCurValue;
        public Int64 nMin;
        public Int64 nMax;
        public Int64 nInc;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public Int32[] reserved;
    }

    /// <summary>
    /// The inline string occupies 256 bytes under the default Ansi character set, so nMaxLength
    /// lands at offset 256, already 8-aligned, and the record is 280 bytes.
    /// </summary>
    internal struct GX_STRING_VALUE
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string strCurValue;
        public Int64 nMaxLength;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public Int32[] reserved;
    }

    /// <summary>
    /// In a 64-bit process pUserParam takes 0 to 7, status 8 to 11, four bytes of padding align
    /// pImgBuf to 16, the four Int32 values run 24 to 39, nFrameID and nTimestamp sit at 40 and 48,
    /// and reserved at 56; reordering fields shifts all of these.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct GX_FRAME_CALLBACK_PARAM
    {
        public IntPtr pUserParam;
        public GX_FRAME_STATUS_LIST status;
        public IntPtr pImgBuf;
        public Int32 nImgSize;
        public Int32 nWidth;
        public Int32 nHeight;
        public Int32 nPixelFormat;
        public UInt64 nFrameID;
        public UInt64 nTimestamp;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public Int32[] reserved;
    }

    /// <summary>
    /// Field order differs from GX_FRAME_CALLBACK_PARAM: status comes first, nImgSize follows
    /// nPixelFormat instead of preceding nWidth, and pUserParam moves near the end, so the two must
    /// be mapped field by field.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct GX_FRAME_DATA
    {
        public GX_FRAME_STATUS_LIST nStatus;
        public IntPtr pImgBuf;
        public Int32 nWidth;
        public Int32 nHeight;
        /// <summary>
        /// Stored as Int32, but every pixel-format value is below 0x80000000, so a cast to
        /// GX_PIXEL_FORMAT_ENTRY keeps it intact, e.g. 0x02180014 for RGB8.
        /// </summary>
        public Int32 nPixelFormat;
        public Int32 nImgSize;
        public UInt64 nFrameID;
        public UInt64 nTimestamp;
        public IntPtr pUserParam;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public Int32[] reserved;
    }

    /// <summary>
    /// The enum has int as its underlying type, so the status field takes 4 bytes in each frame
    /// struct.
    /// </summary>
    public enum GX_FRAME_STATUS_LIST
    {
        GX_FRAME_STATUS_SUCCESS = 0,
        GX_FRAME_STATUS_INCOMPLETE = -1
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct GX_FRAME_BUFFER
    {
        public UInt64 nFrameID;
        public UInt64 nTimestamp;        
        public UInt64 nBufID;
        /// <summary>
        /// Held as a UInt64 rather than IntPtr, so it occupies 8 bytes in both 32-bit and 64-bit
        /// processes and must be converted, e.g. new IntPtr((long)pImgBuf), before use as a
        /// pointer.
        /// </summary>
        public UInt64 pImgBuf;
        public GX_FRAME_STATUS_LIST nStatus;
        public UInt32 nWidth;
        public UInt32 nHeight;
        public UInt32 nPixelFormat;
        public UInt32 nImgSize;   
        public UInt32 nOffsetX;
        public UInt32 nOffsetY;
        /// <summary>
        /// The eight 4-byte fields before it end at offset 60; in a 64-bit process this pointer is
        /// padded to 64, in a 32-bit one it stays at 60.
        /// </summary>
        public IntPtr pUserParam;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 23)]
        public UInt32[] reserved;
    }
}
