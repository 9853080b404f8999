/*
 * Holds the process-wide shared objects: the database, the logger, local PC information and the
 * application version.
 */
using MjLib.DB;

namespace ZenroVia
{
    /// <summary>
    /// 전역 객체
    /// </summary>
    static class GVar
    {
        public static Database Db = null;
        public static LogFile logGlobal = null;
        public static MjLib.MyPC MyPC = null;
        public static string AppVer = string.Empty;
    }
}
