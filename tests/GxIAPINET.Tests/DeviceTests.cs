/*
 * Tests IGXDevice against simulated cameras: info and features, persistent IP, config files, event
 * queue, connection callbacks and reset. Each test opens cameras by serial number in exclusive
 * mode. It then checks either a value or, through AssertCode, the status code of the
 * CGalaxyException that a call throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;
using static GxIAPINET.GX_RESET_DEVICE_MODE;
using static GxIAPINET.GX_STATUS_LIST;

namespace GxIAPINET.Tests;

/// <summary>
/// Job 5 of JOBS.md (and GigEResetDevice of job 17) on the simulated cameras
/// (stubs/gxiapi); each test starts from a fresh, enumerated simulated world.
/// </summary>
public class DeviceTests : IDisposable
{
    /// <summary>
    /// Passed to GigEResetDevice; the tests show this MAC reaches the camera opened as SOGC0001.
    /// </summary>
    private const string MAC = "02-00-00-00-01-0A";
    private readonly IGXFactory m_objFactory = IGXFactory.GetInstance();
    private readonly IGXDeviceInfo[] m_arrInfo;

    /// <summary>
    /// xUnit builds a new instance for each test and disposes it afterwards, so Init and Uninit
    /// bracket every test. The enumerated array is kept to check that GetDeviceInfo returns the
    /// same object.
    /// </summary>
    public DeviceTests() { m_objFactory.Init(); m_arrInfo = m_objFactory.UpdateDeviceList(200); }

    public void Dispose() { m_objFactory.Uninit(); }

    /// <summary>
    /// Assert.Throws requires exactly CGalaxyException. The enum is cast to int to compare it with
    /// GetErrorCode.
    /// </summary>
    private static void AssertCode(GX_STATUS_LIST emCode, Action action)
        => Assert.Equal((int)emCode, Assert.Throws<CGalaxyException>(action).GetErrorCode());

    private IGXDevice Open(string strSN) => m_objFactory.OpenDeviceBySN(strSN, GX_ACCESS_MODE.GX_ACCESS_EXCLUSIVE);

    private static IIntFeature Width(IGXDevice objDevice) => objDevice.GetRemoteFeatureControl().GetIntFeature("Width");

    [Fact]
    public void CameraGivesItsInfoFeatureControlsStreamAndImageProcessConfig()
    {
        IGXDevice objDevice = Open("SOGC0001");
        Assert.Same(m_arrInfo[0], objDevice.GetDeviceInfo());
        Assert.Equal(64, Width(objDevice).GetValue());
        IGXFeatureControl objLocal = objDevice.GetFeatureControl();
        Assert.Equal(0x7F00010A, objLocal.GetIntFeature("GevDeviceIPAddress").GetValue());
        Assert.Equal("SOGC0001", objLocal.GetStringFeature("DeviceID").GetValue());
        Assert.Equal(1u, objDevice.GetStreamCount());
        IGXStream objStream = objDevice.OpenStream(0);
        Assert.Equal(5, objStream.GetFeatureControl().GetIntFeature("StreamAnnouncedBufferCount").GetValue());
        // 64 × 48 = 3072 bytes, where 64 matches the Width read above.
        Assert.Equal(64ul * 48, objStream.GetPayloadSize());
        // The camera has one stream, so only ID 0 opens.
        AssertCode(GX_STATUS_OUT_OF_RANGE, () => objDevice.OpenStream(1));

        Assert.Equal(0x28F9F3E28F9F3E28, objDevice.CreateImageProcessConfig().GetColorCorrectionParam());
        Assert.Equal(0, Open("SSUM0002").CreateImageProcessConfig().GetColorCorrectionParam());
    }

    [Fact]
    public void PersistentIpRoundTrips()
    {
        IGXDevice objDevice = Open("SOGC0001");
        string strIP = null, strMask = null, strGateway = null;
        objDevice.GetPersistentIpAddress(ref strIP, ref strMask, ref strGateway);
        Assert.Equal(("127.0.1.10", "255.255.255.0", "127.0.1.254"), (strIP, strMask, strGateway));
        objDevice.SetPersistentIpAddress("127.0.1.50", "255.255.0.0", "127.0.1.1");
        objDevice.GetPersistentIpAddress(ref strIP, ref strMask, ref strGateway);
        Assert.Equal(("127.0.1.50", "255.255.0.0", "127.0.1.1"), (strIP, strMask, strGateway));
        // Puts back the starting values read at the top.
        objDevice.SetPersistentIpAddress("127.0.1.10", "255.255.255.0", "127.0.1.254");
    }

    [Fact]
    public void ImportedConfigFileRestoresTheExportedValues()
    {
        IGXDevice objDevice = Open("SOGC0001");
        // A Guid in the folder name keeps runs apart, and the finally block removes the folder
        // with both files.
        string strDir = Path.Combine(Path.GetTempPath(), "gx-device-tests-" + Guid.NewGuid());
        Directory.CreateDirectory(strDir);
        try
        {
            string strAnsi = Path.Combine(strDir, "colour.txt");
            // A name with non-ASCII letters exercises the wide-path W variants.
            string strWide = Path.Combine(strDir, "Kamera-\u00c4\u00d6\u00dc-\u76f8\u673a.txt");
            Width(objDevice).SetValue(96);
            objDevice.ExportConfigFile(strAnsi);
            Width(objDevice).SetValue(32);
            objDevice.ExportConfigFileW(strWide);
            Assert.True(File.Exists(strWide));

            // Trace: the ANSI file holds Width 96 and the wide file 32. After Width is set to 8,
            // each import with verification must bring back its own value.
            Width(objDevice).SetValue(8);
            objDevice.ImportConfigFile(strAnsi, true);
            Assert.Equal(96, Width(objDevice).GetValue());
            objDevice.ImportConfigFileW(strWide, true);
            Assert.Equal(32, Width(objDevice).GetValue());
        }
        finally
        {
            Directory.Delete(strDir, true);
        }
    }

    [Fact]
    public void EachGrabbedFrameQueuesAnEventUntilFlushed()
    {
        IGXDevice objDevice = Open("SSUM0002");
        IGXFeatureControl objFeatures = objDevice.GetRemoteFeatureControl();
        objFeatures.GetEnumFeature("EventNotification").SetValue("On");
        // With trigger mode on, each TriggerSoftware below gives one frame. The three frames then
        // leave three queued events.
        objFeatures.GetEnumFeature("TriggerMode").SetValue("On");
        IGXStream objStream = objDevice.OpenStream(0);
        objStream.StartGrab();
        objFeatures.GetCommandFeature("AcquisitionStart").Execute();
        Assert.Equal(0u, objDevice.GetEventNumInQueue());
        for (int i = 0; i < 3; i++)
        {
            objFeatures.GetCommandFeature("TriggerSoftware").Execute();
            // DQBuf takes the frame with a timeout of 1000, and QBuf hands its buffer back to the
            // stream.
            objStream.QBuf(objStream.DQBuf(1000));
        }
        Assert.Equal(3u, objDevice.GetEventNumInQueue());
        objDevice.FlushEvent();
        Assert.Equal(0u, objDevice.GetEventNumInQueue());
    }

    [Fact]
    public void ReconnectResetRunsTheCallbacksUntilUnregistered()
    {
        IGXDevice objDevice = Open("SOGC0001");
        List<object> listCalls = new List<object>();
        // listCalls.Add serves as each delegate, so every call appends the user parameter it was
        // registered with.
        GX_DEVICE_OFFLINE_CALLBACK_HANDLE hOffline = objDevice.RegisterDeviceOfflineCallback("offline", listCalls.Add);
        objDevice.RegisterDeviceDisconnectCallback("disconnect", listCalls.Add);
        objDevice.RegisterDeviceReconnectCallback("reconnect", listCalls.Add);

        m_objFactory.GigEResetDevice(MAC, GX_MANUFACTURER_SPECIFIC_RECONNECT);
        Assert.Equal(new object[] { "offline", "disconnect", "reconnect" }, listCalls);
        Assert.Equal(64, Width(objDevice).GetValue());

        objDevice.UnregisterDeviceOfflineCallback(hOffline);
        objDevice.UnregisterDeviceDisconnectCallback();
        objDevice.UnregisterDeviceReconnectCallback();
        m_objFactory.GigEResetDevice(MAC, GX_MANUFACTURER_SPECIFIC_RECONNECT);
        // No callback runs once all three are unregistered, so the count stays at 3.
        Assert.Equal(3, listCalls.Count);
    }

    [Fact]
    public void EachOfflineCallbackRunsWithItsOwnParameterAndUnregisterStopsOnlyIt()
    {
        IGXDevice objDevice = Open("SOGC0001");
        List<object> listCalls = new List<object>();
        GX_DEVICE_OFFLINE_CALLBACK_HANDLE hFirst = objDevice.RegisterDeviceOfflineCallback("first", listCalls.Add);
        // Each registration gets its own handle, and the callbacks run in registration order.
        objDevice.RegisterDeviceOfflineCallback("second", listCalls.Add);
        m_objFactory.GigEResetDevice(MAC, GX_MANUFACTURER_SPECIFIC_RECONNECT);
        Assert.Equal(new object[] { "first", "second" }, listCalls);

        listCalls.Clear();
        objDevice.UnregisterDeviceOfflineCallback(hFirst);
        m_objFactory.GigEResetDevice(MAC, GX_MANUFACTURER_SPECIFIC_RECONNECT);
        Assert.Equal(new object[] { "second" }, listCalls);
    }

    [Fact]
    public void ResetTakesTheCameraOfflineUntilItsHandleIsClosed()
    {
        IGXDevice objDevice = Open("SOGC0001");
        IIntFeature objWidth = Width(objDevice);
        m_objFactory.GigEResetDevice(MAC, GX_MANUFACTURER_SPECIFIC_RESET);
        // Unlike the reconnect mode, a reset makes a feature object taken before it fail with
        // GX_STATUS_OFFLINE. Reopening fails the same way until the old handle is closed.
        AssertCode(GX_STATUS_OFFLINE, () => objWidth.GetValue());
        AssertCode(GX_STATUS_OFFLINE, () => Open("SOGC0001"));
        objDevice.Close();
        // After Close, a fresh open reads the starting Width of 64 again.
        Assert.Equal(64, Width(Open("SOGC0001")).GetValue());
    }
}
