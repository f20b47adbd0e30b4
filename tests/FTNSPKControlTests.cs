/*
 * Tests FTNSPKControl against a native API whose physical ports come from the NSPK_PHYSICAL_PORTS
 * environment variable. Start sets that variable, builds the control and clears earlier ports.
 * ErrorOf turns an expected FTNSPKException into its error code so that tests can compare codes.
 * Each test creates ports with the plain or Ex calls and reads them back through the Get*Info
 * calls or the Enum/Get index pairs. It also checks the codes returned for duplicate, missing or
 * empty input. Tests that change process-wide settings, such as the enabled flag or the TCP port,
 * restore them in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Xunit;

namespace SelroLix.NSPK.Tests
{
    /// <summary>
    /// The stand-in of the native API keeps one state per process, so these tests share one class,
    /// which xunit runs in order, and each starts from RemoveAll.
    /// </summary>
    public class FTNSPKControlTests
    {
        /// <summary>
        /// The variable is set before the control is built so that EnumPhysical reports ports 1, 2
        /// and 5. RemoveAll drops shared ports and connectors left by earlier tests.
        /// </summary>
        private static FTNSPKControl Start()
        {
            Environment.SetEnvironmentVariable("NSPK_PHYSICAL_PORTS", "1,2,5");
            FTNSPKControl nspk = new FTNSPKControl();
            nspk.RemoveAll();
            return nspk;
        }

        /// <summary>
        /// Assert.Throws needs exactly FTNSPKException, so the calling test fails if no exception
        /// or another type is thrown.
        /// </summary>
        private static FTNSPKErrorCode ErrorOf(Action call)
        {
            return Assert.Throws<FTNSPKException>(call).ErrorCode;
        }

        [Fact]
        public void PhysicalPortsComeFromTheSettingAndAnIndexPastTheEndThrows()
        {
            using (FTNSPKControl nspk = Start())
            {
                Assert.Equal(3u, nspk.EnumPhysical());
                // Indices 0 to 2 return the ports in the order of the variable "1,2,5", not sorted
                // or renumbered.
                Assert.Equal(new uint[] { 1, 2, 5 }, new[] { nspk.GetPhysical(0), nspk.GetPhysical(1), nspk.GetPhysical(2) });

                // Index 3 equals the count of 3 and is past the end, so the call throws
                // ftnspkErrorNoMoreItems with the message below.
                FTNSPKException ex = Assert.Throws<FTNSPKException>(() => nspk.GetPhysical(3));
                Assert.Equal(FTNSPKErrorCode.ftnspkErrorNoMoreItems, ex.ErrorCode);
                Assert.Equal("There is no object (possible reason: index is too high).", ex.ErrorMessage);
            }
        }

        [Fact]
        public void SharePhysicalExIsReadBackThroughGetPSharedInfo()
        {
            using (FTNSPKControl nspk = Start())
            {
                FTNSPKPShared port = new FTNSPKPShared();
                port.PortNo = 2;
                port.FixedBaudRate = true;
                port.BaudRate = 19200;
                port.FixedLineControl = true;
                port.DataBits = FTNSPKDataBits.ftnspkDataBits7;
                port.Parity = FTNSPKParity.ftnspkParityEven;
                port.StopBits = FTNSPKStopBits.ftnspkStopBitsTwo;
                port.FixedFlowControl = true;
                port.FlowControl = FTNSPKFlowControl.ftnspkFlowXonXoff;
                port.SpeedLimit = true;
                port.BufferData = true;
                // Port 2 is one of the configured physical ports; the port is passed by ref, as
                // the Ex call requires.
                nspk.SharePhysicalEx(ref port);

                FTNSPKPSharedInfo info = new FTNSPKPSharedInfo();
                nspk.GetPSharedInfo(2, ref info);
                Assert.Equal(2u, info.Port.PortNo);
                Assert.True(info.Port.FixedBaudRate);
                Assert.Equal(19200u, info.Port.BaudRate);
                Assert.True(info.Port.FixedLineControl);
                Assert.Equal(FTNSPKDataBits.ftnspkDataBits7, info.Port.DataBits);
                Assert.Equal(FTNSPKParity.ftnspkParityEven, info.Port.Parity);
                Assert.Equal(FTNSPKStopBits.ftnspkStopBitsTwo, info.Port.StopBits);
                Assert.True(info.Port.FixedFlowControl);
                Assert.Equal(FTNSPKFlowControl.ftnspkFlowXonXoff, info.Port.FlowControl);
                Assert.True(info.Port.SpeedLimit);
                Assert.True(info.Port.BufferData);
                Assert.True(info.Exists);
                Assert.True(info.Enabled);
                // No client has connected to the newly shared port, so the remote address is empty
                // and the state is disconnected.
                Assert.Equal("", info.RemoteAddress);
                Assert.Equal(FTNSPKConnectionState.ftnspkStateDisconnected, info.State);

                // Port 2 is already shared, which gives PortAlreadyExists. Port 3 is not in the
                // list 1, 2, 5, which gives NoSuchPort.
                Assert.Equal(FTNSPKErrorCode.ftnspkErrorPortAlreadyExists, ErrorOf(() => nspk.SharePhysical(2)));
                Assert.Equal(FTNSPKErrorCode.ftnspkErrorNoSuchPort, ErrorOf(() => nspk.SharePhysical(3)));
            }
        }

        [Fact]
        public void ShareVirtualExIsReadBackThroughGetVSharedInfo()
        {
            using (FTNSPKControl nspk = Start())
            {
                FTNSPKVShared port = new FTNSPKVShared();
                port.PortNo = 10;
                port.BitrateEmulation = true;
                port.Pinout = FTNSPKSerialPinout.ftnspkPinoutLoopback;
                port.DtrToDcd = false;
                port.DtrToRi = true;
                // Virtual port 10 does not have to be in the physical list.
                nspk.ShareVirtualEx(ref port);

                FTNSPKVSharedInfo info = new FTNSPKVSharedInfo();
                nspk.GetVSharedInfo(10, ref info);
                Assert.Equal(10u, info.Port.PortNo);
                Assert.True(info.Port.BitrateEmulation);
                Assert.Equal(FTNSPKSerialPinout.ftnspkPinoutLoopback, info.Port.Pinout);
                Assert.False(info.Port.DtrToDcd);
                Assert.True(info.Port.DtrToRi);
                Assert.True(info.Exists);
                Assert.True(info.Enabled);
                // Nothing has opened the virtual port yet, so Opened is false while Exists and
                // Enabled are true.
                Assert.False(info.Opened);
            }
        }

        [Fact]
        public void SetConnectorExIsReadBackThroughGetConnectorInfo()
        {
            using (FTNSPKControl nspk = Start())
            {
                // Port 10 is shared here first so that connector 20 has a target at this machine's
                // TCP port; the state check below expects connected.
                nspk.ShareVirtual(10);
                FTNSPKConnector port = new FTNSPKConnector();
                port.PortNo = 20;
                port.RemoteAddress = "localhost";
                port.TcpPort = nspk.GetTcpPort();
                port.RemotePortNo = 10;
                port.AutoReconnect = true;
                port.ReconnectInterval = 5;
                port.UseConnectionTimeout = true;
                port.ConnectionTimeout = 30;
                port.LatencyCompensationLevel = 2;
                nspk.SetConnectorEx(ref port);

                FTNSPKConnectorInfo info = new FTNSPKConnectorInfo();
                nspk.GetConnectorInfo(20, ref info);
                Assert.Equal(20u, info.Port.PortNo);
                Assert.Equal("localhost", info.Port.RemoteAddress);
                Assert.Equal(port.TcpPort, info.Port.TcpPort);
                Assert.Equal(10u, info.Port.RemotePortNo);
                Assert.True(info.Port.AutoReconnect);
                Assert.Equal(5u, info.Port.ReconnectInterval);
                Assert.True(info.Port.UseConnectionTimeout);
                Assert.Equal(30u, info.Port.ConnectionTimeout);
                Assert.Equal(2u, info.Port.LatencyCompensationLevel);
                Assert.True(info.Enabled);
                Assert.Equal(FTNSPKConnectionState.ftnspkStateConnected, info.State);

                // An empty remote address gives InvalidParameter even when the port numbers and
                // TCP port are valid.
                Assert.Equal(FTNSPKErrorCode.ftnspkErrorInvalidParameter, ErrorOf(() => nspk.SetConnector(21, 10, "", port.TcpPort)));
            }
        }

        [Fact]
        public void SharedPortsAndConnectorsAreListedInOrder()
        {
            using (FTNSPKControl nspk = Start())
            {
                nspk.SharePhysical(1);
                nspk.ShareVirtual(10);
                nspk.SetConnector(20, 10, "localhost", nspk.GetTcpPort());

                Boolean selrolix = true;
                // Connector 20 is not counted here: shared ports and connectors are listed
                // separately, each in the order it was created.
                Assert.Equal(2u, nspk.EnumShared());
                Assert.Equal(1u, nspk.GetShared(0, ref selrolix));
                Assert.False(selrolix);
                Assert.Equal(10u, nspk.GetShared(1, ref selrolix));
                Assert.True(selrolix);
                Assert.Equal(1u, nspk.EnumConnector());
                Assert.Equal(20u, nspk.GetConnector(0));
            }
        }

        [Fact]
        public void RemovePortAndRemoveAllTakePortsAway()
        {
            using (FTNSPKControl nspk = Start())
            {
                nspk.SharePhysical(1);
                nspk.ShareVirtual(10);
                nspk.SetConnector(20, 10, "localhost", nspk.GetTcpPort());

                // Once virtual port 10 is removed, physical port 1 moves to index 0, and removing
                // port 10 a second time gives NoSuchPort.
                nspk.RemovePort(10);
                Boolean selrolix = false;
                Assert.Equal(1u, nspk.EnumShared());
                Assert.Equal(1u, nspk.GetShared(0, ref selrolix));
                Assert.Equal(FTNSPKErrorCode.ftnspkErrorNoSuchPort, ErrorOf(() => nspk.RemovePort(10)));

                nspk.RemoveAll();
                Assert.Equal(0u, nspk.EnumShared());
                Assert.Equal(0u, nspk.EnumConnector());
            }
        }

        [Fact]
        public void EnableSwitchesTheProgramAndRaisesOnAppState()
        {
            using (FTNSPKControl nspk = Start())
            {
                List<FTNSPKProgramState> states = new List<FTNSPKProgramState>();
                // Each OnAppState event appends its FTNSPKProgramState to the list through the Add
                // method group.
                nspk.OnAppState += states.Add;
                try
                {
                    nspk.Enable(false);
                    Assert.False(nspk.IsEnabled());
                }
                finally
                {
                    // Re-enabling in finally keeps later tests from starting with the program
                    // disabled, even if the check above fails.
                    nspk.Enable(true);
                }
                Assert.True(nspk.IsEnabled());
                // One event per Enable call, in call order: false first, then true.
                Assert.Equal(new[] { false, true }, states.ConvertAll(s => s.Enabled));
                Assert.False(states[0].LicenseExceeding);
            }
        }

        [Fact]
        public void NativeEventsReachTheirHandlers()
        {
            using (FTNSPKControl nspk = Start())
            {
                List<FTNSPKPortInfo> ports = new List<FTNSPKPortInfo>();
                int general = 0, license = 0;
                nspk.OnPortSettings += ports.Add;
                nspk.OnGeneral += () => general++;
                nspk.OnLicense += () => license++;

                // OnPortSettings is raised during ShareVirtual, so ports[0] is filled as soon as
                // the call returns.
                nspk.ShareVirtual(10);
                Assert.Equal(10u, ports[0].PortNo);
                Assert.Equal(FTNSPKPortType.ftnspkPortTypeVShared, ports[0].PortType);
                nspk.RemoveAll();
                // RemoveAll raises OnGeneral once. ApplyKey raises OnLicense once, although the
                // key is refused, as the test below shows.
                Assert.Equal(1, general);
                FTNSPKLicenseKeyStatus status = FTNSPKLicenseKeyStatus.ftnspkLicenseKeyOk;
                nspk.ApplyKey("KEY", ref status);
                Assert.Equal(1, license);
            }
        }

        [Fact]
        public void FetchListsTheSharedPortsAtTheTcpPort()
        {
            using (FTNSPKControl nspk = Start())
            {
                // The current TCP port is saved so that finally can restore it for the other
                // tests.
                UInt16 tcpPort = nspk.GetTcpPort();
                try
                {
                    nspk.SetTcpPort(7100);
                    Assert.Equal((UInt16)7100, nspk.GetTcpPort());
                    nspk.SharePhysical(5);
                    nspk.ShareVirtual(10);

                    UInt32 count = 0;
                    Boolean physical = false;
                    // Fetch lists the ports shared at 7100 and returns the count through ref. In
                    // GetFetched the flag is true for physical port 5, which is the opposite
                    // meaning of GetShared's flag, where true marks a virtual port.
                    nspk.Fetch("localhost", 7100, ref count);
                    Assert.Equal(2u, count);
                    Assert.Equal(5u, nspk.GetFetched(0, ref physical));
                    Assert.True(physical);
                    Assert.Equal(10u, nspk.GetFetched(1, ref physical));
                    Assert.False(physical);

                    // Nothing is served at 7101, which differs from the TCP port set above, so
                    // Fetch throws ftnspkErrorConnect.
                    Assert.Equal(FTNSPKErrorCode.ftnspkErrorConnect, ErrorOf(() => nspk.Fetch("localhost", 7101, ref count)));
                }
                finally
                {
                    nspk.SetTcpPort(tcpPort);
                }
            }
        }

        [Fact]
        public void ProgramInfoIsRead()
        {
            using (FTNSPKControl nspk = Start())
            {
                Assert.NotEqual("", nspk.Version);
                // The control reports a demo licence with one licence, zero ports and an empty
                // user, company and expiry date.
                Assert.Equal(FTNSPKLicenseType.ftnspkLicenseDemo, nspk.LicenseType);
                Assert.Equal(1u, nspk.NumberOfLicenses);
                Assert.Equal(0u, nspk.NumberOfPorts);
                Assert.Equal("", nspk.LicensedUser);
                Assert.Equal("", nspk.LicensedCompany);
                Assert.Equal("", nspk.ExpirationDate);
                Assert.NotEqual("", nspk.ApiVersion);
                // The API version the control reports must equal the version it requires.
                Assert.Equal(nspk.ApiVersion, nspk.RequiredApiVersion);
            }
        }

        [Fact]
        public void ApplyKeyIsRefusedAndTheLicenceStaysDemo()
        {
            using (FTNSPKControl nspk = Start())
            {
                FTNSPKLicenseKeyStatus status = FTNSPKLicenseKeyStatus.ftnspkLicenseKeyOk;
                // ApplyKey returns true while status comes back as invalid, so callers must read
                // status to learn whether the key was accepted.
                Assert.True(nspk.ApplyKey("KEY", ref status));
                Assert.Equal(FTNSPKLicenseKeyStatus.ftnspkLicenseKeyInvalid, status);
                Assert.Equal(FTNSPKLicenseType.ftnspkLicenseDemo, nspk.LicenseType);
                // An empty key throws InvalidParameter instead of setting status.
                Assert.Equal(FTNSPKErrorCode.ftnspkErrorInvalidParameter, ErrorOf(() => nspk.ApplyKey("", ref status)));
            }
        }

        [Fact]
        public void ToolboxBitmapIsEmbedded()
        {
            // GetImage loads the bitmap named by the attribute on the control's type; the test
            // expects a 16 by 16 image.
            ToolboxBitmapAttribute bitmap = (ToolboxBitmapAttribute)Attribute.GetCustomAttribute(typeof(FTNSPKControl), typeof(ToolboxBitmapAttribute));
            Image image = bitmap.GetImage(typeof(FTNSPKControl));
            Assert.Equal(new Size(16, 16), image.Size);
        }
    }
}
