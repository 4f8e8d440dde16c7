/*
 * Holds process-wide state for the installer. The static constructor records the folder of the
 * executing assembly, then tries to create the install implementation: it loads
 * belsatra.Models.dll from that folder and instantiates its belsatra.Models.Install type through
 * reflection. ModleSettings, InstallDatas, NotSuport2DownApps and getAppSettingIntVal give only
 * their empty defaults until LoadAppSettings has run. LoadAppSettings opens the assembly's
 * configuration and reads a JSON device file named by its DeviceConfigPath setting. Init and Clear
 * make the native global setup and cleanup calls, and Init also merges shared style dictionaries
 * into the application resources. The remaining helpers convert native strings, version text, the
 * OS caption and integer settings.
 */
using CsharpLog;
using belsatra.Models.Core;
using belsatra.Models.Interfaces;
using belsatra.Models.Interfaces.Types;
using belsatra.Types;
using belsatra.Views.Common;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;

namespace belsatra
{
    /// <summary>
    /// 搭载的全局变量参数以及相关的函数
    /// </summary>
    public static class BelsaTraGlobal
    {
        /// <summary>
        /// Set only by CreateInstall from the static constructor; stays null if the models assembly
        /// is missing, has no belsatra.Models.Install type, or construction throws, so callers of
        /// Install must handle null.
        /// </summary>
        private static IInstall? _Install = null;
        /// <summary>
        /// 模块信息全局参数
        /// </summary>
        private static Configuration? configuration = null;
        /// <summary>
        /// 模块路径
        /// </summary>
        private static string _modelFolder = "";
        /// <summary>
        /// 安装包信息列表
        /// </summary>
        public static Dictionary<string, InstallInformation> InstallDatas = new Dictionary<string, InstallInformation>();
        /// <summary>
        /// 不支持下载的App
        /// </summary>
        public static Dictionary<string, NotSuport2DownApp> NotSuport2DownApps = new Dictionary<string, NotSuport2DownApp>();
        /// <summary>
        /// Pack URIs of style dictionaries in the CommonStylesLib assembly; Init merges each one
        /// that is not already present into the application resources.
        /// </summary>
        private static string[] ResourceUrlS = new string[]{
            "/CommonStylesLib;component/Styles/CommonColorsDictionary.xaml",
            "/CommonStylesLib;component/Styles/ButtonDictionary.xaml",
            "/CommonStylesLib;component/Styles/OtherControlsDictionary.xaml",
            "/CommonStylesLib;component/Styles/CheckBoxDictionary.xaml",
            "/CommonStylesLib;component/Styles/WindowDictionary.xaml",
            "/CommonStylesLib;component/Styles/ProgressBarDictionary.xaml",
            "/CommonStylesLib;component/Styles/ScrollViewerDictionary.xaml",
            "/CommonStylesLib;component/Styles/RadioButtonDictionary.xaml",
            "/CommonStylesLib;component/Styles/PageDictionary.xaml",
            "/CommonStylesLib;component/Styles/TextBoxDictionary.xaml"
    };

