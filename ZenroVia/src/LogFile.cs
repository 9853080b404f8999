/*
 * Appends timestamped text lines to log files in a MELSAVIAHIDELOGS folder beside the executing
 * assembly. There are three files: a daily general log, a daily success log and one undated
 * exception log. Each write opens, appends and closes its file, and any I/O error while appending
 * is swallowed. GMod.ExceptionCommon and the API modules reach the exception writer through
 * GVar.logGlobal.
 */
using System;
using System.IO;
using System.Reflection;

namespace ZenroVia
{
    class LogFile
    {
        /// <summary>
        /// The yyyyMMdd part of the daily paths is fixed when the instance is built, so a process
        /// that runs past midnight keeps writing to the file of the day it started.
        /// </summary>
        string filepath;
        string succpath;
        string exceptionfilepath;

        /// <summary>
        /// Creates the log folder if it is absent, then builds all three paths from the assembly
        /// name. For an assembly named App this gives App_yyyyMMdd.log, App_Exception.log and
        /// App_yyyyMMdd_Succ.log.
        /// </summary>
        public LogFile()
        {            
            Assembly thisExe;
            thisExe = System.Reflection.Assembly.GetExecutingAssembly();

            if (!Directory.Exists(Path.GetDirectoryName(thisExe.Location) + "\\" + "MELSAVIAHIDELOGS"))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(thisExe.Location) + "\\" + "MELSAVIAHIDELOGS");
            }
            this.filepath = Path.GetDirectoryName(thisExe.Location) + "\\" + "MELSAVIAHIDELOGS" + "\\" + Assembly.GetExecutingAssembly().GetName().Name + DateTime.Now.ToString("_yyyyMMdd") + ".log";
            this.exceptionfilepath = Path.GetDirectoryName(thisExe.Location) + "\\" + "MELSAVIAHIDELOGS" + "\\" + Assembly.GetExecutingAssembly().GetName().Name + "_Exception.log";
            this.succpath = Path.GetDirectoryName(thisExe.Location) + "\\" + "MELSAVIAHIDELOGS" + "\\" + Assembly.GetExecutingAssembly().GetName().Name + DateTime.Now.ToString("_yyyyMMdd") + "_Succ.log";
        }

        public LogFile(string filepath)
        {
            this.filepath = filepath;
        }

        public void WriteLine(string msg)
        {
            try
            {
                // Each line is prefixed with a local timestamp to the second, and a failed append
                // is ignored.
                File.AppendAllText(this.filepath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + msg + Environment.NewLine);
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Console 로그 기록 
        /// </summary>
        /// <param name="msg"></param>
        public void WriteLineConsole(string msg)
        {
            // A non-empty message gets a "- " prefix, and the same text then goes to the console
            // and to the general log file.
            if (msg.Length > 0)
            {
                msg = "- " + msg;
            }
            Console.WriteLine(msg);
            this.WriteLine(msg);
        }

        /// <summary>
        /// Applies the same "- " prefix to the format string and writes the formatted result to the
        /// console.
        /// </summary>
        public void WriteLineConsole(string format, params object[] args)
        {
            if (format.Length > 0)
            {
                format = "- " + format;
            }
            Console.WriteLine(string.Format(format, args));
        }
            
        /// <summary>
        /// 예외 로그 기록 
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="exMessage"></param>
        public void WriteLineExceptionError(string msg,  string exMessage)
        {
            try
            {
                // The caller's message and the full exception text are written on separate lines
                // under one timestamp.
                File.AppendAllText(this.exceptionfilepath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + msg + Environment.NewLine + exMessage + Environment.NewLine);
            }
            catch (Exception) { }
        }

        public void WriteLineSucc(string msg)
        {
            try
            {
                File.AppendAllText(this.succpath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + msg + Environment.NewLine);
            }
            catch (Exception) { }
        }

        public void LogFileExits()
        {
            // When today's general log does not exist yet, writes a header framed by blank lines;
            // the first WriteLine call also creates the file.
            if (!File.Exists(filepath))
            {
                this.WriteLine("");
                this.WriteLine("[NOMOAL MONITORING]");
                this.WriteLine("");
            }
        }
        
    }
}
