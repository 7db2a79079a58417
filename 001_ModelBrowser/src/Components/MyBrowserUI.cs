using ModelBrowser.DataModels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace ModelBrowser.Components
{
    /// <summary>
    /// sorts Children of a BrowserNode
    /// </summary>
    public class ChildrenSortConverter : IValueConverter
    {
        /// <summary>
        /// The parameter must be two property names joined by '|', for example "Type|Name". A
        /// missing '|' throws IndexOutOfRangeException. The result is a view over the same list,
        /// sorted ascending by the first key and then by the second on ties.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string strParam = parameter as string;
            string[] args = strParam.Split('|');
            string firstKey = args[0];
            string secondKey = args[1];
            IList collection = value as IList;
            ListCollectionView newView = new ListCollectionView(collection);
            SortDescription firstSort = new SortDescription(firstKey, ListSortDirection.Ascending);
            SortDescription secondSort = new SortDescription(secondKey, ListSortDirection.Ascending);
            newView.SortDescriptions.Add(firstSort);
            newView.SortDescriptions.Add(secondSort);
            return newView;
        }

        /// <summary>
        /// Binding is one-way, so nothing is converted back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// Each component string is cached in a static App field after its first read, so WMI is
    /// queried at most once per component per process.
    /// </summary>
    public static class HardwareId
    {
        /// <summary>
        /// Returns a list of unique hardware ids, as strings
        /// </summary>
        public static List<string> GetHardwareIds()
        {
            // we 1 by 1 do them because we can use one in case the other is not well identified.
            string biosIdString = HardwareId.biosId();
            string boardIdString = HardwareId.boardId();
            string cpuIdString = HardwareId.cpuId();
            string diskIdString = HardwareId.diskId();
            string vidIdString = HardwareId.vidControllerId();

            // The order is fixed: BIOS, board, CPU, disk, video.
            return new List<string>() { biosIdString, boardIdString, cpuIdString, diskIdString, vidIdString };
        }

        /// <summary>
        /// Returns a value from the given wmi class. Uses the wmiMustBeTrue property to 
        /// determine whether to return the value
        /// </summary>
        /// <param name="wmiClass">The wmi class to query</param>
        /// <param name="wmiProperty">The property from the wmi class to return</param>
        /// <param name="wmiMustBeTrue">The boolean property that allows selecting the proper value</param>
        private static string identifier(string wmiClass, string wmiProperty, string wmiMustBeTrue)
        {
            // Only instances whose flag property reads "True" are considered. The first readable
            // value is returned. The result is "" when no instance qualifies or every read fails.
            string result = "";
            System.Management.ManagementClass m = new System.Management.ManagementClass(wmiClass);
            System.Management.ManagementObjectCollection moc = m.GetInstances();
            foreach (System.Management.ManagementObject mo in moc)
            {
                if (mo[wmiMustBeTrue].ToString() == "True")
                {
                    //Only get the first one
                    if (result == "")
                    {
                        try
                        {
                            result = mo[wmiProperty].ToString();
                            break;
                        }
                        catch
                        {
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns a value from the given wmi class.
        /// </summary>
        /// <param name="wmiClass">The wmi class to query</param>
        /// <param name="wmiProperty">The property from the wmi class to return</param>
        private static string identifier(string wmiClass, string wmiProperty)
        {
            // Returns the first non-null value over all instances. Read failures are swallowed, so
            // a missing property yields "" rather than an error.
            string result = "";
            System.Management.ManagementClass m = new System.Management.ManagementClass(wmiClass);
            System.Management.ManagementObjectCollection moc = m.GetInstances();

            foreach (System.Management.ManagementObject mo in moc)
            {
                try
                {
                    object value = mo[wmiProperty];
                    if (value != null)
                    {
                        return value.ToString();
                    }
                }
                catch
                {
                }
            }
            return result;
        }

        /// <summary>
        /// Processor Id
        /// </summary>
        public static string cpuId()
        {
            {
                // The fallback runs UniqueId, then ProcessorId, then Name, then Manufacturer.
                // MaxClockSpeed is appended only when both UniqueId and ProcessorId are empty. For
                // example, Name "X" and speed "3600" give "X3600" before cleaning.
                if (App.cpuId != null) return App.cpuId;
                //Uses first CPU identifier available in order of preference
                //Don't get all identifiers, as it is very time consuming
                string retVal = identifier("Win32_Processor", "UniqueId");
                if (retVal == "") //If no UniqueID, use ProcessorID
                {
                    retVal = identifier("Win32_Processor", "ProcessorId");
                    if (retVal == "") //If no ProcessorId, use Name
                    {
                        retVal = identifier("Win32_Processor", "Name");
                        if (retVal == "") //If no Name, use Manufacturer
                        {
                            retVal = identifier("Win32_Processor", "Manufacturer");
                        }
                        //Add clock speed for extra security
                        retVal += identifier("Win32_Processor", "MaxClockSpeed");
                    }
                }
                // The cleaned string is what gets cached and returned.
                string strId = Utils.CleanString(retVal);
                App.cpuId = strId;
                return strId;
            }
        }

        /// <summary>
        /// BIOS Id
        /// </summary>
        public static string biosId()
        {
            if (App.biosId != null) return App.biosId;
            // Parts are joined with no separator, and an empty part simply drops out. Each
            // identifier call queries separately, so the parts can come from different instances.
            string biosIdString = identifier("Win32_BIOS", "Manufacturer") +
                       identifier("Win32_BIOS", "SMBIOSBIOSVersion") +
                       identifier("Win32_BIOS", "IdentificationCode") +
                       identifier("Win32_BIOS", "SerialNumber") +
                       identifier("Win32_BIOS", "ReleaseDate") +
                       identifier("Win32_BIOS", "Version");
            string strId = Utils.CleanString(biosIdString);
            App.biosId = strId;
            return strId;
        }

        /// <summary>
        /// Main physical hard drive Id
        /// </summary>
        public static string diskId()
        {
            if (App.diskId != null) return App.diskId;
            // Each property is taken from the first disk that reports it, so the parts need not
            // all describe the same drive.
            string diskIdString = identifier("Win32_DiskDrive", "Model")
                      + identifier("Win32_DiskDrive", "Manufacturer")
                      + identifier("Win32_DiskDrive", "Signature")
                      + identifier("Win32_DiskDrive", "TotalHeads");
            string strId = Utils.CleanString(diskIdString);
            App.diskId = strId;
            return strId;
        }

        //Motherboard Id
        public static string boardId()
        {
            if (App.boardId != null) return App.boardId;
            string boardId = identifier("Win32_BaseBoard", "Model") + identifier("Win32_BaseBoard", "Manufacturer") +
                         identifier("Win32_BaseBoard", "Name") + identifier("Win32_BaseBoard", "SerialNumber");
            string strId = Utils.CleanString(boardId);
            App.boardId = strId;
            return strId;
        }

        //Primary video controller id
        public static string vidControllerId()
        {
            if (App.vidId != null) return App.vidId;
            string vidId = identifier("Win32_VideoController", "DriverVersion") +
                        identifier("Win32_VideoController", "Name");
            string strId = Utils.CleanString(vidId);
            App.vidId = strId;
            return strId;
        }
    }
}
