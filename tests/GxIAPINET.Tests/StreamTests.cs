/*
 * Tests a camera stream API by opening a camera by serial number with a chosen frame size, offset
 * and pixel format, starting acquisition, and taking frames through GetImage, DQBuf/QBuf or a
 * capture callback. Pixel bytes are compared with values built by Formula, and error paths are
 * checked through AssertCode against the exception's error code. The constructor initialises the
 * factory and enumerates devices, and Dispose shuts it down and frees every buffer handed out by
 * Alloc. Open must run before Start, because Start uses the remote feature control that Open
 * stores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;
using static GxIAPINET.GX_PIXEL_FORMAT_ENTRY;
using static GxIAPINET.GX_VALID_BIT_LIST;

namespace GxIAPINET.Tests;

/// <summary>
/// Jobs 10-13. Frame n's pixel at sensor (sx, sy) is sx + 2*sy + n masked to the format's depth
/// (stubs/gxiapi); conversions follow the rules atop stubs/dximageproc/dximageproc.c.
/// </summary>
public class StreamTests : IDisposable
{
    /// <summary>
    /// COLOUR is the camera used for Bayer and RGB formats and reports a 1500-byte optimal packet
    /// size; MONO is used for mono formats and has no packet size.
    /// </summary>
    private const string COLOUR = "SOGC0001", MONO = "SSUM0002";
    /// <summary>
    /// Codes expected from CGalaxyException.GetErrorCode; insufficient memory is checked through
    /// the GX_STATUS_LIST enum instead.
    /// </summary>
    private const int INVALID_PARAMETER = -5, INVALID_CALL = -7, OUT_OF_RANGE = -11, NOT_IMPLEMENTED = -12, TIMEOUT = -14;
    private readonly IGXFactory m_objFactory = IGXFactory.GetInstance();
    /// <summary>
    /// Every unmanaged buffer from Alloc, including ones the stream rejects, so Dispose can free
    /// them all.
    /// </summary>
    private readonly List<IntPtr> m_listBuffers = new List<IntPtr>();
    /// <summary>
    /// Set by Open, so a test that opens two cameras leaves these pointing at the second;
    /// CreateImageProcessConfig is called right after each Open to pair it with the matching
    /// device.
    /// </summary>
    private IGXDevice m_objDevice;
    private IGXFeatureControl m_objRemote;

    public StreamTests()
    {
        m_objFactory.Init();
        // Enumerates devices with a 1000 ms timeout before any test opens one by serial number.
        m_objFactory.UpdateAllDeviceList(1000, new List<IGXDeviceInfo>());
    }

    /// <summary>
    /// Uninit runs before the buffers are freed, so the factory is shut down before memory
    /// registered with a stream is released.
    /// </summary>
    public void Dispose() { m_objFactory.Uninit(); m_listBuffers.ForEach(Marshal.FreeHGlobal); }

    /// <summary>
    /// Fails unless the action throws exactly CGalaxyException carrying nCode; a subclass or
    /// another code fails the test.
    /// </summary>
    private static void AssertCode(int nCode, Action action) => Assert.Equal(nCode, Assert.Throws<CGalaxyException>(action).GetErrorCode());

    private IntPtr Alloc(int nSize) { IntPtr p = Marshal.AllocHGlobal(nSize); m_listBuffers.Add(p); return p; }

    /// <summary>
    /// Copies nSize bytes from unmanaged memory, so nSize must not exceed the frame or buffer
    /// behind p.
    /// </summary>
    private static byte[] Read(IntPtr p, int nSize) { byte[] arr = new byte[nSize]; Marshal.Copy(p, arr, 0, nSize); return arr; }

    // Opens a camera with a w x h frame at (ox, oy) in the format, a 1 ms frame period, and its stream.
    private IGXStream Open(string strSN, string strFormat, int nW = 8, int nH = 8, int nOX = 0, int nOY = 0)
    {
        m_objDevice = m_objFactory.OpenDeviceBySN(strSN, GX_ACCESS_MODE.GX_ACCESS_EXCLUSIVE);
        m_objRemote = m_objDevice.GetRemoteFeatureControl();
        foreach ((string strName, int nValue) in new[] { ("Width", nW), ("Height", nH), ("OffsetX", nOX), ("OffsetY", nOY) })
            m_objRemote.GetIntFeature(strName).SetValue(nValue);
        m_objRemote.GetEnumFeature("PixelFormat").SetValue(strFormat);
        m_objRemote.GetFloatFeature("ExposureTime").SetValue(1000);
        // ExposureTime of 1000 together with stream 0 gives the 1 ms frame period the timing in
        // the tests relies on.
        return m_objDevice.OpenStream(0);
    }

    private void Start(IGXStream objStream)
    {
        // Grabbing starts before AcquisitionStart; in trigger mode, a software trigger sent before
        // AcquisitionStart produces no frame.
        objStream.StartGrab();
        m_objRemote.GetCommandFeature("AcquisitionStart").Execute();
    }

    // The frame formula for each pixel of a w x h frame at (ox, oy), through f (depth mask, valid bits)
    private static byte[] Formula(int nW, int nH, ulong nID, Func<int, int> f, int nOX = 0, int nOY = 0) =>
        Enumerable.Range(0, nW * nH).Select(i => (byte)f(nOX + i % nW + 2 * (nOY + i / nW) + (int)nID)).ToArray();

    // ---- job 10 ----

    [Fact]
    public void GetImageGivesOneFramePerSoftwareTriggerWithTheFormulasPixels()
    {
        // 16 x 8 Mono8 at one byte per pixel gives a payload of 128.
        IGXStream objStream = Open(MONO, "Mono8", 16, 8);
        Assert.Equal(128UL, objStream.GetPayloadSize());
        // With TriggerMode on, a frame is produced only when TriggerSoftware is executed.
        m_objRemote.GetEnumFeature("TriggerMode").SetValue("On");
        objStream.StartGrab();
        ICommandFeature objTrigger = m_objRemote.GetCommandFeature("TriggerSoftware");
        objTrigger.Execute(); // before AcquisitionStart: dropped
        m_objRemote.GetCommandFeature("AcquisitionStart").Execute();
        // A null result within 50 ms shows the early trigger made no frame.
        Assert.Null(objStream.GetImageNoThrow(50));

        objTrigger.Execute();
        IImageData objImage = objStream.GetImage(1000);
        AssertCode(TIMEOUT, () => objStream.GetImage(50)); // exactly one frame
        objStream.StopGrab();

        // The frame ID is 0, so the dropped trigger did not use up an ID.
        Assert.Equal((16UL, 8UL, GX_PIXEL_FORMAT_MONO8, GX_FRAME_STATUS_LIST.GX_FRAME_STATUS_SUCCESS, 128UL, 0UL),
            (objImage.GetWidth(), objImage.GetHeight(), objImage.GetPixelFormat(), objImage.GetStatus(), objImage.GetPayloadSize(), objImage.GetFrameID()));
        // Example: index 17 is sensor (1, 1), so the byte is 1 + 2 + 0 = 3.
        Assert.Equal(Formula(16, 8, 0, v => v), Read(objImage.GetBuffer(), 128));
    }

    [Fact]
    public void OptimalPacketSizeIsTheGigENicsMtuAndTheUsb3CameraHasNone()
    {
        // Each Open replaces m_objDevice, so the second call works on the mono camera.
        Assert.Equal(1500u, Open(COLOUR, "BayerRG8").GetOptimalPacketSize());
        AssertCode(NOT_IMPLEMENTED, () => Open(MONO, "Mono8").GetOptimalPacketSize());
    }

    // ---- job 11 ----

    [Fact]
    public void DQBufHandsOutConsecutiveFramesAndQBufGivesTheBufferBack()
    {
        // At offset (8, 2), pixel i lies at sensor (8 + i % 16, 2 + i / 16); pixel 0 of frame 1 is
        // 8 + 4 + 1 = 13.
        IGXStream objStream = Open(MONO, "Mono8", 16, 8, 8, 2);
        objStream.SetAcqusitionBufferNumber(3);
        // The requested buffer count is read back through the stream's own feature control.
        Assert.Equal(3L, objStream.GetFeatureControl().GetIntFeature("StreamAnnouncedBufferCount").GetValue());
        Start(objStream);
        ulong nLastStamp = 0;
        IFrameData objFrame = null;
        for (ulong n = 0; n < 3; n++) // all three buffers out: the camera waits, and no ID is skipped
        {
            objFrame = objStream.DQBuf(1000);
            Assert.Equal((n, 16UL, 8UL, GX_PIXEL_FORMAT_MONO8, 128UL), (objFrame.GetFrameID(), objFrame.GetWidth(), objFrame.GetHeight(), objFrame.GetPixelFormat(), objFrame.GetPayloadSize()));
            // The largest value here is 23 + 18 + 2 = 43, so the 0xFF mask changes nothing.
            Assert.Equal(Formula(16, 8, n, v => v & 0xFF, 8, 2), Read(objFrame.GetBuffer(), 128));
            // Timestamps must rise strictly from frame to frame.
            Assert.True(objFrame.GetTimeStamp() > nLastStamp);
            nLastStamp = objFrame.GetTimeStamp();
        }
        // Twenty frame periods pass while every buffer is out; frame ID 3 after QBuf shows no ID
        // was used up during that wait.
        Thread.Sleep(20);
        // Only the last frame is handed back, so that one buffer is the only one the camera can
        // fill.
        objStream.QBuf(objFrame);

        Assert.Equal(3UL, objStream.DQBuf(1000).GetFrameID());
    }

    [Fact]
    public void FlushQueueDropsTheFramesNotYetTaken()
    {
        IGXStream objStream = Open(MONO, "Mono8");
        objStream.SetAcqusitionBufferNumber(2);
        Start(objStream);
        // At a 1 ms period, 100 ms is ample time to fill both buffers.
        Thread.Sleep(100); // frames 0 and 1 fill both buffers

        objStream.FlushQueue();

        // Frame 2 shows that frames 0 and 1 were discarded and that IDs keep counting instead of
        // restarting.
        Assert.Equal(2UL, objStream.DQBuf(1000).GetFrameID());
    }

    [Fact]
    public void RegisteredBuffersOfTheCallerReceiveTheFramesWithTheirUserParam()
    {
        IGXStream objStream = Open(MONO, "Mono8", 16, 8);
        IntPtr[] arrBufs = { Alloc(128), Alloc(128) };
        // 127 bytes is one less than the 128-byte payload; the buffer still goes through Alloc, so
        // Dispose frees it.
        AssertCode(INVALID_PARAMETER, () => objStream.RegisterBuffer(Alloc(127), 127, IntPtr.Zero)); // smaller than a frame
        // Parameters 0x11 and 0x22 equal 0x11 * (k + 1), which lets the loop check each frame's
        // parameter from its buffer index.
        objStream.RegisterBuffer(arrBufs[0], 128, (IntPtr)0x11);
        objStream.RegisterBuffer(arrBufs[1], 128, (IntPtr)0x22);
        Start(objStream);
        List<int> listUsed = new List<int>();
        for (ulong n = 0; n < 2; n++)
        {
            IFrameData objFrame = objStream.DQBuf(1000);
            // The test does not assume an order of use, so it finds the buffer by address; the
            // sorted check after the loop requires each buffer to be used exactly once.
            int k = Array.IndexOf(arrBufs, objFrame.GetBuffer());
            listUsed.Add(k);
            Assert.Equal((n, (IntPtr)(0x11 * (k + 1))), (objFrame.GetFrameID(), objFrame.GetUserParam()));
            Assert.Equal(Formula(16, 8, n, v => v), Read(arrBufs[k], 128));
        }
        Assert.Equal(new[] { 0, 1 }, listUsed.OrderBy(k => k));
        objStream.StopGrab();

        // Unregistering happens after StopGrab; a second unregister of the same pointer is
        // rejected.
        objStream.UnRegisterBuffer(arrBufs[0]);
        AssertCode(INVALID_PARAMETER, () => objStream.UnRegisterBuffer(arrBufs[0])); // no longer registered
    }

    [Fact]
    public void BufferPoolLimitsAreEnforced()
    {
        IGXStream objStream = Open(MONO, "Mono8");
        // 0 is rejected as invalid and 65 as out of range, while 1 is accepted.
        AssertCode(INVALID_PARAMETER, () => objStream.SetAcqusitionBufferNumber(0));
        AssertCode(OUT_OF_RANGE, () => objStream.SetAcqusitionBufferNumber(65));
        objStream.SetAcqusitionBufferNumber(1);
        Start(objStream);
        objStream.DQBuf(1000);

        // the only buffer is out: fails at once instead of waiting
        AssertCode((int)GX_STATUS_LIST.GX_STATUS_INSUFFICIENT_MEMORY, () => objStream.DQBuf(1000));
    }

    // ---- job 12 ----

    [Fact]
    public void CaptureCallbackGetsFramesOnTheCamerasThreadUntilUnregistered()
    {
        IGXStream objStream = Open(MONO, "Mono8", 16, 8);
        object objParam = new object();
        // Each entry holds the user parameter, frame ID, byte at offset 19 (pixel (3, 1) in a
        // 16-wide row) and the thread that ran the callback.
        List<(object, ulong, byte, int)> listFrames = new List<(object, ulong, byte, int)>();
        ManualResetEventSlim evThree = new ManualResetEventSlim(); // not disposed: the camera's thread may still hold it
        objStream.RegisterCaptureCallback(objParam, (p, f) =>
        {
            // The callback runs on another thread while the test reads the list, so additions are
            // locked.
            lock (listFrames)
            {
                listFrames.Add((p, f.GetFrameID(), Marshal.ReadByte(f.GetBuffer(), 16 + 3), Environment.CurrentManagedThreadId));
                if (listFrames.Count == 3) evThree.Set();
            }
        });
        Start(objStream);
        // Waits up to 2 s for three frames.
        Assert.True(evThree.Wait(2000));

        objStream.UnregisterCaptureCallback();
        int nCount = listFrames.Count;
        // After unregistering, the count must stay the same across about twenty frame periods.
        Thread.Sleep(20);
        Assert.Equal(nCount, listFrames.Count);
        objStream.StopGrab();

        int nTest = Environment.CurrentManagedThreadId; // pixel (3, 1) of frame n = 3 + 2 + n
        // The fourth field checks that every callback ran on a thread other than the test's own.
        Assert.Equal(new[] { (objParam, 0UL, (byte)5, true), (objParam, 1UL, (byte)6, true), (objParam, 2UL, (byte)7, true) },
                     listFrames.Take(3).Select(t => (t.Item1, t.Item2, t.Item3, t.Item4 != nTest)));
    }

    [Fact]
    public void PollingCallsOutOfTurnThrowInvalidCall()
    {
        IGXStream objStream = Open(MONO, "Mono8");
        // DQBuf is refused before StartGrab, GetImage while a capture callback is registered, and
        // a buffer count change after Start.
        AssertCode(INVALID_CALL, () => objStream.DQBuf(10)); // before StartGrab
        objStream.RegisterCaptureCallback(null, (p, f) => { });
        AssertCode(INVALID_CALL, () => objStream.GetImage(10));
        objStream.UnregisterCaptureCallback();
        Start(objStream);
        AssertCode(INVALID_CALL, () => objStream.SetAcqusitionBufferNumber(2)); // while grabbing
    }

    // ---- job 13 ----

    [Fact]
    public void ConvertToRaw8OfAMono12FrameKeepsTheAskedValidBits()
    {
        // sensor values 296 + x + 2y + n: bits above 7 set
        IGXStream objStream = Open(MONO, "Mono12", 8, 8, 120, 88);
        // Pixel (0, 0) of frame 0 is 120 + 2 * 88 = 296, above 8 bits, so different bit windows
        // give different bytes.
        Start(objStream);
        IFrameData objFrame = objStream.DQBuf(1000);
        ulong nID = objFrame.GetFrameID();

        // GX_BIT_0_7 keeps the low byte: 296 & 0xFF = 40; GX_BIT_4_11 gives 296 >> 4 = 18.
        Assert.Equal(Formula(8, 8, nID, v => v & 0xFF, 120, 88), Read(objFrame.ConvertToRaw8(GX_BIT_0_7), 64));
        Assert.Equal(Formula(8, 8, nID, v => v >> 4 & 0xFF, 120, 88), Read(objFrame.ConvertToRaw8(GX_BIT_4_11), 64));
        // Repeating the first window shows the earlier 4-11 choice does not carry over.
        Assert.Equal(Formula(8, 8, nID, v => v & 0xFF, 120, 88), Read(objFrame.ConvertToRaw8(GX_BIT_0_7), 64));
    }

    [Fact]
    public void ConvertToRaw8OfAMono12PackedImageUnpacksBothPixelsOfEachGroup()
    {
        // Same window as the Mono12 test; with bits 2-9, pixel (0, 0) of frame 0 gives 296 >> 2 =
        // 74.
        IGXStream objStream = Open(MONO, "Mono12Packed", 8, 8, 120, 88);
        Start(objStream);
        IImageData objImage = objStream.GetImage(1000);

        // bits 2-9: the high byte's and the low nibble's of each pixel
        Assert.Equal(Formula(8, 8, objImage.GetFrameID(), v => v >> 2 & 0xFF, 120, 88), Read(objImage.ConvertToRaw8(GX_BIT_2_9), 64));
    }

    [Theory, InlineData("BayerRG8"), InlineData("BayerRG12"), InlineData("BayerRG12Packed")]
    public void ConvertToRGB24DemosaicsWithTheAskedInterpolationAndFlips(string strFormat)
    {
        IGXStream objStream = Open(COLOUR, strFormat);
        Start(objStream);
        IImageData objImage = objStream.GetImage(1000);
        Assert.Equal(0UL, objImage.GetFrameID()); // raw (x, y) = x + 2y, R G / G B

        // 8 x 8 pixels at three bytes each is 192; true flips the output vertically.
        byte[] arrBgr = Read(objImage.ConvertToRGB24(GX_BIT_0_7, GX_BAYER_CONVERT_TYPE_LIST.GX_RAW2RGB_BILINEAR, true), 192);

        // output row r is input row 7 - r; B, G, R per pixel
        Func<int, int, byte[]> Px = (x, r) => arrBgr.Skip(3 * (8 * r + x)).Take(3).ToArray();
        Assert.Equal(new byte[] { 15, 14, 12 }, Px(0, 0)); // G (0, 7) = 14: B (1, 7) = 15, R (0, 6) = 12
        Assert.Equal(new byte[] { 21, 20, 18 }, Px(7, 0)); // B (7, 7) = 21: G mean of 19 and 20 rounded, R (6, 6) = 18
        Assert.Equal(new byte[] { 11, 11, 11 }, Px(3, 3)); // G (3, 4) = 11: R mean of 10 and 12, B of 9 and 13
    }

    [Fact]
    public void ImageProcessFollowsAGammaChangeOnMonoFramesAndBayerImages()
    {
        IGXStream objMono = Open(MONO, "Mono8");
        IImageProcessConfig objMonoCfg = m_objDevice.CreateImageProcessConfig();
        Start(objMono);
        IFrameData objFrame = objMono.DQBuf(1000);
        Assert.Equal(0UL, objFrame.GetFrameID()); // (x, y) = x + 2y
        // A fresh config leaves Mono8 pixels unchanged.
        Assert.Equal(Formula(8, 8, 0, v => v), Read(objFrame.ImageProcess(objMonoCfg), 64));
        objMonoCfg.SetGammaParam(2.0); // 255 * (v / 255) ^ (1 / 2)
        byte[] arrMono = Read(objFrame.ImageProcess(objMonoCfg), 64);
        Assert.Equal(new byte[] { 0, 16, 28, 73 }, new[] { 0, 1, 9, 63 }.Select(i => arrMono[i])); // 0, 1, 3, 21

        IGXStream objColour = Open(COLOUR, "BayerRG8");
        IImageProcessConfig objColourCfg = m_objDevice.CreateImageProcessConfig();
        // Colour correction is turned off, so only demosaicing and gamma set the output.
        objColourCfg.EnableColorCorrection(false);
        Start(objColour);
        IImageData objImage = objColour.GetImage(1000);
        Assert.Equal(0UL, objImage.GetFrameID());
        // G at (3, 4) = 11; NEIGHBOUR: B (3, 3) = 9 above, R (2, 4) = 10 left
        Assert.Equal(new byte[] { 9, 11, 10 }, Read(objImage.ImageProcess(objColourCfg) + 3 * (8 * 4 + 3), 3));
        objColourCfg.SetGammaParam(2.0);
        // Gamma 2 acts on each channel: 255 * sqrt(9 / 255) ≈ 47.9 rounds to 48, 11 gives 53 and
        // 10 gives 50.
        Assert.Equal(new byte[] { 48, 53, 50 }, Read(objImage.ImageProcess(objColourCfg) + 3 * (8 * 4 + 3), 3));
    }

    [Fact]
    public void ImageProcessOfAPackedBayerFrameUnpacksItBeforeDemosaicing()
    {
        IGXStream objColour = Open(COLOUR, "BayerRG12Packed");
        IImageProcessConfig objCfg = m_objDevice.CreateImageProcessConfig();
        objCfg.EnableColorCorrection(false);
        Start(objColour);
        IFrameData objFrame = objColour.DQBuf(1000);
        // Taken through DQBuf rather than GetImage, yet it must match the BayerRG8 result.
        Assert.Equal(0UL, objFrame.GetFrameID());
        // the same pixels as BayerRG8 within bits 0-7: G at (3, 4) = 11, B (3, 3) = 9, R (2, 4) = 10
        Assert.Equal(new byte[] { 9, 11, 10 }, Read(objFrame.ImageProcess(objCfg) + 3 * (8 * 4 + 3), 3));
    }

    [Fact]
    public void FormatConverterSizesAndConvertsAFrame()
    {
        IGXStream objStream = Open(COLOUR, "RGB8");
        Start(objStream);
        IFrameData objFrame = objStream.DQBuf(1000);
        IGXImageFormatConvert objConvert = m_objFactory.CreateImageFormatConvert();
        objConvert.SetDstFormat(GX_PIXEL_FORMAT_BGR8);
        // An 8 x 8 BGR8 frame needs 8 * 8 * 3 = 192 bytes.
        Assert.Equal(192UL, objConvert.GetBufferSizeForConversion(objFrame));
        IntPtr pDst = Alloc(192);

        objConvert.Convert(objFrame, pDst, 192, false);

        // channel k (R 0, G 1, B 2) = v + 85k, written B, G, R
        byte[] arrV = Formula(8, 8, objFrame.GetFrameID(), v => v);
        // Example: pixel (0, 0) of frame 0 has R 0, G 85, B 170, written as 170, 85, 0.
        Assert.Equal(arrV.SelectMany(v => new[] { (byte)(v + 170), (byte)(v + 85), v }), Read(pDst, 192));
    }

    [Fact]
    public void FrameConversionsRejectANullConfigAWindowTheFormatLacksAndRaw8OfColour()
    {
        IGXStream objStream = Open(COLOUR, "RGB8");
        Start(objStream);
        IImageData objImage = objStream.GetImage(1000);

        // ImageProcess refuses a null config, ConvertToRGB24 refuses a 1-8 window on 8-bit data,
        // and ConvertToRaw8 refuses a colour RGB8 image with an invalid-call code.
        AssertCode(INVALID_PARAMETER, () => objImage.ImageProcess(null));
        AssertCode(INVALID_PARAMETER, () => objImage.ConvertToRGB24(GX_BIT_1_8, GX_BAYER_CONVERT_TYPE_LIST.GX_RAW2RGB_NEIGHBOUR, false)); // 8-bit: 0-7 only
        AssertCode(INVALID_CALL, () => objImage.ConvertToRaw8(GX_BIT_0_7));
    }
}
