/*
 * Tests the colour camera's remote feature control: typed reads and writes, limits that depend on
 * other features, features locked while grabbing, per-feature callbacks, raw register access, and
 * saving and loading settings files. The constructor initialises the factory, enumerates, opens
 * the colour camera exclusively and keeps its remote control for the tests. Dispose's Uninit then
 * releases the camera. Status codes are compared as plain integers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;

namespace GxIAPINET.Tests;

/// <summary>Jobs 6-9 on the colour GigE camera (features as in stubs/gxiapi).</summary>
public class FeatureTests : IDisposable
{
    /// <summary>
    /// The numeric status codes the assertions expect from GetErrorCode.
    /// </summary>
    private const int INVALID_PARAMETER = -5, INVALID_CALL = -7, INVALID_ACCESS = -8, OUT_OF_RANGE = -11, NOT_IMPLEMENTED = -12;
    private readonly IGXFactory m_objFactory = IGXFactory.GetInstance();
    private readonly IGXDevice m_objDevice;
    private readonly IGXFeatureControl m_objRemote;

    public FeatureTests()
    {
        m_objFactory.Init();
        // Enumerates so the serial lookup on the next line can find the camera; the filled list is
        // not kept.
        m_objFactory.UpdateAllDeviceList(1000, new List<IGXDeviceInfo>());
        m_objDevice = m_objFactory.OpenDeviceBySN("SOGC0001", GX_ACCESS_MODE.GX_ACCESS_EXCLUSIVE);
        m_objRemote = m_objDevice.GetRemoteFeatureControl();
    }

    public void Dispose() => m_objFactory.Uninit();

    private static void AssertCode(int nCode, Action action) => Assert.Equal(nCode, Assert.Throws<CGalaxyException>(action).GetErrorCode());

    /// <summary>
    /// The GUID suffix keeps each test's file apart from any other run's file, and each test
    /// deletes its file in a finally block.
    /// </summary>
    private static string TempPath(string strName) => Path.Combine(Path.GetTempPath(), strName + "-" + Guid.NewGuid().ToString("N") + ".txt");

    // ---- job 6 ----

    [Fact]
    public void EachFeatureTypeIsReadAndWrittenThroughTheRemoteControl()
    {
        List<string> listNames = new List<string>();
        m_objRemote.GetFeatureNameList(listNames);
        Assert.Contains("UserData", listNames);
        // Every name the camera lists must also report itself as implemented.
        Assert.All(listNames, s => Assert.True(m_objRemote.IsImplemented(s)));
        Assert.Equal(GX_FEATURE_TYPE.GX_FEATURE_FLOAT, m_objRemote.GetFeatureType("Gain"));
        Assert.False(m_objRemote.IsImplemented("NoSuchFeature"));
        // WidthMax is readable but not writable, and the TriggerSoftware command is writable but
        // not readable.
        Assert.Equal((true, false, false, true), (m_objRemote.IsReadable("WidthMax"), m_objRemote.IsWritable("WidthMax"),
            m_objRemote.IsReadable("TriggerSoftware"), m_objRemote.IsWritable("TriggerSoftware")));

        IIntFeature objWidth = m_objRemote.GetIntFeature("Width");
        // Width runs from 8 to 128 in steps of 8.
        Assert.Equal((8L, 128L, 8L), (objWidth.GetMin(), objWidth.GetMax(), objWidth.GetInc()));
        objWidth.SetValue(32);
        IFloatFeature objExposure = m_objRemote.GetFloatFeature("ExposureTime");
        objExposure.SetValue(1234.5);
        Assert.Equal((1234.5, 20.0, 1000000.0, "us"), (objExposure.GetValue(), objExposure.GetMin(), objExposure.GetMax(), objExposure.GetUnit()));
        IEnumFeature objFormat = m_objRemote.GetEnumFeature("PixelFormat");
        Assert.Equal(new[] { "BayerRG8", "BayerRG12", "BayerRG12Packed", "RGB8", "BGR8" }, objFormat.GetEnumEntryList());
        objFormat.SetValue("RGB8");
        // Changing PixelFormat does not disturb the Width of 32 set earlier.
        Assert.Equal((32L, "RGB8"), (objWidth.GetValue(), objFormat.GetValue()));
        // PayloadSize is width times height times bytes per pixel; RGB8 has three bytes per pixel
        // and the height is 48, giving 4608.
        Assert.Equal(32L * 48 * 3, m_objRemote.GetIntFeature("PayloadSize").GetValue()); // follows size and format
        IBoolFeature objReverse = m_objRemote.GetBoolFeature("ReverseX");
        objReverse.SetValue(true);
        Assert.True(objReverse.GetValue());
        IStringFeature objUserID = m_objRemote.GetStringFeature("DeviceUserID");
        // 32 characters is exactly the reported maximum length; 33 characters are refused in a
        // later test.
        objUserID.SetValue(new string('u', 32));
        Assert.Equal((new string('u', 32), 32L), (objUserID.GetValue(), objUserID.GetStringMaxLength()));
        m_objRemote.GetCommandFeature("TriggerSoftware").Execute();
        IRegisterFeature objUserData = m_objRemote.GetRegisterFeature("UserData");
        // The values 3, 6, …, 192 fill the whole 64-byte register; 65 bytes are refused later.
        byte[] arrData = Enumerable.Range(1, 64).Select(i => (byte)(3 * i)).ToArray();
        objUserData.SetBuffer(arrData);
        Assert.Equal(64UL, objUserData.GetLength());
        Assert.Equal(arrData, objUserData.GetBuffer());
    }

    [Fact]
    public void UnknownNameThrowsNotImplementedAndWrongTypeThrowsInvalidCall()
    {
        AssertCode(NOT_IMPLEMENTED, () => m_objRemote.GetIntFeature("NoSuchFeature"));  // managed check
        AssertCode(NOT_IMPLEMENTED, () => m_objRemote.GetFeatureType("NoSuchFeature")); // library's answer
        // Gain is a float feature, so asking for it as an integer gives INVALID_CALL, not
        // NOT_IMPLEMENTED.
        AssertCode(INVALID_CALL, () => m_objRemote.GetIntFeature("Gain"));
    }

    [Fact]
    public void ValuesOutsideTheirLimitsThrowOutOfRangeAndKeepTheOldValue()
    {
        IIntFeature objWidth = m_objRemote.GetIntFeature("Width");
        AssertCode(OUT_OF_RANGE, () => objWidth.SetValue(60)); // off the step of 8
        m_objRemote.GetIntFeature("OffsetX").SetValue(64);     // Width max becomes 128 - 64
        Assert.Equal(64L, objWidth.GetMax());
        // 72 is on the step of 8 but above the new maximum of 64.
        AssertCode(OUT_OF_RANGE, () => objWidth.SetValue(72));
        IFloatFeature objGain = m_objRemote.GetFloatFeature("Gain");
        // 24.5 is above Gain's maximum. NaN must also be refused even though it fails every
        // comparison.
        AssertCode(OUT_OF_RANGE, () => objGain.SetValue(24.5));
        AssertCode(OUT_OF_RANGE, () => objGain.SetValue(double.NaN));
        AssertCode(OUT_OF_RANGE, () => m_objRemote.GetEnumFeature("PixelFormat").SetValue("Mono8")); // the mono camera's
        AssertCode(OUT_OF_RANGE, () => m_objRemote.GetStringFeature("DeviceUserID").SetValue(new string('u', 33)));
        AssertCode(OUT_OF_RANGE, () => m_objRemote.GetRegisterFeature("UserData").SetBuffer(new byte[65]));

        // None of the refused writes took effect: Width keeps its default of 64, and the other
        // values keep their defaults too.
        Assert.Equal((64L, 0.0, "BayerRG8", "left-colour"), (objWidth.GetValue(), objGain.GetValue(),
            m_objRemote.GetEnumFeature("PixelFormat").GetValue(), m_objRemote.GetStringFeature("DeviceUserID").GetValue()));
    }

    [Fact]
    public void ReadOnlyFeaturesAndLockedOnesWhileGrabbingThrowInvalidAccess()
    {
        // WidthMax is read-only, so even the in-range value 128 gives INVALID_ACCESS.
        AssertCode(INVALID_ACCESS, () => m_objRemote.GetIntFeature("WidthMax").SetValue(128));
        IGXStream objStream = m_objDevice.OpenStream(0);
        objStream.StartGrab();
        // Starting the grab locks Width and PixelFormat, and IsWritable reports the lock.
        Assert.False(m_objRemote.IsWritable("Width"));
        AssertCode(INVALID_ACCESS, () => m_objRemote.GetIntFeature("Width").SetValue(32));
        AssertCode(INVALID_ACCESS, () => m_objRemote.GetEnumFeature("PixelFormat").SetValue("RGB8"));
        m_objRemote.GetFloatFeature("Gain").SetValue(3); // not locked
        // StopGrab lifts the lock, so the same Width write now succeeds.
        objStream.StopGrab();
        m_objRemote.GetIntFeature("Width").SetValue(32);
        Assert.Equal(32L, m_objRemote.GetIntFeature("Width").GetValue());
    }

    // ---- job 7 ----

    [Fact]
    public void FeatureCallbacksRunEachForItsOwnFeatureUntilItsHandleIsUnregistered()
    {
        object objGainParam = new object(), objExposureParam = new object();
        List<(object, string)> listGain = new List<(object, string)>(), listExposure = new List<(object, string)>();
        // Each registration returns its own handle. The callback receives the registration's
        // parameter object and the feature's name.
        GX_FEATURE_CALLBACK_HANDLE hGain = m_objRemote.RegisterFeatureCallback("Gain", objGainParam, (p, s) => listGain.Add((p, s)));
        GX_FEATURE_CALLBACK_HANDLE hExposure = m_objRemote.RegisterFeatureCallback("ExposureTime", objExposureParam, (p, s) => listExposure.Add((p, s)));
        GC.Collect(); // the first registration's native delegate must outlive the second registration
        GC.WaitForPendingFinalizers();
        IFloatFeature objGain = m_objRemote.GetFloatFeature("Gain");
        IFloatFeature objExposure = m_objRemote.GetFloatFeature("ExposureTime");
        objGain.SetValue(1);
        objGain.SetValue(2);
        objExposure.SetValue(1000);
        // Two Gain writes give two Gain calls and nothing in the ExposureTime list.
        Assert.Equal(new[] { (objGainParam, "Gain"), (objGainParam, "Gain") }, listGain);
        Assert.Equal(new[] { (objExposureParam, "ExposureTime") }, listExposure);

        m_objRemote.UnregisterFeatureCallback(hGain); // the first handle, not the last registered
        objGain.SetValue(3);
        objExposure.SetValue(2000);
        // Gain's count stays at 2 after unregistering, while ExposureTime's count rises from 1 to
        // 2.
        Assert.Equal(2, listGain.Count);
        Assert.Equal(2, listExposure.Count);
        // Removes the remaining callback so none is left registered when Dispose runs.
        m_objRemote.UnregisterFeatureCallback(hExposure);
    }

    // ---- job 8 ----

    [Fact]
    public void RegistersReadBackWhatWasWrittenSinglyAndStacked()
    {
        // Writes 4 bytes at register address 0x100 for the stacked read below to fetch.
        m_objRemote.WritePort(0x100, new byte[] { 1, 2, 3, 4 }, 4);
        byte[][] arrBufs = { new byte[] { 5, 6 }, new byte[] { 7, 8, 9, 10 }, new byte[4], new byte[4] };
        // The stack entries carry raw pointers, so the arrays are pinned to keep the garbage
        // collector from moving them; the pins are freed in finally.
        GCHandle[] arrPins = arrBufs.Select(a => GCHandle.Alloc(a, GCHandleType.Pinned)).ToArray();
        try
        {
            // Builds one stack entry pointing at the k-th pinned buffer, with that buffer's length
            // as its size.
            Func<ulong, int, GX_REGISTER_STACK_ENTRY> Entry = (nAddress, k) => new GX_REGISTER_STACK_ENTRY
                { Address = nAddress, pBuffer = arrPins[k].AddrOfPinnedObject(), Size = (uint)arrBufs[k].Length };
            // nCount goes in as the number of entries and comes back as the number done; the same
            // variable serves the read.
            uint nCount = 2;
            m_objRemote.WritePortStacked(new[] { Entry(0x200, 0), Entry(0xFFC, 1) }, ref nCount); // 0xFFC: the last 4 bytes
            // Reads the single write at 0x100 and the stacked write at 0xFFC into the two zeroed
            // 4-byte buffers.
            m_objRemote.ReadPortStacked(new[] { Entry(0x100, 2), Entry(0xFFC, 3) }, ref nCount);
            Assert.Equal(2u, nCount);
        }
        finally { Array.ForEach(arrPins, h => h.Free()); }
        Assert.Equal(new byte[] { 1, 2, 3, 4 }, arrBufs[2]);
        Assert.Equal(new byte[] { 7, 8, 9, 10 }, arrBufs[3]);
        byte[] arrRead = new byte[2];
        m_objRemote.ReadPort(0x200, arrRead, 2);
        Assert.Equal(new byte[] { 5, 6 }, arrRead);

        m_objRemote.WritePort(0x800, new byte[] { 0xAA, 0xBB }, 2); // where UserData lies
        // The UserData register feature reflects the raw port write.
        Assert.Equal(new byte[] { 0xAA, 0xBB }, m_objRemote.GetRegisterFeature("UserData").GetBuffer().Take(2));
    }

    [Fact]
    public void RegisterAccessOutsideTheSpaceOrOffTheDeviceHandleThrows()
    {
        // 0x1000 is the first address past the register space, whose last 4 bytes start at 0xFFC.
        AssertCode(OUT_OF_RANGE, () => m_objRemote.ReadPort(0x1000, new byte[1], 1));
        // Writing 4 bytes at 0xFFE would end at 0x1002, past 0x1000.
        AssertCode(OUT_OF_RANGE, () => m_objRemote.WritePort(0xFFE, new byte[4], 4)); // runs past the end
        AssertCode(NOT_IMPLEMENTED, () => m_objDevice.GetFeatureControl().ReadPort(0, new byte[1], 1)); // local device port
    }

    // ---- job 9 ----

    [Theory, InlineData(false), InlineData(true)]
    public void FeatureLoadRestoresWhatFeatureSaveWrote(bool bWide)
    {
        // the W forms take a path that only UTF-16 carries whole
        string strPath = TempPath(bWide ? "GxIAPINET-設定-ü" : "GxIAPINET-settings");
        // Writes Width first, then Gain, PixelFormat, DeviceUserID and a 64-byte UserData filled
        // with one byte value.
        Action<int, double, string, string, byte> Set = (nWidth, dGain, strFormat, strUserID, byData) =>
        {
            m_objRemote.GetIntFeature("Width").SetValue(nWidth);
            m_objRemote.GetFloatFeature("Gain").SetValue(dGain);
            m_objRemote.GetEnumFeature("PixelFormat").SetValue(strFormat);
            m_objRemote.GetStringFeature("DeviceUserID").SetValue(strUserID);
            m_objRemote.GetRegisterFeature("UserData").SetBuffer(Enumerable.Repeat(byData, 64).ToArray());
        };
        try
        {
            Set(32, 6.5, "BayerRG12Packed", "saved=1", 0x5A);
            if (bWide) m_objRemote.FeatureSaveW(strPath); else m_objRemote.FeatureSave(strPath);
            Assert.True(File.Exists(strPath));
            // Overwrites every saved value, so each check below can only pass if the load restored
            // it.
            Set(64, 0.25, "BGR8", "changed", 0);

            if (bWide) m_objRemote.FeatureLoadW(strPath); else m_objRemote.FeatureLoad(strPath);

            Assert.Equal((32L, 6.5, "BayerRG12Packed", "saved=1"), (m_objRemote.GetIntFeature("Width").GetValue(),
                m_objRemote.GetFloatFeature("Gain").GetValue(), m_objRemote.GetEnumFeature("PixelFormat").GetValue(),
                m_objRemote.GetStringFeature("DeviceUserID").GetValue()));
            // The register contents are restored as well as the typed features.
            Assert.Equal(Enumerable.Repeat((byte)0x5A, 64), m_objRemote.GetRegisterFeature("UserData").GetBuffer());
        }
        finally { File.Delete(strPath); }
    }

    [Fact]
    public void FeatureLoadAppliesLimitsThatDependOnEachOther()
    {
        string strPath = TempPath("GxIAPINET-limits");
        IIntFeature objWidth = m_objRemote.GetIntFeature("Width"), objOffsetX = m_objRemote.GetIntFeature("OffsetX");
        try
        {
            // Saves Width 128 together with OffsetX 0.
            objWidth.SetValue(128);
            m_objRemote.FeatureSave(strPath);
            objWidth.SetValue(64);
            objOffsetX.SetValue(64); // Width max 64: the saved 128 fits only once OffsetX is back to 0

            // The load succeeds only if OffsetX returns to 0 before Width 128 is checked against
            // its maximum.
            m_objRemote.FeatureLoad(strPath);

            Assert.Equal((128L, 0L), (objWidth.GetValue(), objOffsetX.GetValue()));
        }
        finally { File.Delete(strPath); }
    }

    [Fact]
    public void SettingsFileCallsWithoutAPathThrowInvalidParameter()
    {
        // Both narrow and wide save and load forms must refuse null and the empty string with
        // INVALID_PARAMETER.
        foreach (Action<string> fn in new Action<string>[] { m_objRemote.FeatureSave, m_objRemote.FeatureLoad, m_objRemote.FeatureSaveW, m_objRemote.FeatureLoadW })
        {
            AssertCode(INVALID_PARAMETER, () => fn(null));
            AssertCode(INVALID_PARAMETER, () => fn(""));
        }
    }
}
