/*
 * Checks the factory's image tools on tiny hand-built buffers: format conversion (demosaicing,
 * valid-bit windows, unpacking, channel swap, flipping, alpha), the converter's parameter checks,
 * static defect correction, LUT calculation and reading, and image improvement with gamma and
 * contrast. Every native buffer comes from Alloc, which records it so Dispose can free it before
 * Uninit. Expected bytes are worked out by hand, and several comments trace them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;
using static GxIAPINET.GX_PIXEL_FORMAT_ENTRY;
using static GxIAPINET.GX_VALID_BIT_LIST;
using static GxIAPINET.GX_BAYER_CONVERT_TYPE_LIST;

namespace GxIAPINET.Tests;

/// <summary>
/// Small images built here, checked pixel by pixel against values worked out by hand from the
/// rules at the top of stubs/dximageproc/dximageproc.c.
/// </summary>
public class ImageProcessingTests : IDisposable
{
    private readonly IGXFactory m_objFactory = IGXFactory.GetInstance();
    /// <summary>
    /// Every buffer from Alloc, so each stays valid for the whole test and is freed in Dispose.
    /// </summary>
    private readonly List<IntPtr> m_listBuffers = new List<IntPtr>();

    public ImageProcessingTests() { m_objFactory.Init(); }

    public void Dispose() { m_listBuffers.ForEach(Marshal.FreeHGlobal); m_objFactory.Uninit(); }

    /// <summary>
    /// Allocates nSize bytes, zero-fills them, then copies arrData to the start. arrData must not
    /// be longer than nSize. For example, Alloc(16) gives 16 zero bytes.
    /// </summary>
    private IntPtr Alloc(int nSize, params byte[] arrData)
    {
        IntPtr p = Marshal.AllocHGlobal(nSize);
        m_listBuffers.Add(p);
        // Zero-filling makes every byte past arrData 0 rather than leftover memory.
        Marshal.Copy(new byte[nSize], 0, p, nSize);
        Marshal.Copy(arrData, 0, p, arrData.Length);
        return p;
    }

    private static byte[] Read(IntPtr p, int nSize)
    {
        byte[] arr = new byte[nSize];
        Marshal.Copy(p, arr, 0, nSize);
        return arr;
    }

    private static void AssertCode(int nCode, Action action) => Assert.Equal(nCode, Assert.Throws<CGalaxyException>(action).GetErrorCode());

    private IGXImageFormatConvert Converter(GX_PIXEL_FORMAT_ENTRY emDst)
    {
        IGXImageFormatConvert objConvert = m_objFactory.CreateImageFormatConvert();
        objConvert.SetDstFormat(emDst);
        return objConvert;
    }

    // Converts into a buffer of the size GetBufferSizeForConversion reports.
    private byte[] Convert(IGXImageFormatConvert objConvert, byte[] arrSrc, uint nW, uint nH, GX_PIXEL_FORMAT_ENTRY emSrc, bool bFlip = false)
    {
        // Asks the converter how large the destination must be for W×H source pixels, then reads
        // the whole destination back.
        int nSize = (int)objConvert.GetBufferSizeForConversion(nW, nH, emSrc);
        IntPtr pDst = Alloc(nSize);
        objConvert.Convert(Alloc(arrSrc.Length, arrSrc), nW, nH, emSrc, pDst, (ulong)nSize, bFlip);
        return Read(pDst, nSize);
    }

    // ---- IGXImageFormatConvert ----

    [Fact]
    public void BayerRG8ToBgr8NeighbourTakesNearestSameColourPixel()
    {
        IGXImageFormatConvert objConvert = Converter(GX_PIXEL_FORMAT_BGR8);
        objConvert.SetInterpolationType(GX_RAW2RGB_NEIGHBOUR);
        Assert.Equal(GX_PIXEL_FORMAT_BGR8, objConvert.GetDstFormat());
        Assert.Equal(GX_RAW2RGB_NEIGHBOUR, objConvert.GetInterpolationType());
        // R G R G / G B G B, pixel (x, y) = 10 + 10 * (4y + x)
        byte[] arrRaw = new byte[16];
        for (int i = 0; i < 16; i++) arrRaw[i] = (byte)(10 + 10 * i);

        byte[] arrBgr = Convert(objConvert, arrRaw, 4, 4, GX_PIXEL_FORMAT_BAYER_RG8);

        // Returns the B, G, R bytes of pixel (x, y), which start at 3·(4y+x); for pixel (1, 1)
        // that is offset 15.
        Func<int, int, byte[]> Px = (x, y) => arrBgr.Skip(3 * (4 * y + x)).Take(3).ToArray();
        Assert.Equal(new byte[] { 60, 20, 10 }, Px(1, 1));    // B; G above (ties: first), R top-left
        Assert.Equal(new byte[] { 60, 70, 30 }, Px(2, 1));    // G; B left, R above
        Assert.Equal(new byte[] { 60, 70, 110 }, Px(2, 2));   // R; G above, B top-left
        Assert.Equal(new byte[] { 160, 120, 110 }, Px(3, 3)); // B in the corner; G above, R top-left
    }

    [Fact]
    public void Mono12ToMono8KeepsTheValidBitWindow()
    {
        IGXImageFormatConvert objConvert = Converter(GX_PIXEL_FORMAT_MONO8);
        byte[] arrMono12 = { 0xBC, 0x0A, 0x23, 0x01, 0xFF, 0x0F, 0x00, 0x08 }; // 0xABC 0x123 0xFFF 0x800

        // Window 0-7 keeps the low byte: 0xABC becomes 0xBC.
        objConvert.SetValidBits(GX_BIT_0_7);
        Assert.Equal(new byte[] { 0xBC, 0x23, 0xFF, 0x00 }, Convert(objConvert, arrMono12, 2, 2, GX_PIXEL_FORMAT_MONO12));

        // Window 4-11 shifts right by 4: 0xABC becomes 0xAB and 0x800 becomes 0x80.
        objConvert.SetValidBits(GX_BIT_4_11);
        Assert.Equal(GX_BIT_4_11, objConvert.GetValidBits());
        Assert.Equal(new byte[] { 0xAB, 0x12, 0xFF, 0x80 }, Convert(objConvert, arrMono12, 2, 2, GX_PIXEL_FORMAT_MONO12));
    }

    [Fact]
    public void Mono12PackedToMono8UnpacksTwoPixelsPerThreeBytes()
    {
        IGXImageFormatConvert objConvert = Converter(GX_PIXEL_FORMAT_MONO8);
        // Window 2-9 is (v >> 2) & 0xFF: 0xABC >> 2 = 0x2AF gives 0xAF, 0x123 gives 0x48, and
        // 0x5A7 >> 2 = 0x169 gives 0x69.
        objConvert.SetValidBits(GX_BIT_2_9); // bits from both the high byte and the low nibble
        // 0xABC 0x123 | 0xFFF 0x5A7: high byte, low nibbles (first pixel in bits 0-3), high byte
        byte[] arrPacked = { 0xAB, 0x3C, 0x12, 0xFF, 0x7F, 0x5A };

        // The first three bytes hold 0xAB for the first pixel, low nibbles 0xC and 0x3 in 0x3C,
        // then 0x12 for the second pixel, giving 0xABC and 0x123.
        Assert.Equal(new byte[] { 0xAF, 0x48, 0xFF, 0x69 }, Convert(objConvert, arrPacked, 4, 1, GX_PIXEL_FORMAT_MONO12_PACKED));
    }

    [Fact]
    public void Rgb8ToBgr8FlippedSwapsChannelsAndRows()
    {
        IGXImageFormatConvert objConvert = Converter(GX_PIXEL_FORMAT_BGR8);
        byte[] arrRgb = { 1, 2, 3, 4, 5, 6, /* row 1 */ 7, 8, 9, 10, 11, 12 };

        // Flipping reverses the row order and each RGB triple becomes BGR, so row 1's 7, 8, 9 lead
        // the output as 9, 8, 7.
        Assert.Equal(new byte[] { 9, 8, 7, 12, 11, 10, /* row 1 */ 3, 2, 1, 6, 5, 4 },
                     Convert(objConvert, arrRgb, 2, 2, GX_PIXEL_FORMAT_RGB8, true));
    }

    [Fact]
    public void Mono8ToRgba8TakesAlphaFromSetAlphaValue()
    {
        IGXImageFormatConvert objConvert = Converter(GX_PIXEL_FORMAT_RGBA8);
        objConvert.SetAlphaValue(77);
        Assert.Equal(77UL, objConvert.GetAlphaValue());
        // RGBA8 takes 4 bytes per pixel: 3 × 2 × 4 = 24.
        Assert.Equal(24UL, objConvert.GetBufferSizeForConversion(3, 2, GX_PIXEL_FORMAT_MONO8));

        Assert.Equal(new byte[] { 10, 10, 10, 77, 200, 200, 200, 77 },
                     Convert(objConvert, new byte[] { 10, 200 }, 2, 1, GX_PIXEL_FORMAT_MONO8));
    }

    [Fact]
    public void ConvertRejectsAValidBitWindowTheFormatLacks()
    {
        IGXImageFormatConvert objConvert = Converter(GX_PIXEL_FORMAT_MONO8);
        objConvert.SetValidBits(GX_BIT_3_10); // 10-bit data has windows 0-7 to 2-9

        // Conversion with the window set above must fail with code -1.
        AssertCode(-1, () => Convert(objConvert, new byte[] { 0xFF, 0x03, 0x00, 0x02 }, 2, 1, GX_PIXEL_FORMAT_MONO10));
    }

    [Fact]
    public void SetAlphaValueAbove255ThrowsAndKeepsTheOldValue()
    {
        IGXImageFormatConvert objConvert = m_objFactory.CreateImageFormatConvert();

        // 256 is outside 0..255, so it gives -11 and the default of 255 stays.
        AssertCode(-11, () => objConvert.SetAlphaValue(256));
        Assert.Equal(255UL, objConvert.GetAlphaValue());
    }

    [Fact]
    public void CalibParamAndYStepAreKeptAndBadValuesRefused()
    {
        IGXImageFormatConvert objConvert = m_objFactory.CreateImageFormatConvert();
        IntPtr pCalib = Alloc(16);
        objConvert.Set3DCalibParam(pCalib, 16);
        objConvert.SetYStep(0.5);

        // A null pointer and a negative length give -5, and a NaN step gives -1. The values set
        // earlier must survive these refused calls.
        AssertCode(-5, () => objConvert.Set3DCalibParam(IntPtr.Zero, 16));
        AssertCode(-5, () => objConvert.Set3DCalibParam(pCalib, -1));
        AssertCode(-1, () => objConvert.SetYStep(double.NaN));
        Assert.Equal(pCalib, objConvert.Get3DCalibParam());
        Assert.Equal(0.5, objConvert.GetYStep());
    }

    [Fact]
    public void ConvertRejectsNullSourceAndZeroWidth()
    {
        IGXImageFormatConvert objConvert = Converter(GX_PIXEL_FORMAT_MONO8);
        int nInvalid = (int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER;

        // Checks the IBaseData overload with a null source.
        AssertCode(nInvalid, () => objConvert.Convert((IBaseData)null, Alloc(16), 16, false));
        // Checks the raw-pointer overload with a width of 0.
        AssertCode(nInvalid, () => objConvert.Convert(Alloc(4), 0, 4, GX_PIXEL_FORMAT_MONO8, Alloc(16), 16, false));
    }

    // ---- IGXImageProcess ----

    [Fact]
    public void StaticDefectCorrectionMendsListedPixelsFromUnlistedSameColourNeighbours()
    {
        // 5x5 BayerRG8 at (1, 1) of an 8-pixel-wide sensor, all 50 but these
        byte[] arrImage = new byte[25];
        Array.Fill(arrImage, (byte)50);
        Action<int, int, byte> Set = (x, y, v) => arrImage[5 * y + x] = v;
        Set(2, 2, 255); Set(4, 2, 250);               // listed
        Set(2, 0, 40); Set(0, 2, 60); Set(2, 4, 101); // same-colour neighbours of (2, 2)
        Set(4, 0, 30); Set(4, 4, 90);                 // of (4, 2)
        // pPos holds two 32-bit positions, 8 bytes in all.
        IntPtr pIn = Alloc(25, arrImage), pOut = Alloc(25), pPos = Alloc(8);
        // A position is y × the sensor width of 8, plus x. With the image offset (1, 1), image (2,
        // 2) is sensor (3, 3), so the position is 27.
        Marshal.WriteInt32(pPos, 0, 3 * 8 + 3); // sensor (3, 3) = image (2, 2)
        Marshal.WriteInt32(pPos, 4, 3 * 8 + 5); // sensor (5, 3) = image (4, 2)
        GX_STATIC_DEFECT_CORRECTION stInfo = new GX_STATIC_DEFECT_CORRECTION { nImgWidth = 5, nImgHeight = 5, nImgOffsetX = 1,
            nImgOffsetY = 1, nImgWidthMax = 8, nBayerType = GX_PIXEL_COLOR_FILTER.BAYERRG, emActualBits = GX_ACTUAL_BITS.GX_ACTUAL_BITS_8 };

        m_objFactory.CreateImageProcess().StaticDefectCorrection(pIn, pOut, stInfo, pPos, 8);

        // Integer division: 201 / 3 = 67 and 120 / 2 = 60.
        Set(2, 2, (40 + 60 + 101) / 3); // (4, 2) is listed, so left out
        Set(4, 2, (30 + 90) / 2);       // (2, 2) is listed, (6, 2) outside
        Assert.Equal(arrImage, Read(pOut, 25));
    }

    /// <summary>
    /// These delegates let one test body run against both IGXImageProcess and
    /// IGXImageSpecialFunction. nLength is passed by reference both in and out.
    /// </summary>
    private delegate void CalculaLutFn(int nContrast, double dGamma, int nLightness, IntPtr pLut, ref int nLength);
    private delegate void ReadLutFileFn(string strPath, IntPtr pLut, ref int nLength);

    private (CalculaLutFn, ReadLutFileFn) LutTool(bool bImageProcess)
    {
        if (bImageProcess) { IGXImageProcess objTool = m_objFactory.CreateImageProcess(); return (objTool.CalculaLut, objTool.ReadLutFile); }
        IGXImageSpecialFunction objSpecial = m_objFactory.CreateImageSpecialFunction();
        return (objSpecial.CalculaLut, objSpecial.ReadLutFile);
    }

    [Theory, InlineData(true), InlineData(false)]
    public void CalculaLutGivesTheCurveAndReadLutFileReadsItBack(bool bImageProcess)
    {
        (CalculaLutFn fnCalc, ReadLutFileFn fnRead) = LutTool(bImageProcess);
        int nLength = 0;
        fnCalc(100, 1.0, 16, IntPtr.Zero, ref nLength); // a null table only reports the length
        // 8192 bytes holds 4096 uint16 entries.
        Assert.Equal(8192, nLength);
        IntPtr pLut = Alloc(nLength);

        fnCalc(100, 1.0, 16, pLut, ref nLength);

        // 4096 uint16 entries: v = i + 16 * 4096 / 256, then 2048 + (v - 2048) * 2, clamped to 0..4095
        byte[] arrLut = Read(pLut, nLength);
        // Lightness 16 adds 256. For i = 1000, v = 1256, and 2048 + (1256 − 2048) × 2 = 464. For i
        // = 3000, v gives 4464, clamped to 4095. For i = 0, the result is negative and clamps to
        // 0.
        Assert.Equal(new[] { 0, 464, 2464, 4095 }, new[] { 0, 1000, 2000, 3000 }.Select(i => (int)BitConverter.ToUInt16(arrLut, 2 * i)));
        string strPath = Path.GetTempFileName();
        // The capacity is doubled to 16384, so getting 8192 back shows the call reports the length
        // it actually read.
        nLength *= 2; // in, the capacity; out, the length read
        IntPtr pRead = Alloc(nLength);
        try { File.WriteAllBytes(strPath, arrLut); fnRead(strPath, pRead, ref nLength); }
        finally { File.Delete(strPath); }
        Assert.Equal(8192, nLength);
        Assert.Equal(arrLut, Read(pRead, 8192));
    }

    [Theory, InlineData(true), InlineData(false)]
    public void CalculaLutRejectsAContrastOutOfRange(bool bImageProcess)
    {
        CalculaLutFn fnCalc = LutTool(bImageProcess).Item1;
        int nLength = 8192;
        IntPtr pLut = Alloc(nLength);

        AssertCode(-1, () => fnCalc(101, 1.0, 0, pLut, ref nLength)); // contrast lies in -50..100
    }

    // A config from an opened camera (the only public way to get one), colour correction off.
    private IImageProcessConfig CreateConfig()
    {
        // Opens the first enumerated camera exclusively. It stays open until Dispose's Uninit.
        List<IGXDeviceInfo> listInfo = new List<IGXDeviceInfo>();
        m_objFactory.UpdateAllDeviceList(1000, listInfo);
        IGXDevice objDevice = m_objFactory.OpenDeviceBySN(listInfo[0].GetSN(), GX_ACCESS_MODE.GX_ACCESS_EXCLUSIVE);
        IImageProcessConfig objCfg = objDevice.CreateImageProcessConfig();
        objCfg.EnableColorCorrection(false); // identity colour matrix
        return objCfg;
    }

    private byte[] Improve(IImageProcessConfig objCfg, byte[] arrSrc, uint nW, uint nH, GX_PIXEL_FORMAT_ENTRY emFormat, int nOutSize)
    {
        // GX_IMAGE_INFO is passed by reference, and its input buffer is a copy of arrSrc made with
        // Alloc.
        GX_IMAGE_INFO stInfo = new GX_IMAGE_INFO { pInputBuffer = Alloc(arrSrc.Length, arrSrc), nWidth = nW, nHeight = nH, emSrcFormat = emFormat };
        IntPtr pOut = Alloc(nOutSize);
        m_objFactory.CreateImageProcess().ImageImprovment(ref stInfo, pOut, objCfg);
        return Read(pOut, nOutSize);
    }

    [Fact]
    public void ImageImprovmentOfBgr8BrightensMidTonesWithAHigherGamma()
    {
        IImageProcessConfig objCfg = CreateConfig();
        byte[] arrBgr = { 64, 100, 255, 0, 16, 196 };
        // With the default settings and colour correction off, the output equals the input.
        Assert.Equal(arrBgr, Improve(objCfg, arrBgr, 2, 1, GX_PIXEL_FORMAT_BGR8, 6));

        objCfg.SetGammaParam(2.0); // 255 * (x / 255) ^ (1 / 2)

        // Rounding 255·√(x/255): 64 gives 127.7, so 128; 100 gives 159.7, so 160; 16 gives 63.9,
        // so 64; 196 gives 223.6, so 224.
        Assert.Equal(new byte[] { 128, 160, 255, 0, 64, 224 }, Improve(objCfg, arrBgr, 2, 1, GX_PIXEL_FORMAT_BGR8, 6));
    }

    [Fact]
    public void ImageImprovmentOfMono8SpreadsGreysWithAHigherContrast()
    {
        IImageProcessConfig objCfg = CreateConfig();
        byte[] arrMono = { 32, 100, 128, 200 };
        Assert.Equal(arrMono, Improve(objCfg, arrMono, 2, 2, GX_PIXEL_FORMAT_MONO8, 4));

        objCfg.SetContrastParam(50); // 128 + (x - 128) * 1.5, clamped

        // 32 gives 128 − 144, clamped to 0; 100 gives 128 − 42 = 86; 200 gives 128 + 108 = 236.
        Assert.Equal(new byte[] { 0, 86, 128, 236 }, Improve(objCfg, arrMono, 2, 2, GX_PIXEL_FORMAT_MONO8, 4));
    }

    // BayerRG 2x2: R 200, G 100 / G 60, B 20, demosaiced (NEIGHBOUR) to B, G, R per pixel
    private static readonly byte[] BAYER_BGR = { 20, 100, 200, 20, 100, 200, /* row 1 */ 20, 60, 200, 20, 100, 200 };

    [Fact]
    public void ImageImprovmentOfBayerRG8DemosaicsAndBrightensWithAHigherGamma()
    {
        IImageProcessConfig objCfg = CreateConfig();
        byte[] arrRaw = { 200, 100, 60, 20 };
        Assert.Equal(BAYER_BGR, Improve(objCfg, arrRaw, 2, 2, GX_PIXEL_FORMAT_BAYER_RG8, 12));

        objCfg.SetGammaParam(2.0);

        // Gamma 2 maps 20 to 71 (√5100 ≈ 71.4), 60 to 124, 100 to 160 and 200 to 226.
        Assert.Equal(new byte[] { 71, 160, 226, 71, 160, 226, 71, 124, 226, 71, 160, 226 },
                     Improve(objCfg, arrRaw, 2, 2, GX_PIXEL_FORMAT_BAYER_RG8, 12));
    }

    [Fact]
    public void ImageImprovmentOfBayerRG14PDemosaicsByItsFilterLayout()
    {
        // Fault: ImageHelper.GetPixelColorFilter lacks the BAYER_xx14_P formats: they come out grey.
        ushort[] arrPixels = { 200, 100, 60, 20 };
        // Four pixels of 14 bits make 56 bits, or 7 bytes. Bit nBit%14 of pixel nBit/14 goes to
        // bit nBit%8 of byte nBit/8.
        byte[] arrPacked = new byte[7]; // one LSB-first bit stream, 14 bits a pixel
        for (int nBit = 0; nBit < 56; nBit++)
            if ((arrPixels[nBit / 14] >> (nBit % 14) & 1) != 0) arrPacked[nBit / 8] |= (byte)(1 << (nBit % 8));

        // The expected output is the same BAYER_BGR the 8-bit case gives.
        Assert.Equal(BAYER_BGR, Improve(CreateConfig(), arrPacked, 2, 2, GX_PIXEL_FORMAT_BAYER_RG14_P, 12));
    }

    [Fact]
    public void ImageImprovmentWithoutConfigThrows()
    {
        // A null config must give INVALID_PARAMETER.
        AssertCode((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, () => Improve(null, new byte[4], 2, 2, GX_PIXEL_FORMAT_MONO8, 4));
    }
}
