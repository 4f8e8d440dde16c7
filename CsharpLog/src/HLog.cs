/*
 * Wraps a single log4net logger behind static Debug, Info, Warn, Error and Fatal calls that prefix
 * each message with the caller's source file name, method name and line number. The static
 * constructor runs once, before any of these methods, getting the logger and loading XML
 * configuration from a file beside the assembly. Each public method checks the shared AllowWrite
 * flag, steps one frame up the stack to find its caller, builds a "File:Method(line)" tag and
 * passes the tagged text to the matching log4net level. Plain variants join the tag onto the
 * message object, Formatted variants put it in front of the format string, and the two-argument
 * Error and Fatal also pass an exception.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

using log4net;
using log4net.Core;
using log4net.Repository.Hierarchy;

namespace CsharpLog
{

    //测试日志模块
    public static class HLog
    {
        #region 日志变量
        /// <summary>
        /// Shared by every method and named after HLog itself, because the static constructor asks
        /// for the declaring type of its own method, so all output appears under one logger name
        /// whichever class calls in.
        /// </summary>
        private static ILog log;
        /// <summary>
        /// Gate checked at the top of each logging method; after the static constructor finishes it
        /// stays true, since nothing here resets it.
        /// </summary>
        private static Boolean AllowWrite;
        #endregion

        #region 构造函数
        static HLog()
        {
            //获取当前线程所在位置的类型，如果当前线程位于派生类中，则返回派生类的类型。
            log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            AllowWrite = false;
            // Runs inside the static constructor, so configuration is attempted once per process,
            // before any logging method can execute.
            InitLog();
        }
        #endregion

        #region 初始化配置
        private static void InitLog()
        {
            AllowWrite = true;

            //设置为XML形式的配置，读取程序集旁的 .config 文件
            string path = Assembly.GetExecutingAssembly().Location + ".config";
            //包括文件的属性和实例方法，也包括创建、复制、删除、移动和打开文件，并且协助创建 FileStream 对象。
            FileInfo fileInfo = new FileInfo(path);
            // The path is the assembly's full location with ".config" appended, so CsharpLog.dll
            // is configured from CsharpLog.dll.config in the same folder; log4net reads its
            // appenders and levels from that file.
            log4net.Config.XmlConfigurator.Configure(fileInfo);
        }
        #endregion

        #region Debug
        public static void Debug(object messsage)
        {
            //如果允许输出的话
            if (AllowWrite)
            {
                //定义获取某个方法的堆栈跟踪信息
                StackTrace stackTrack = new StackTrace(true);
                //帧索引 0 为当前方法，帧索引 1 为调用此方法的方法
                StackFrame stackFrame = stackTrack.GetFrame(1);
                //获取由当前方法表示的方法
                MethodBase method = stackFrame.GetMethod();
                // Without a .pdb beside the assembly, GetFileName returns null and
                // GetFileLineNumber returns 0, so the tag becomes ":Method(0)".
                String des = string.Format("{0}:{1}({2})", Path.GetFileName(stackFrame.GetFileName()), method.Name, stackFrame.GetFileLineNumber());
                // The stack trace is captured before log4net checks its level, so that cost is
                // paid even when the configuration discards Debug output.
                log.Debug(des + " - " + messsage);
            }
        }

        /// <summary>
        /// The tag and separator go in front of the format string, so placeholders such as {0}
        /// still index into args exactly as the caller wrote them.
        /// </summary>
        public static void DebugFormatted(string format, params Object[] args)
        {
            //如果允许输出的话
            if (AllowWrite)
            {
                StackTrace stackTrack = new StackTrace(true);
                StackFrame stackFrame = stackTrack.GetFrame(1);
                MethodBase method = stackFrame.GetMethod();
                // Path.GetFileName keeps only the file part of the recorded source path and drops
                // its directories.
                String des = string.Format("{0}:{1}({2})", Path.GetFileName(stackFrame.GetFileName()), method.Name, stackFrame.GetFileLineNumber());
                log.DebugFormat(des + " - " + format, args);
            }


        }
        #endregion

        #region Info
        /// <summary>
        /// Info-level counterpart of Debug; a null message joins as an empty string, leaving just
        /// the tag and separator.
        /// </summary>
        public static void Info(object message)
        {
            //如果允许输出的话
            if (AllowWrite)
            {
                StackTrace stackTrack = new StackTrace(true);
                StackFrame stackFrame = stackTrack.GetFrame(1);
                MethodBase method = stackFrame.GetMethod();
                String des = string.Format("{0}:{1}({2})", Path.GetFileName(stackFrame.GetFileName()), method.Name, stackFrame.GetFileLineNumber());
                log.Info(des + " - " + message);


            }
        }

        public static void InfoFormatted(string format, params Object[] args)
        {
            //如果允许输出的话
            if (AllowWrite)
            {
                StackTrace stackTrack = new StackTrace(true);
                StackFrame stackFrame = stackTrack.GetFrame(1);
                MethodBase method = stackFrame.GetMethod();
                String des = string.Format("{0}:{1}({2})", Path.GetFileName(stackFrame.GetFileName()), method.Name, stackFrame.GetFileLineNumber());
                // Same splice as DebugFormatted, sent to the Info level.
                log.InfoFormat(des + " - " + format, args);

            }
        }
        #endregion

        #region Warn
        /// <summary>
        /// The caller lookup is repeated inline in each method rather than moved into a helper;
        /// with a helper, frame 1 would be that helper's caller inside HLog instead of the external
        /// caller.
        /// </summary>
        public static void Warn(object message)
        {
            //如果允许输出的话
            if (AllowWrite)
            {
                StackTrace stackTrack = new StackTrace(true);
                StackFrame stackFrame = stackTrack.GetFrame(1);
                MethodBase method = stackFrame.GetMethod();
                String des = string.Format("{0}:{1}({2})", Path.GetFileName(stackFrame.GetFileName()), method.Name, stackFrame.GetFileLineNumber());
                log.Warn(des + " - " + message);

            }
        }
        /// <summary>
        /// Warn-level counterpart of DebugFormatted.
        /// </summary>
        public static void WarnFormatted(string format, params Object[] args)
        {
            //如果允许输出的话
            if (AllowWrite)
            {
                StackTrace stackTrack = new StackTrace(true);
                StackFrame stackFrame = stackTrack.GetFrame(1);
                MethodBase method = stackFrame.GetMethod();
                String des = string.Format("{0}:{1}({2})", Path.GetFileName(stackFrame.GetFileName()), method.Name, stackFrame.GetFileLineNumber());
                log.WarnFormat(des + " - " + format, args);

            }
        }
        #endregion

        #region Error
        public static void Error(object message)
        {
            //如果允许输出的话
            if (AllowWrite)
            {
                StackTrace stackTrack = new StackTrace(true);
                StackFrame stackFrame = stackTrack.GetFrame(1);
                MethodBase method = stackFrame.GetMethod();
                String des = string.Format("{0}:{1}({2})", Path.GetFileName(stackFrame.GetFileName()), method.Name, stackFrame.GetFileLineNumber());
                // Error-level tag and message, with no exception attached.
                log.Error(des + " - " + message);

            }
        }
        /// <summary>
        /// 记录错误
        /// </summary>
        /// <param name="message"></param>
        /// <param name="exception"></param>
        public static void Error(Object message, Exception exception)
        {
            //如果允许输出的话
            if (AllowWrite)
            {
                StackTrace stackTrack = new StackTrace(true);
                StackFrame stackFrame = stackTrack.GetFrame(1);
                MethodBase method = stackFrame.GetMethod();
                String des = string.Format("{0}:{1}({2})", Path.GetFileName(stackFrame.GetFileName()), method.Name, stackFrame.GetFileLineNumber());
                // The exception goes to log4net as its own argument instead of being joined into
                // the text, so the configured layout decides how its details appear after the
                // tagged message.
                log.Error(des + " - " + message, exception);

            }
        }

        public static void ErrorFormatted(string format, params Object[] args)
        {
            //如果允许输出的话
            if (AllowWrite)
            {
                StackTrace stackTrack = new StackTrace(true);
                StackFrame stackFrame = stackTrack.GetFrame(1);
                MethodBase method = stackFrame.GetMethod();
                String des = string.Format("{0}:{1}({2})", Path.GetFileName(stackFrame.GetFileName()), method.Name, stackFrame.GetFileLineNumber());
                // Error-level counterpart of DebugFormatted.
                log.ErrorFormat(des + " - " + format, args);

            }
        }
        #endregion

        #region Fatal
        public static void Fatal(object message)
        {
            //如果允许输出的话
            if (AllowWrite)
            {
                StackTrace stackTrack = new StackTrace(true);
                StackFrame stackFrame = stackTrack.GetFrame(1);
                MethodBase method = stackFrame.GetMethod();
                String des = string.Format("{0}:{1}({2})", Path.GetFileName(stackFrame.GetFileName()), method.Name, stackFrame.GetFileLineNumber());
                // Fatal-level tag and message, with no exception attached.
                log.Fatal(des + " - " + message);

            }
        }

        public static void Fatal(Object message, Exception exception)
        {
            //如果允许输出的话
            if (AllowWrite)
            {
                StackTrace stackTrack = new StackTrace(true);
                StackFrame stackFrame = stackTrack.GetFrame(1);
                MethodBase method = stackFrame.GetMethod();
                String des = string.Format("{0}:{1}({2})", Path.GetFileName(stackFrame.GetFileName()), method.Name, stackFrame.GetFileLineNumber());
                // As in Error with an exception, the exception stays a separate argument from the
                // tagged text.
                log.Fatal(des + " - " + message, exception);

            }
        }
        public static void FatalFormatted(string format, params Object[] args)
        {
            //如果允许输出的话
            if (AllowWrite)
            {
                StackTrace stackTrack = new StackTrace(true);
                StackFrame stackFrame = stackTrack.GetFrame(1);
                MethodBase method = stackFrame.GetMethod();
                String des = string.Format("{0}:{1}({2})", Path.GetFileName(stackFrame.GetFileName()), method.Name, stackFrame.GetFileLineNumber());
                // Fatal-level counterpart of DebugFormatted.
                log.FatalFormat(des + " - " + format, args);

            }
        }
        #endregion
    }
}//测试日志模块
