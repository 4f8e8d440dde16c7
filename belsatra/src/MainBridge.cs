/*
 * Shared static slots through which pages reach the main window and each other: two navigation
 * frames and a set of delegate fields for printer queries and actions, such as firmware version,
 * serial number, IP address, status, WLAN connection and removal. Every delegate field starts null
 * until it is assigned, so a caller must check for null before invoking it. AllowBack, eMPrinter
 * and RussianVersion are plain shared values without any locking.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;


namespace belsatra
{
    public static class MainBridge
    {
        /// <summary>
        /// Both frames start unassigned, so they are null until set.
        /// </summary>
        public static Frame Mainframe;
        public static Frame Seccondframe;
        public delegate void AdddPrinterOkHandler(object parm);

        public static AdddPrinterOkHandler AdddPrinterOk = null;


        public delegate void ChangeRefreshStatus(Object parm, bool isRunning);
        public static ChangeRefreshStatus ChangeRefresh = null;

        public delegate bool IsExistInMainList(string parm);
        public static IsExistInMainList Add_IsExistInMainList = null;

        public delegate string GetFwVersion(string parm);
        public static GetFwVersion Add_GetFwVersion = null;
        public delegate string AddGetSerialNumber(string parm);
        public static AddGetSerialNumber Add_GetSerialNumber = null;

        public delegate int CheckConnectToWLANStatus(string parm);
        public static CheckConnectToWLANStatus Add_CheckConnectToWLANStatus = null;

        public delegate int PrinterReport(string parm);
        public static PrinterReport Add_PrinterReport = null;

        public delegate string GetPrinterIp(string parm);
        public static GetPrinterIp Add_GetPrinterIp = null;

        public delegate int ConnectToWLAN(string printerName,string ssid,string password);
        public static ConnectToWLAN Add_ConnectToWLAN = null;

        public delegate int GetPrinterStatus(string parm);
        public static GetPrinterStatus Add_GetPrinterStatus = null;

        public delegate bool IsPrintHeadAdjust(string sn);
        public static IsPrintHeadAdjust isPrintHeadAdjust = null;

        public delegate void UpdateLastUsageTime(string printername);
        public static UpdateLastUsageTime updateLastUsageTime = null;

        public delegate void RemovePrinterDirectlyDelegate(string printerName);
        public static RemovePrinterDirectlyDelegate RemovePrinterDirectly = null;

        /// <summary>
        /// Starts false and is shared by every page that reads or sets it.
        /// </summary>
        public static bool AllowBack = false;

        public static List<string> eMPrinter = new List<string>();
        
        //对俄语进行自定义处理
        public static bool RussianVersion = false;
        

    }
}
