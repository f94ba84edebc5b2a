/*
 * Runs dxdiag.exe on a background task to write an XML report to a given path, then reads a few
 * system and display nodes from that XML into a DxdiagInfo. The report exists only after the
 * external process writes it, so a caller should await the returned task before calling
 * ParseDxdiagReport. Neither method throws for process or parse failures. Both log the failure,
 * and parsing returns null.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Xml;

namespace Shared.Helpers
{
    /// <summary>
    /// Each property holds the inner XML of one report node, or null when that node is missing.
    /// </summary>
    public class DxdiagInfo
    {
        public string MachineID { get; set; }
        public string CPU { get; set; }
        public string RAM { get; set; }
        public string GPU { get; set; }
        public string OSVersion { get; set; }
        public string Language { get; set; }
        public string DPI { get; set; }
        public string GPUVersion { get; set; }
    }

    public static class DxdiagHelpers
    {
        public static Task GenerateDxdiagReport(string path)
        {
            return Task.Run(() =>
            {
                try
                {
                    // The /x switch followed by the path makes dxdiag save its report as XML at
                    // that path instead of opening its window.
                    ProcessStartInfo startInfo = new ProcessStartInfo("dxdiag.exe")
                    {
                        ArgumentList = {"/dontskip", "/whql:off", "/64bit", "/x", path}
                    };
                    using var process = Process.Start(startInfo);
                    if (process == null)
                    {
                        LogHelper.Write(eLogLevel.Error, "Failed to generate the dxdiag report for unknown reason");
                        return;
                    }

                    // A process that has already exited right after start is logged as an error,
                    // and the method does not wait on it.
                    if (process.HasExited)
                    {
                        LogHelper.Write(eLogLevel.Error, "Launched DxDiag but it already exited");
                        process.Dispose();
                        return;
                    }

                    // Waits at most 60000 ms (60 s). On timeout the task still completes without
                    // stopping dxdiag, so the report may not be there yet.
                    process.WaitForExit(60000);
                }
                catch (Exception e)
                {
                    LogHelper.Write(eLogLevel.Error, "Failed to launch executable \"dxdiag\" for reason: {0}", e.Message);
                }
            });
        }

        public static DxdiagInfo ParseDxdiagReport(string path)
        {
            try
            {

                XmlDocument xDoc = new XmlDocument();
                xDoc.Load(path);

                // Each lookup uses ?. so that a missing node gives a null property instead of an
                // exception. The GPU fields take the first DisplayDevice, because SelectSingleNode
                // returns the first match.
                return new DxdiagInfo
                {
                    MachineID = xDoc.SelectSingleNode("//DxDiag/SystemInformation/MachineId")?.InnerXml,
                    Language = xDoc.SelectSingleNode("//DxDiag/SystemInformation/Language")?.InnerXml,
                    OSVersion = xDoc.SelectSingleNode("//DxDiag/SystemInformation/OperatingSystem")?.InnerXml,
                    DPI = xDoc.SelectSingleNode("//DxDiag/SystemInformation/UserDPISettings")?.InnerXml,
                    CPU = xDoc.SelectSingleNode("//DxDiag/SystemInformation/Processor")?.InnerXml,
                    RAM = xDoc.SelectSingleNode("//DxDiag/SystemInformation/Memory")?.InnerXml,
                    GPU = xDoc.SelectSingleNode("//DxDiag/DisplayDevices/DisplayDevice/CardName")?.InnerXml,
                    GPUVersion = xDoc.SelectSingleNode("//DxDiag/DisplayDevices/DisplayDevice/DriverVersion")?.InnerXml
                };
            }
            catch (Exception e)
            {
                LogHelper.Write(eLogLevel.Error, "Unable to parse the dxdiag report \"{0}\": {1}", path, e.Message);
                return null;
            }
        }
    }
}
