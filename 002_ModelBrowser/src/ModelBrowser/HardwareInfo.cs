/*
 * Builds five hardware identifier strings from WMI. Each Get method concatenates property values
 * that QueryWmi reads from one WMI class, passes the text to 폵.퐩, and stores the result in a
 * static field on App, so later calls return it without querying again. Any exception while
 * querying leaves defaultId as the result, and that default is cached too, so a failed lookup is
 * not retried. GetIds calls all five in a fixed order.
 */
using System;
using System.Management;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace ModelBrowser
{
    public static class HardwareInfo
    {
        private static string defaultId = a.af.푝퐄();

        public static string GetCpuId()
        {
            if (ModelBrowser.App.퐻 is not null)
                return ModelBrowser.App.퐻;

            var result = defaultId;

            try
            {
                var diskId = QueryWmi(a.af.푝퐧(), a.af.푝푤());

                // The value compared here is the one QueryWmi returns when no instance has the
                // property, so each nested query is a fallback tried only when the previous
                // property gave nothing.
                if (diskId == a.af.퐣())
                {
                    diskId = QueryWmi(a.af.푝퐧(), a.af.푝푑());
                    if (diskId == a.af.퐣())
                    {
                        diskId = QueryWmi(a.af.푝퐧(), a.af.푝푅());
                        if (diskId == a.af.퐣())
                        {
                            diskId = QueryWmi(a.af.푝퐧(), a.af.푝폶());
                        }
                        // Appended to whichever fallback result this branch reached; it runs only
                        // when the first two queries both came back empty.
                        diskId += QueryWmi(a.af.푝퐧(), a.af.푝폹());
                    }
                }

                result = 폵.퐩(diskId);
            }
            catch (Exception)
            {
            }

            ModelBrowser.App.퐻 = result;

            return result;
        }

        public static string GetBiosId()
        {
            if (ModelBrowser.App.폾 is not null)
                return ModelBrowser.App.폾;

            var result = defaultId;

            try
            {
                // Values are joined in this fixed order with no separator, so changing the order
                // or the property list changes the resulting identifier.
                var vidId =
                    QueryWmi(a.af.푝폲(), a.af.푝폶()) +
                    QueryWmi(a.af.푝폲(), a.af.푝퐼()) +
                    QueryWmi(a.af.푝폲(), a.af.푝폷()) +
                    QueryWmi(a.af.푝폲(), a.af.푝퐗()) +
                    QueryWmi(a.af.푝폲(), a.af.푝푨()) +
                    QueryWmi(a.af.푝폲(), a.af.푝푍());

                result = 폵.퐩(vidId);
            }
            catch (Exception)
            {
            }

            ModelBrowser.App.폾 = result;

            return result;
        }

        public static string GetDiskId()
        {
            if (ModelBrowser.App.폽 is not null)
                return ModelBrowser.App.폽;

            var result = defaultId;

            try
            {
                var id =
                    QueryWmi(a.af.푝퐡(), a.af.푝퐬()) +
                    QueryWmi(a.af.푝퐡(), a.af.푝폶()) +
                    QueryWmi(a.af.푝퐡(), a.af.푝퐓()) +
                    QueryWmi(a.af.푝퐡(), a.af.푝폸());

                result = 폵.퐩(id);
            }
            catch (Exception)
            {
            }

            ModelBrowser.App.폽 = result;

            return result;
        }

        public static string GetBoardId()
        {
            if (ModelBrowser.App.푃 is not null)
                return ModelBrowser.App.푃;

            var result = defaultId;

            try
            {
                var id =
                    QueryWmi(a.af.푝퐍(), a.af.푝퐬()) +
                    QueryWmi(a.af.푝퐍(), a.af.푝폶()) +
                    QueryWmi(a.af.푝퐍(), a.af.푝푅()) +
                    QueryWmi(a.af.푝퐍(), a.af.푝퐗());

                result = 폵.퐩(id);
            }
            catch (Exception)
            {
            }

            ModelBrowser.App.푃 = result;

            return result;
        }

        public static string GetVideoId()
        {
            if (ModelBrowser.App.퐲 is not null)
                return ModelBrowser.App.퐲;

            var result = defaultId;

            try
            {
                var id = QueryWmi(a.af.푝푇(), a.af.푝퐸()) + QueryWmi(a.af.푝푇(), a.af.푝푅());

                result = 폵.퐩(id);
            }
            catch (Exception)
            {
            }

            ModelBrowser.App.퐲 = result;

            return result;
        }

        /// <summary>
        /// The list order, BIOS, board, CPU, disk, video, follows the calls below, not the order of
        /// the Get methods in this class.
        /// </summary>
        public static List<string> GetIds()
        {
            var vidId = GetBiosId();
            var diskId = GetBoardId();
            var id = GetCpuId();
            var key = GetDiskId();
            var value = GetVideoId();

            return new List<string>()
            {
                vidId,
                diskId,
                id,
                key,
                value,
            };
        }

        /// <summary>
        /// Returns the string form of the first non-null value of the property across the class's
        /// instances, or the a.af.퐣() value when no instance has one. Errors reading a single
        /// instance are skipped, but an error creating the class or listing its instances
        /// propagates to the caller's catch.
        /// </summary>
        private static string QueryWmi(string wmiClass, string wmiProperty)
        {
            var result = a.af.퐣();
            var mc = new System.Management.ManagementClass(wmiClass);
            var moc = mc.GetInstances();

            foreach (var mo in moc)
            {
                try
                {
                    var value = mo[wmiProperty];
                    if (value is not null)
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
    }
}
