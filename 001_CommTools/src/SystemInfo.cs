/*
 * Collects hardware identification strings through WMI queries. The constructor runs the BIOS and
 * baseboard, disk and processor queries at once and stores the results in the three public fields,
 * so creating an instance pays for all of them. Each of those queries takes properties of the
 * first matching object only, joins them without separators and strips every space; the board and
 * disk methods return an empty string when any step throws. GetHardInfo instead dumps every
 * non-null property of every object of a named WMI class as readable text.
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace CommTools
{
    public class SystemInfo
    {
        #region 变量
        /// <summary>
        /// 主板和网卡信息
        /// </summary>
        public string BoardBIOSInfo = "";
        
        /// <summary>
        /// 硬盘信息
        /// </summary>
        public string DiskDriveInfo = "";
        /// <summary>
        /// CPU信息
        /// </summary>
        public string CPUinfo = "";
        #endregion

        #region 构造函数
        public SystemInfo()
        {
            BoardBIOSInfo = GetBoardBIOSInfo();
            DiskDriveInfo = GetDiskDriveInfo();

            CPUinfo = GetCPUInfo();
        }
        #endregion

        /// <summary>
        /// 获取Cpu序列号
        /// </summary>
        /// <returns></returns>
        public string GetCPUInfo()
        {
            // Stays empty, and the method returns "", if no processor object comes back.
            string cpuInfo = string.Empty;//cpu序列号 8
            ManagementObjectSearcher mos = new ManagementObjectSearcher("select * from Win32_Processor");
            if (mos == null) return "unknowcpu";
            foreach (ManagementObject obj in mos.Get())
            {
                PropertyDataCollection objCol = obj.Properties;
                // Property names are gathered first so that only properties this object exposes
                // are indexed; indexing a missing name would throw.
                List<string> arrPropertyList = new List<string>();
                foreach (PropertyData po in objCol)
                {
                    arrPropertyList.Add(po.Name);
                }

                try
                {
                    if (arrPropertyList.Contains("Name"))
                    {
                        // Values are appended in a fixed order: Name, Description, Manufacturer,
                        // Family, NumberOfCores, NumberOfLogicalProcessors, ProcessorId; a null
                        // value throws on ToString, and the catch then keeps whatever was built so
                        // far.
                        cpuInfo = obj["Name"].ToString().Trim();
                    }
                    if (arrPropertyList.Contains("Description"))
                    {
                        cpuInfo += obj["Description"].ToString().Trim();
                    }
                    if (arrPropertyList.Contains("Manufacturer"))
                    {
                        cpuInfo += obj["Manufacturer"].ToString().Trim();
                    }
                    if (arrPropertyList.Contains("Family"))
                    {
                        cpuInfo += obj["Family"].ToString().Trim();
                    }
                    if (arrPropertyList.Contains("NumberOfCores"))
                    {
                        cpuInfo += obj["NumberOfCores"].ToString().Trim();
                    }
                    if (arrPropertyList.Contains("NumberOfLogicalProcessors"))
                    {
                        cpuInfo += obj["NumberOfLogicalProcessors"].ToString().Trim();
                    }
                    if (arrPropertyList.Contains("ProcessorId"))
                    {
                        cpuInfo += obj["ProcessorId"].ToString().Trim();
                    }
                    // Only the first processor is used, even when several are reported.
                    break;
                }
                catch
                {
                    break;
                }
            }
            string info = "";
            for (int i = 0; i < cpuInfo.Length; i++)
            {
                // Removes only ASCII spaces; tabs and other whitespace stay.
                if (cpuInfo[i] != ' ') info += cpuInfo[i].ToString();
            }
            return info;
        }
        /// <summary>
        /// 获取主板和网卡的序列号
        /// </summary>
        /// <returns></returns>
        public string GetBoardBIOSInfo()
        {
            string BoardInfo = string.Empty;
            try
            {
                ManagementObjectSearcher query = new ManagementObjectSearcher("select * From Win32_BIOS");
                ManagementObjectCollection queryCollection = query.Get();
                if (queryCollection.Count > 0)
                {
                    foreach (ManagementObject mo in queryCollection)
                    {
                        // A null Manufacturer, SerialNumber or ReleaseDate makes ToString throw,
                        // which sends the whole method to the catch and returns "" even if other
                        // values were found.
                        BoardInfo = mo["Manufacturer"].ToString();
                        BoardInfo += mo["SerialNumber"].ToString();
                        BoardInfo += mo["ReleaseDate"].ToString();
                        break;
                    }
                }

                System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher("select * From Win32_BaseBoard");
                queryCollection = searcher.Get();
                if (queryCollection.Count > 0)
                {
                    foreach (ManagementObject mo in queryCollection)
                    {
                        // Product and SerialNumber of the first baseboard follow the three BIOS
                        // values in the same string.
                        BoardInfo += mo["Product"].ToString();
                        BoardInfo += mo["SerialNumber"].ToString();
                        break;
                    }
                }
                string info = "";
                for (int i = 0; i < BoardInfo.Length; i++)
                {
                    if (BoardInfo[i] != ' ') info += BoardInfo[i].ToString();
                }
                return info;
            }
            catch
            {
            }
            return "";
        }
        /// <summary>
        /// 硬盘信息
        /// </summary>
        /// <returns></returns>
        public string GetDiskDriveInfo()
        {
            string HardInfo = string.Empty;
            try
            {
                ManagementObjectSearcher query = new ManagementObjectSearcher("select * From Win32_DiskDrive");
                ManagementObjectCollection queryCollection = query.Get();
                bool isIndex = false;
                string model = "", capationStr = "", deviceID = "", signature = "";
                if (queryCollection.Count > 0)
                {
                    foreach (ManagementObject mo in queryCollection)
                    {
                        foreach (PropertyData ManagementObject in mo.Properties)
                        {
                            // Marks the disk whose Index property is "0"; isIndex is never reset,
                            // and the outer loop stops after that disk.
                            if (ManagementObject.Name == "Index" && ManagementObject.Value.ToString().Trim() == "0")
                            {
                                isIndex = true;
                            }

                            // Only properties enumerated after Index on the matching disk are
                            // captured, and null values are skipped; if no disk has Index 0, all
                            // four parts stay empty and the result is "".
                            if (!isIndex || ManagementObject.Value == null) continue;
                            if (ManagementObject.Name == "Model")
                            {
                                model = ManagementObject.Value.ToString().Trim();
                            }
                            else if (ManagementObject.Name == "SerialNumber")
                            {
                                //取出硬盘序列号
                                capationStr = ManagementObject.Value.ToString().Trim();
                            }
                            else if (ManagementObject.Name == "Signature")
                            {
                                //取出硬盘签名值
                                signature = ManagementObject.Value.ToString().Trim();
                            }
                            else if (ManagementObject.Name == "PNPDeviceID")
                            {
                                deviceID = ManagementObject.Value.ToString().Trim();
                            }
                        }
                        if (isIndex) break;
                    }
                }

                // The parts are joined in the order Model, SerialNumber, Signature, PNPDeviceID.
                HardInfo = HardInfo + model + capationStr + signature + deviceID;

                string info = "";
                for (int i = 0; i < HardInfo.Length; i++)
                {
                    if (HardInfo[i] != ' ') info += HardInfo[i].ToString();
                }
                return info;
            }
            catch
            {
            }
            return "";
        }

        /// <summary>
        ///调用系统函数查询信息
        /// </summary>
        /// <param name="Key"></param>
        /// <returns></returns>
        public string GetHardInfo(string Key)
        {
            string HardInfo = "\r\n------" + Key + "------\r\n";
            // The class name is pasted into the query text, so only letters, digits and
            // underscores are let through; any other character returns just the header line
            // without querying.
            foreach (char c in Key ?? "")
            {
                if (!char.IsLetterOrDigit(c) && c != '_') return HardInfo;
            }
            ManagementObjectSearcher query    = new ManagementObjectSearcher("select * From " + Key);
            ManagementObjectCollection queryCollection = query.Get();
            int isIndex = 1;
            if (queryCollection.Count > 0)
            {
                foreach (ManagementObject mo in queryCollection)
                {
                    // Objects are numbered from 1, so the output is the header, then
                    // "------1------" followed by one Name:Value line per property, and so on for
                    // each object.
                    HardInfo = HardInfo + "------" + isIndex + "------\r\n";
                    isIndex++;
                    if (mo != null)
                        foreach (PropertyData ManagementObject in mo.Properties)
                        {
                            // Properties with a null value or an empty name are left out.
                            if (ManagementObject.Value != null&&ManagementObject.Name!="")
                                HardInfo = HardInfo + ManagementObject.Name + ":" + ManagementObject.Value.ToString() + "\r\n";
                        }

                }
            }
            return HardInfo;

        }
    }
}