        static BelsaTraGlobal()
        {
        
            // The module folder is the directory of the executing assembly, and LoadAppSettings
            // resolves the DeviceConfigPath setting relative to it.
            _modelFolder = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            // Runs once, the first time any member of this class is used. A missing file, a
            // missing type or a failed construction is logged rather than thrown.
            CreateInstall();
        }
        /// <summary>
        /// 安装协议接口
        /// </summary>
        public static IInstall? Install
        {
            get
            {
                return _Install;
            }
        }
        /// <summary>
        /// 模块参数信息
        /// </summary>
        public static Configuration? ModleSettings
        {
            get
            {
                return configuration;
            }
        }
        /// <summary>
        /// 模块所在文件夹
        /// </summary>
        public static string ModelFoler
        {
            get
            {
                return _modelFolder;
            }
        }
        /// <summary>
        /// 创建安装的对象
        /// </summary>
        private static void CreateInstall()
        {
            var loc = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            // The path is built by plain concatenation with a backslash, so the models assembly
            // must sit in the same folder as this assembly.
            var target = $"{loc}\\belsatra.Models.dll";
            if (!File.Exists(target))
            {
                HLog.Error($"{target}");
                return;
            }
            var ass = Assembly.LoadFile(target);
            if (ass == null)
            {
                HLog.Error($"load file is error.{target}");
                return;
            }
            // Matches the type by its exact full name, and the first match is the one
            // instantiated.
            var ins = ass.GetTypes().Where(a => a.FullName.Equals("belsatra.Models.Install"));
            if (!ins.Any())
            {
                HLog.Error($"not found install class.");
                return;
            }
            var ci = ins.ElementAt(0);
            try
            {
                // Needs a public parameterless constructor and an IInstall implementation; a
                // missing constructor or a failed cast throws into the catch below, so _Install is
                // not assigned.
                _Install = (IInstall)Activator.CreateInstance(ci);
                if (_Install == null)
                {
                    HLog.Error($"install inertface is null.");
                    return;
                }
            }
            catch (Exception ex)
            {
                // Only the stack trace is logged, not the exception type or message.
                CsharpLog.HLog.Error(ex.StackTrace);
            }
        }
        /// <summary>
        /// 加载配置参数
        /// </summary>
        public static void LoadAppSettings()
        {
            // OpenExeConfiguration given this path reads the file named after the assembly with a
            // .config suffix appended.
            var path = Assembly.GetExecutingAssembly().Location;
            if (File.Exists(path))
            {
                configuration = ConfigurationManager.OpenExeConfiguration(path);
            }
            else
            {
                // On this branch configuration keeps its earlier value, which is null unless an
                // earlier call set it, and without it the device file is not read.
                CsharpLog.HLog.Error($"file is not exist. {path}");
            }
            //处理先支持的App
            if (configuration != null)
            {
                // The indexer returns null when the key is absent, so a config without
                // DeviceConfigPath gives a null path and reaches the empty check below.
                var cp = ModleSettings.AppSettings.Settings["DeviceConfigPath"]?.Value;
                if (!string.IsNullOrEmpty(cp))
                {
                    // The setting's relative path is joined to the module folder; for example, a
                    // value devices.json reads devices.json in the folder of the executing
                    // assembly.
                    var deviceConfigPath = $"{ModelFoler}\\{cp}";
                    if (File.Exists(deviceConfigPath))
                    {
                        var configText = File.ReadAllText(deviceConfigPath);
                        try
                        {
                            // The anonymous template gives Json.NET the expected shape: an object
                            // whose Suports maps keys to InstallInformation and whose NotSuport
                            // maps keys to NotSuport2DownApp.
                            var def = new
                            {
                                Suports = new Dictionary<string, InstallInformation>(),
                                NotSuport = new Dictionary<string, NotSuport2DownApp>()
                            };

                            // Malformed JSON throws here and is caught below, which leaves both
                            // dictionaries with their earlier contents.
                            var deviceConfig = Newtonsoft.Json.JsonConvert.DeserializeAnonymousType(configText, def);
                            // A JSON without Suports leaves InstallDatas empty rather than null.
                            InstallDatas = deviceConfig.Suports ?? new Dictionary<string, InstallInformation>();
                            // Unlike Suports, a missing NotSuport section keeps the previous
                            // NotSuport2DownApps instead of replacing it with an empty dictionary.
                            if (deviceConfig.NotSuport != null)
                            {
                                NotSuport2DownApps = deviceConfig.NotSuport;
                            }
                        }
                        catch (Exception ex)
                        {
                            CsharpLog.HLog.Error(ex.StackTrace);
                        }
                    }
                    else
                    {
                        CsharpLog.HLog.Error($"config file is not exist. {deviceConfigPath}");
                    }
                }
                else
                {
                    CsharpLog.HLog.Error($"device path is not exist");
                }
            }
        }

