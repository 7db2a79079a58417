/*
 * Reads hardware ids through WMI and caches each one in a static field on App, so WMI is queried
 * at most once per id per process. Each id joins one or more WMI property values and passes them
 * through Utils.CleanString. If a query throws, the result is "any" instead. GetHardwareIds
 * returns the ids in the order BIOS, board, CPU, disk, video.
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace ModelBrowser.Components
{
  public static class HardwareId
  {
    private static string defaultHardwareId = "any";

    public static string cpuId()
    {
      if (App.cpuId != null) return App.cpuId;
      string result = defaultHardwareId;
      try
      {
        string identifier = HardwareId.identifier("Win32_Processor", "UniqueId");
        if (identifier == "")
        {
          identifier = HardwareId.identifier("Win32_Processor", "ProcessorId");
          if (identifier == "")
          {
            identifier = HardwareId.identifier("Win32_Processor", "Name");
            if (identifier == "")
            {
              identifier = HardwareId.identifier("Win32_Processor", "Manufacturer");
            }
            identifier += HardwareId.identifier("Win32_Processor", "MaxClockSpeed");
          }
        }
        result = Utils.CleanString(identifier);
      }
      catch (Exception ex)
      {
      }
      App.cpuId = result;
      return result;
    }

    public static string biosId()
    {
      // Caches whatever ends up in result, including "any" after a failure, so a failed read is
      // not tried again.
      if (App.biosId != null) return App.biosId;
      string result = defaultHardwareId;
      try
      {
        string identifier = HardwareId.identifier("Win32_BIOS", "Manufacturer") + HardwareId.identifier("Win32_BIOS", "SMBIOSBIOSVersion") + HardwareId.identifier("Win32_BIOS", "IdentificationCode") + HardwareId.identifier("Win32_BIOS", "SerialNumber") + HardwareId.identifier("Win32_BIOS", "ReleaseDate") + HardwareId.identifier("Win32_BIOS", "Version");
        result = Utils.CleanString(identifier);
      }
      catch (Exception ex)
      {
      }
      App.biosId = result;
      return result;
    }

    public static string diskId()
    {
      if (App.diskId != null) return App.diskId;
      string result = defaultHardwareId;
      try
      {
        string identifier = HardwareId.identifier("Win32_DiskDrive", "Model") + HardwareId.identifier("Win32_DiskDrive", "Manufacturer") + HardwareId.identifier("Win32_DiskDrive", "Signature") + HardwareId.identifier("Win32_DiskDrive", "TotalHeads");
        result = Utils.CleanString(identifier);
      }
      catch (Exception ex)
      {
      }
      App.diskId = result;
      return result;
    }

    public static string boardId()
    {
      if (App.boardId != null) return App.boardId;
      string result = defaultHardwareId;
      try
      {
        string identifier = HardwareId.identifier("Win32_BaseBoard", "Model") + HardwareId.identifier("Win32_BaseBoard", "Manufacturer") + HardwareId.identifier("Win32_BaseBoard", "Name") + HardwareId.identifier("Win32_BaseBoard", "SerialNumber");
        result = Utils.CleanString(identifier);
      }
      catch (Exception ex)
      {
      }
      App.boardId = result;
      return result;
    }

    public static string vidControllerId()
    {
      if (App.vidId != null) return App.vidId;
      string result = defaultHardwareId;
      try
      {
        string identifier = HardwareId.identifier("Win32_VideoController", "DriverVersion") + HardwareId.identifier("Win32_VideoController", "Name");
        result = Utils.CleanString(identifier);
      }
      catch (Exception ex)
      {
      }
      App.vidId = result;
      return result;
    }

    public static List<string> GetHardwareIds()
    {
      string biosId = HardwareId.biosId();
      string boardId = HardwareId.boardId();
      string cpuId = HardwareId.cpuId();
      string diskId = HardwareId.diskId();
      string vidId = HardwareId.vidControllerId();
      List<string> list = new List<string>
    {
      biosId,
      boardId,
      cpuId,
      diskId,
      vidId
    };
      return list;
    }

    /// <summary>
    /// Returns the named property of the first instance where it is not null, or "" when no
    /// instance has it. Errors reading one instance are swallowed and the next one is tried. Errors
    /// creating the class or listing instances go up to the caller's catch.
    /// </summary>
    private static string identifier(string wmiClass, string wmiProperty)
    {
      string text = "";
      ManagementClass managementClass = new ManagementClass(wmiClass);
      ManagementObjectCollection instances = managementClass.GetInstances();
      foreach (ManagementObject item in instances)
      {
        try
        {
          object obj = item[wmiProperty];
          if (obj != null)
          {
            return obj.ToString();
          }
        }
        catch
        {
        }
      }
      return text;
    }
  }
}
