/*
 * Runs the FTNSPKControl API once from start to finish inside a using block that disposes the
 * control at the end. It subscribes to two events and enables the program, then shares every
 * enumerated physical port and virtual port 100, and points connector 101 at port 100 on this
 * machine. It then prints the shared ports and connectors, the version and the licence, and
 * removes everything it created. Any FTNSPKException is printed with its code and ends the program
 * with exit code 1; otherwise it returns 0.
 */
using System;
using SelroLix.NSPK;

namespace SelroLix.NSPK.Example
{
    class Program
    {
        static int Main()
        {
            using (FTNSPKControl nspk = new FTNSPKControl())
            {
                try
                {
                    // The handlers are attached before the calls below, so events raised by those
                    // calls are printed.
                    nspk.OnPortSettings += p => Console.WriteLine("Event: port {0} is {1}", p.PortNo, p.PortType);
                    nspk.OnAppState += s => Console.WriteLine("Event: program enabled {0}", s.Enabled);

                    nspk.Enable(true);
                    UInt32 count = nspk.EnumPhysical();
                    for (UInt32 i = 0; i < count; i++)
                    {
                        UInt32 portNo = nspk.GetPhysical(i);
                        Console.WriteLine("Physical port {0}", portNo);
                        nspk.SharePhysical(portNo);
                    }

                    nspk.ShareVirtual(100);
                    // Connector 101 targets virtual port 100 through this control's own TCP port,
                    // so the connector loop below lists it.
                    nspk.SetConnector(101, 100, "localhost", nspk.GetTcpPort());

                    Boolean selrolix = false;
                    // Each GetShared call overwrites selrolix through ref; it is true for a
                    // virtual port such as 100.
                    for (UInt32 i = 0, n = nspk.EnumShared(); i < n; i++)
                        Console.WriteLine("Shared port {0} (virtual: {1})", nspk.GetShared(i, ref selrolix), selrolix);
                    for (UInt32 i = 0, n = nspk.EnumConnector(); i < n; i++)
                    {
                        FTNSPKConnectorInfo info = new FTNSPKConnectorInfo();
                        nspk.GetConnectorInfo(nspk.GetConnector(i), ref info);
                        Console.WriteLine("Connector {0} to port {1} at {2}:{3}: {4}", info.Port.PortNo,
                            info.Port.RemotePortNo, info.Port.RemoteAddress, info.Port.TcpPort, info.State);
                    }

                    Console.WriteLine("Version {0}, licence {1}", nspk.Version, nspk.LicenseType);
                    nspk.RemoveAll();
                }
                catch (FTNSPKException ex)
                {
                    Console.WriteLine("Error {0}: {1}", ex.ErrorCode, ex.Message);
                    return 1;
                }
            }
            return 0;
        }
    }
}