        /// <summary>
        /// 初始化全局对象,这个对象是用于线程中的安装函数，主要是多国语言支持为了一致 只要是加载样式的都要，
        /// </summary>
        public static void Init(string lang)
        {
            HLog.Info("to init add printer.");
            // HGlobalInit runs before the styles are merged; Clear makes the matching HGlobalClean
            // call.
            InstallCore.HGlobalInit(IntPtr.Zero);
            // Reads and changes Application.Current.Resources, so a running WPF Application is
            // needed.
            var mrd = Application.Current.Resources.MergedDictionaries;
            foreach (var url in ResourceUrlS)
            {
                // A dictionary counts as present when its Source string contains the URL, so a
                // second call to Init adds no duplicates.
                var r = mrd.Where(a => a.Source != null && a.Source.OriginalString.IndexOf(url) != -1);
                if (r.Any())
                { continue; }
                HLog.Info($"to add res {url}.");
                // LoadComponent loads and parses the referenced XAML from the CommonStylesLib
                // assembly.
                var rs = Application.LoadComponent(new Uri(url, UriKind.Relative)) as ResourceDictionary;
                mrd.Add(rs);
            }
            //显示服务器那边的界面语言
            Views.Common.InstallLanguage.ChangeLanguage(Application.Current.Resources, lang);
        }
        /// <summary>
        /// 释放资源
        /// </summary>
        public static void Clear()
        {
            InstallCore.HGlobalClean();
        }
        /// <summary>
        /// 转换指针对应的值为字符串
        /// </summary>
        /// <param name="data">指针</param>
        /// <param name="size">要读取的长度</param>
        /// <returns></returns>
        public static string IntPtr2String(IntPtr data, int size)
        {
            // 目的长度的 C# 字符串（非终止 NULL）
            byte[] szUniText = new byte[size * 2];

            // CopyMemory写入我们的缓冲区
            System.Runtime.InteropServices.Marshal.Copy(data, szUniText, 0, size * 2);

            // 将字节转换为字符串
            return Encoding.Unicode.GetString(szUniText);
        }
        /// <summary>
        /// 字符版本到int64的转换
        /// </summary>
        /// <param name="sver"></param>
        /// <returns></returns>
        public static ulong String2Ver(string sver)
        {
            // Null or empty text gives 0, the same result as text that neither pattern matches.
            if (string.IsNullOrEmpty(sver))
            { return 0; }
            var regx = new Regex(@"([0-9]+)\.([0-9]+)\.([0-9]+)_([0-9]+)");
            var match = regx.Match(sver);
            ulong result = 0;
            if (!match.Success)
            {
                var regx2 = new Regex(@"([0-9]+)\.([0-9]+)\.([0-9]+)\.([0-9]+)");
                match = regx2.Match(sver);
            }
            if (match.Success)
            {
                // Packs the parts as major<<48, minor<<32, build<<16, revision; for example
                // "1.2.3_4" gives 0x0001000200030004. Parts do not overlap while each is below
                // 65536; larger values bleed into higher fields, and a part too long for ulong
                // makes Parse throw.
                result |= ulong.Parse(match.Groups[1].Value.Trim()) << 48;
                result |= ulong.Parse(match.Groups[2].Value.Trim()) << 32;
                result |= ulong.Parse(match.Groups[3].Value.Trim()) << 16;
                result |= ulong.Parse(match.Groups[4].Value.Trim());
            }
            // Stays 0 when neither pattern matched.
            return (result);
        }
        /// <summary>
        /// 获取操作系统版本
        /// </summary>
        /// <returns></returns>
        public static WindowOS GetWindowOs()
        {
            WindowOS wos;
            // Takes the first Win32_OperatingSystem object from WMI and classifies it by its
            // Caption text.
            string query = "SELECT * FROM Win32_OperatingSystem";
            var search = new ManagementObjectSearcher(query);
            ManagementObject os = search.Get().Cast<ManagementObject>().FirstOrDefault();

            string osName = os.Properties["Caption"].Value.ToString();
            string osVersion = os.Properties["Version"].Value.ToString();

            // Plain substring tests on the caption: "Microsoft Windows 11 Pro" gives Win11, and
            // any caption that names none of 10, 11 or 8 falls through to Win7.
            if (osName.Contains("Windows 10"))
            {
                wos = WindowOS.Win10;
            }
            else if (osName.Contains("Windows 11"))
            {
                wos = WindowOS.Win11;
            }
            else if (osName.Contains("Windows 8.1") || osName.Contains("Windows 8"))
            {
                wos = WindowOS.Win8;
            }
            else
            {
                wos = WindowOS.Win7;
            }
            return wos;
        }

        /// <summary>
        /// Returns def_val when settings are not loaded, the key is absent or empty, or the trimmed
        /// value is not an int. For example, " 42 " gives 42 and "abc" gives def_val.
        /// </summary>
        public static int getAppSettingIntVal(string key, int def_val)
        {
            int value = def_val;
            if (ModleSettings != null)
            {
                var nv = ModleSettings.AppSettings.Settings[key];
                if (nv != null && !string.IsNullOrEmpty(nv.Value))
                {
                    // TryParse writes 0 into value on failure, so def_val has to be restored
                    // explicitly.
                    if (!int.TryParse(nv.Value.Trim(), out value))
                        value = def_val;
                }
            }
            return value;
        }

    }
}
