/*
 * Exercises the factory singleton against the simulated cameras: initialisation and log type,
 * enumeration into caller lists, interface lookup, opening and closing cameras by serial, MAC, IP
 * and user ID, GigE IP configuration and action commands, and the codes and messages failures
 * carry. Every test runs between the constructor's Init and Dispose's Uninit, so cameras a test
 * leaves open do not reach the next one. AssertCode checks that an action throws CGalaxyException
 * with a given status. Describe flattens a device info into one pipe-joined string, so a whole
 * camera record can be compared against COLOUR or MONO in a single assertion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using GxIAPINET;
using Xunit;
using static GxIAPINET.GX_ACCESS_MODE;
using static GxIAPINET.GX_STATUS_LIST;

// The factory is a process-wide singleton: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GxIAPINET.Tests;

/// <summary>
/// Jobs 1-4, 17 and 18 of JOBS.md on the simulated cameras (stubs/gxiapi).
/// Init and Uninit around each test give each a fresh simulated world.
/// </summary>
public class FactoryTests : IDisposable
{
    /// <summary>
    /// The colour GigE camera's MAC, which also appears in COLOUR. It is the key the IP
    /// configuration and force-IP calls use to reach that camera.
    /// </summary>
    private const string MAC = "02-00-00-00-01-0A";
    // every field of IGXDeviceInfo, in the order of Describe
    private const string COLOUR = "Stub Optics|SO-GC64 Colour|SOGC0001|Stub Optics SO-GC64 Colour (SOGC0001)|SOGC0001|left-colour|"
        + "GX_ACCESS_STATUS_READWRITE|GX_DEVICE_CLASS_GEV|02-00-00-00-01-0A|127.0.1.10|255.255.255.0|127.0.1.254|"
        + "02-00-00-00-01-01|127.0.1.1|255.255.255.0|127.0.1.254|Simulated loopback Ethernet adapter";
    /// <summary>
    /// The USB3 camera has no network addresses or adapter, so every field after its device class
    /// comes back as an empty string.
    /// </summary>
    private const string MONO = "Stub Sensors|SS-UM64 Mono|SSUM0002|Stub Sensors SS-UM64 Mono (SSUM0002)|SSUM0002|right-mono|"
        + "GX_ACCESS_STATUS_READWRITE|GX_DEVICE_CLASS_U3V|||||||||";

    /// <summary>
    /// The one shared factory instance, not a new one per test class, which is why the assembly
    /// disables parallel tests.
    /// </summary>
    private readonly IGXFactory m_objFactory = IGXFactory.GetInstance();

    public FactoryTests() { m_objFactory.Init(); }

    public void Dispose() { m_objFactory.Uninit(); }

    /// <summary>
    /// Fails if the action throws nothing or throws another exception type, and also if the code
    /// differs from the enum's integer value.
    /// </summary>
    private static void AssertCode(GX_STATUS_LIST emCode, Action action)
        => Assert.Equal((int)emCode, Assert.Throws<CGalaxyException>(action).GetErrorCode());

    /// <summary>
    /// Joins the seventeen getters in COLOUR's field order. Enum values print by name, so the
    /// access status appears as GX_ACCESS_STATUS_READWRITE.
    /// </summary>
    private static string Describe(IGXDeviceInfo d) => string.Join("|", d.GetVendorName(), d.GetModelName(), d.GetSN(),
        d.GetDisplayName(), d.GetDeviceID(), d.GetUserID(), d.GetAccessStatus(), d.GetDeviceClass(), d.GetMAC(), d.GetIP(),
        d.GetSubnetMask(), d.GetGateway(), d.GetNICMAC(), d.GetNICIP(), d.GetNICSubnetMask(), d.GetNICGateway(), d.GetNICDescription());

    /// <summary>
    /// Builds a fresh list each time because enumeration refuses a non-empty one. Unlike
    /// UpdateDeviceList, this form also finds a camera forced outside its subnet, as
    /// ForcedIpOutOfTheSubnetIsFoundOnlyByUpdateAllDeviceList shows.
    /// </summary>
    private List<IGXDeviceInfo> UpdateAll()
    {
        List<IGXDeviceInfo> list = new List<IGXDeviceInfo>();
        m_objFactory.UpdateAllDeviceList(200, list);
        return list;
    }

    /// <summary>
    /// Enumerates first so the serial lookup can find the colour camera; for an unknown serial,
    /// OpenDeviceBySN returns null.
    /// </summary>
    private IGXDevice OpenColour(GX_ACCESS_MODE emMode)
    {
        m_objFactory.UpdateDeviceList(200);
        return m_objFactory.OpenDeviceBySN("SOGC0001", emMode);
    }

    [Fact]
    public void CallsBeforeInitThrowNotInitialised()
    {
        IGXFactory objFactory = IGXFactory.GetInstance();
        // Undoes the constructor's Init, leaving the singleton uninitialised, so the enumeration
        // must fail with GX_STATUS_NOT_INIT_API. Dispose then calls Uninit once more.
        objFactory.Uninit();
        CGalaxyException ex = Assert.Throws<CGalaxyException>(() => objFactory.UpdateDeviceList(200, new List<IGXDeviceInfo>()));
        Assert.Equal((int)GX_STATUS_LIST.GX_STATUS_NOT_INIT_API, ex.GetErrorCode());
    }

    // ---- job 1 ----

    [Fact]
    public void InitSetsLogTypeAndUninitClosesOpenCameras()
    {
        // A second Init on an already initialised factory is expected to succeed.
        m_objFactory.Init();
        uint nLogType = 0;
        m_objFactory.SetLogType((uint)(GX_LOG_TYPE_LIST.GX_LOG_TYPE_ERROR | GX_LOG_TYPE_LIST.GX_LOG_TYPE_WARN));
        m_objFactory.GetLogType(ref nLogType);
        // GetLogType writes into its ref argument; the test expects the combined ERROR and WARN
        // flags to read back as 0x110.
        Assert.Equal(0x110u, nLogType);
        IGXDevice objDevice = OpenColour(GX_ACCESS_EXCLUSIVE);
        IGXStream objStream = objDevice.OpenStream(0);
        IGXDevice objMono = m_objFactory.OpenDeviceBySN("SSUM0002", GX_ACCESS_EXCLUSIVE);

        // Uninit runs with both cameras and a stream still open. After the re-Init, the old
        // wrappers must answer GX_STATUS_INVALID_CALL instead of reaching the new session.
        m_objFactory.Uninit();
        m_objFactory.Init();
        AssertCode(GX_STATUS_INVALID_CALL, () => objDevice.GetStreamCount()); // "The device is closed"
        AssertCode(GX_STATUS_INVALID_CALL, () => objStream.StartGrab());
        AssertCode(GX_STATUS_INVALID_CALL, () => objMono.GetStreamCount());
    }

    // ---- job 2 ----

    [Fact]
    public void EnumerationFormsListTheCamerasWithTheirInfo()
    {
        List<IGXDeviceInfo> list = new List<IGXDeviceInfo>();
        m_objFactory.UpdateDeviceList(200, list);
        // The list-filling form, the array-returning form and the all-device form all give the
        // colour camera first, then the mono one.
        Assert.Equal(new[] { COLOUR, MONO }, list.Select(Describe));
        Assert.Equal(new[] { COLOUR, MONO }, m_objFactory.UpdateDeviceList(200).Select(Describe));
        Assert.Equal(new[] { COLOUR, MONO }, UpdateAll().Select(Describe));
        list = new List<IGXDeviceInfo>();
        // Passing U3V as the transport-layer filter leaves out the GigE camera.
        m_objFactory.UpdateAllDeviceListEx((ulong)GX_TL_TYPE_LIST.GX_TL_TYPE_U3V, 200, list);
        Assert.Equal(new[] { MONO }, list.Select(Describe));
    }

    [Fact]
    public void EnumerationRefusesANonEmptyOrNullList()
    {
        List<IGXDeviceInfo> listFull = UpdateAll();
        // A list that already holds cameras is refused rather than appended to.
        AssertCode(GX_STATUS_INVALID_PARAMETER, () => m_objFactory.UpdateDeviceList(200, listFull));
        AssertCode(GX_STATUS_INVALID_PARAMETER, () => m_objFactory.UpdateAllDeviceList(200, listFull));
        // A null list is refused with INVALID_PARAMETER here, whatever mask is passed.
        AssertCode(GX_STATUS_INVALID_PARAMETER, () => m_objFactory.UpdateAllDeviceListEx(6, 200, null));
    }

    // ---- job 3 ----

    [Fact]
    public void InterfacesGiveTheirInfoCamerasAndFeatures()
    {
        // Interfaces exist only after an enumeration, as
        // InterfacesFollowTheLastEnumerationAndRefuseBadLists shows.
        m_objFactory.UpdateDeviceList(200);
        List<IGXInterfaceInfo> listInfo = new List<IGXInterfaceInfo>();
        m_objFactory.GetAllInterfaceInfo(listInfo);
        // joined with '|': a model name with stray bytes of the union after it would not match
        Assert.Equal(new[] { "GX_TL_TYPE_GEV|Simulated GigE Interface|GEV-IF-0|Simulated GigE NIC|NIC-0001",
                             "GX_TL_TYPE_U3V|Simulated USB3 Interface|U3V-IF-0|Simulated USB3 host controller|USB-0002" },
            listInfo.Select(i => string.Join("|", i.GetType(), i.GetModelName(), i.GetInterfaceID(), i.GetDisplayName(), i.GetSerialNumber())));

        // For each interface, the expected text joins the serial of its single camera, its
        // InterfaceID string feature and its InterfaceType enum feature.
        string[] arrExpected = { "SOGC0001 GEV-IF-0 GigEVision", "SSUM0002 U3V-IF-0 USB3Vision" };
        // Interface indices start at 1: indices 1 and 2 are valid here, while 0 and 3 give
        // OUT_OF_RANGE.
        for (uint n = 1; n <= 2; n++)
        {
            IGXInterface objInterface = m_objFactory.GetInterface(n);
            // Assert.Same checks that the interface hands back the very info object
            // GetAllInterfaceInfo returned, not a copy.
            Assert.Same(listInfo[(int)n - 1], objInterface.GetInterfaceInfo());
            List<IGXDeviceInfo> listDevice = new List<IGXDeviceInfo>();
            objInterface.GetAllDeviceInfo(listDevice);
            IGXFeatureControl objFeatures = objInterface.GetFeatureControl();
            Assert.Equal(arrExpected[n - 1], string.Join(" ", listDevice.Single().GetSN(),
                objFeatures.GetStringFeature("InterfaceID").GetValue(), objFeatures.GetEnumFeature("InterfaceType").GetValue()));
        }
        AssertCode(GX_STATUS_OUT_OF_RANGE, () => m_objFactory.GetInterface(0));
        AssertCode(GX_STATUS_OUT_OF_RANGE, () => m_objFactory.GetInterface(3));
    }

    [Fact]
    public void InterfacesFollowTheLastEnumerationAndRefuseBadLists()
    {
        List<IGXInterfaceInfo> listInfo = new List<IGXInterfaceInfo>();
        m_objFactory.GetAllInterfaceInfo(listInfo);
        Assert.Empty(listInfo);
        // Before any enumeration there is no interface 1.
        AssertCode(GX_STATUS_OUT_OF_RANGE, () => m_objFactory.GetInterface(1));

        // Enumerating only U3V leaves a single interface, so index 2 becomes out of range.
        m_objFactory.UpdateAllDeviceListEx((ulong)GX_TL_TYPE_LIST.GX_TL_TYPE_U3V, 200, new List<IGXDeviceInfo>());
        m_objFactory.GetAllInterfaceInfo(listInfo);
        Assert.Equal(GX_TL_TYPE_LIST.GX_TL_TYPE_U3V, listInfo.Single().GetType());
        AssertCode(GX_STATUS_OUT_OF_RANGE, () => m_objFactory.GetInterface(2));
        // listInfo still holds the U3V entry, so the second call is refused.
        AssertCode(GX_STATUS_INVALID_PARAMETER, () => m_objFactory.GetAllInterfaceInfo(listInfo));

        IGXInterface objInterface = m_objFactory.GetInterface(1);
        // A list holding only a null entry still counts as non-empty.
        AssertCode(GX_STATUS_INVALID_PARAMETER, () => objInterface.GetAllDeviceInfo(new List<IGXDeviceInfo> { null }));
    }

    // ---- job 4 ----

    [Fact]
    public void OpenBySnMacIpAndUserIdThenClose()
    {
        // The returned array keeps the enumeration order: index 0 is the colour camera and index 1
        // the mono one.
        IGXDeviceInfo[] arrInfo = m_objFactory.UpdateDeviceList(200);
        IGXDevice objDevice = m_objFactory.OpenDeviceBySN("SOGC0001", GX_ACCESS_CONTROL);
        Assert.Same(arrInfo[0], objDevice.GetDeviceInfo());
        // While the control-mode handle is open, an exclusive open of the same camera by MAC gives
        // INVALID_ACCESS.
        AssertCode(GX_STATUS_INVALID_ACCESS, () => m_objFactory.OpenDeviceByMAC(MAC, GX_ACCESS_EXCLUSIVE));
        objDevice.Close();
        // each exclusive open below works only if the Close before it let the camera go
        objDevice = m_objFactory.OpenDeviceByMAC(MAC, GX_ACCESS_EXCLUSIVE);
        Assert.Same(arrInfo[0], objDevice.GetDeviceInfo());
        objDevice.Close();
        objDevice = m_objFactory.OpenDeviceByIP("127.0.1.10", GX_ACCESS_EXCLUSIVE);
        Assert.Same(arrInfo[0], objDevice.GetDeviceInfo());
        objDevice.Close();
        objDevice = m_objFactory.OpenDeviceByUserID("right-mono", GX_ACCESS_EXCLUSIVE);
        Assert.Same(arrInfo[1], objDevice.GetDeviceInfo());
        IGXFeatureControl objFeatures = objDevice.GetRemoteFeatureControl();
        objDevice.Close();

        // After Close, calls on the device and a second Close give INVALID_CALL. A feature control
        // taken before Close now holds a dead handle, so reading through it gives INVALID_HANDLE.
        AssertCode(GX_STATUS_INVALID_CALL, () => objDevice.GetRemoteFeatureControl());
        AssertCode(GX_STATUS_INVALID_CALL, () => objDevice.Close());
        AssertCode(GX_STATUS_INVALID_HANDLE, () => objFeatures.GetIntFeature("Width").GetValue());
    }

    [Fact]
    public void OpenOfAnUnknownCameraGivesNullOrThrows()
    {
        m_objFactory.UpdateDeviceList(200);
        // An unknown serial, MAC or user ID gives null. An unknown IP throws NOT_FOUND_DEVICE
        // instead, and an empty IP throws INVALID_PARAMETER.
        Assert.Null(m_objFactory.OpenDeviceBySN("NOPE0009", GX_ACCESS_CONTROL));
        Assert.Null(m_objFactory.OpenDeviceByMAC("02-00-00-00-09-09", GX_ACCESS_CONTROL));
        Assert.Null(m_objFactory.OpenDeviceByUserID("nobody", GX_ACCESS_CONTROL));
        AssertCode(GX_STATUS_NOT_FOUND_DEVICE, () => m_objFactory.OpenDeviceByIP("127.0.1.99", GX_ACCESS_CONTROL));
        AssertCode(GX_STATUS_INVALID_PARAMETER, () => m_objFactory.OpenDeviceByIP("", GX_ACCESS_CONTROL));
    }

    [Fact]
    public void OpenByIpWithoutEnumerationReadsTheInfoFromTheCamera()
    {
        // No enumeration runs first. The info is then read from the camera itself, and it differs
        // from the enumerated one only in an UNKNOWN access status.
        IGXDevice objDevice = m_objFactory.OpenDeviceByIP("127.0.1.10", GX_ACCESS_CONTROL);
        Assert.Equal(COLOUR.Replace("READWRITE", "UNKNOWN"), Describe(objDevice.GetDeviceInfo()));
        Assert.Equal(64, objDevice.GetRemoteFeatureControl().GetIntFeature("Width").GetValue());
    }

    // ---- job 17 (GigEResetDevice: DeviceTests) ----

    [Fact]
    public void IpConfigurationSetsAStaticAddressAndDefaultRestoresIt()
    {
        m_objFactory.GigEIpConfiguration(MAC, GX_IP_CONFIGURE_MODE.IP_CONFIGURE_STATIC_IP, "127.0.1.20", "255.255.255.0", "127.0.1.254", "renamed");
        IGXDeviceInfo objInfo = UpdateAll()[0];
        Assert.Equal(("127.0.1.20", "renamed"), (objInfo.GetIP(), objInfo.GetUserID()));
        m_objFactory.GigEIpConfiguration(MAC, GX_IP_CONFIGURE_MODE.IP_CONFIGURE_DEFAULT, "", "", "", "left-colour");
        Assert.Equal(COLOUR, Describe(UpdateAll()[0]));
    }

    [Fact]
    public void ForcedIpOutOfTheSubnetIsFoundOnlyByUpdateAllDeviceList()
    {
        // Moves the colour camera into 127.0.2.x. UpdateDeviceList then sees only the mono camera,
        // and opening by the new IP fails until UpdateAll has found it.
        m_objFactory.GigEForceIp(MAC, "127.0.2.10", "255.255.255.0", "127.0.2.254");
        Assert.Equal("SSUM0002", m_objFactory.UpdateDeviceList(200).Single().GetSN());
        AssertCode(GX_STATUS_NOT_FOUND_DEVICE, () => m_objFactory.OpenDeviceByIP("127.0.2.10", GX_ACCESS_CONTROL));
        IGXDeviceInfo objInfo = UpdateAll()[0];
        Assert.Equal(("SOGC0001", "127.0.2.10", "127.0.2.254"), (objInfo.GetSN(), objInfo.GetIP(), objInfo.GetGateway()));
        // Once UpdateAll has listed the camera, opening by the forced IP works and returns that
        // enumeration's info object.
        IGXDevice objDevice = m_objFactory.OpenDeviceByIP("127.0.2.10", GX_ACCESS_CONTROL);
        Assert.Same(objInfo, objDevice.GetDeviceInfo());
        objDevice.Close();
        // Forces the original address back, so the re-enumerated record matches COLOUR again.
        m_objFactory.GigEForceIp(MAC, "127.0.1.10", "255.255.255.0", "127.0.1.254");
        Assert.Equal(COLOUR, Describe(m_objFactory.UpdateDeviceList(200)[0]));
    }

    [Fact]
    public void ActionCommandsTriggerOnlyAMatchingCamera()
    {
        IGXDevice objDevice = OpenColour(GX_ACCESS_EXCLUSIVE);
        IGXFeatureControl objFeatures = objDevice.GetRemoteFeatureControl();
        // The camera answers an action command only if the device key and group key equal these
        // values and the command's group mask shares a bit with 0x4.
        objFeatures.GetIntFeature("ActionDeviceKey").SetValue(0x11);
        objFeatures.GetIntFeature("ActionGroupKey").SetValue(0x22);
        objFeatures.GetIntFeature("ActionGroupMask").SetValue(0x4);
        // With triggering on, frames come only from action commands. The stream must be grabbing
        // and acquisition started for a command to yield a frame.
        objFeatures.GetEnumFeature("TriggerMode").SetValue("On");
        IGXStream objStream = objDevice.OpenStream(0);
        objStream.StartGrab();
        objFeatures.GetCommandFeature("AcquisitionStart").Execute();

        // Room for two result structs. nResults goes in as that capacity and comes back as the
        // number of cameras that answered.
        IntPtr pResults = Marshal.AllocHGlobal(2 * Marshal.SizeOf<GX_GIGE_ACTION_COMMAND_RESULT>());
        try
        {
            uint nResults = 2;
            // Mask 0x6 shares bit 0x4 with the camera's mask, and the command is sent to the
            // subnet broadcast address.
            m_objFactory.GigEIssueActionCommand(0x11, 0x22, 0x6, "127.0.1.255", "", 500, ref nResults, pResults);
            Assert.Equal(1u, nResults);
            GX_GIGE_ACTION_COMMAND_RESULT stResult = Marshal.PtrToStructure<GX_GIGE_ACTION_COMMAND_RESULT>(pResults);
            // DeviceAddress is a fixed byte array of ASCII text padded with NULs, hence the
            // TrimEnd; the expected Status is 0.
            Assert.Equal(("127.0.1.10", 0), (Encoding.ASCII.GetString(stResult.DeviceAddress).TrimEnd('\0'), stResult.Status));
            IFrameData objFrame = objStream.DQBuf(1000);
            Assert.Equal(0ul, objFrame.GetFrameID());
            ulong nDue = objFrame.GetTimeStamp() + 100000000; // 100 ms after the first frame
            // Hands the buffer back so the stream has one to fill for the next frame.
            objStream.QBuf(objFrame);

            nResults = 2;
            // The device key 0x12 differs from 0x11, so no camera answers, nResults comes back 0
            // and no frame arrives within 200 ms.
            m_objFactory.GigEIssueActionCommand(0x12, 0x22, 0x4, "127.0.1.255", "", 500, ref nResults, pResults);
            Assert.Equal(0u, nResults);
            AssertCode(GX_STATUS_TIMEOUT, () => objStream.DQBuf(200));

            nResults = 2;
            // The scheduled command carries nDue. The second frame must have frame ID 1 and a
            // timestamp no earlier than nDue.
            m_objFactory.GigEIssueScheduledActionCommand(0x11, 0x22, 0x4, nDue, "127.0.1.255", "", 500, ref nResults, pResults);
            Assert.Equal(1u, nResults);
            objFrame = objStream.DQBuf(2000);
            Assert.Equal(1ul, objFrame.GetFrameID());
            Assert.True(objFrame.GetTimeStamp() >= nDue);
        }
        finally
        {
            // Runs even when an assertion fails, so the native buffer is always released.
            Marshal.FreeHGlobal(pResults);
        }
    }

    // ---- job 18 ----

    [Fact]
    public void FailuresCarryTheLibrarysCodeAndMessage()
    {
        IGXDevice objDevice = OpenColour(GX_ACCESS_CONTROL);
        // 7 lies below Width's minimum of 8 and off its step, so the setter throws OUT_OF_RANGE.
        CGalaxyException ex = Assert.Throws<CGalaxyException>(() => objDevice.GetRemoteFeatureControl().GetIntFeature("Width").SetValue(7));
        Assert.Equal((int)GX_STATUS_OUT_OF_RANGE, ex.GetErrorCode());
        Assert.Contains("Width", ex.Message); // the stand-in's own text
        // decoded as the library wrote it (UTF-8), non-ASCII path included
        string strPath = Path.Combine(Path.GetTempPath(), "gx-fehlt-\u00fc-" + Guid.NewGuid() + ".txt");
        // The GUID makes sure no such file exists, so the import fails with GX_STATUS_ERROR. Its
        // message must contain the full path, ü included.
        ex = Assert.Throws<CGalaxyException>(() => objDevice.ImportConfigFileW(strPath, false));
        Assert.Equal((int)GX_STATUS_ERROR, ex.GetErrorCode());
        Assert.Contains(strPath, ex.Message);
    }
}
