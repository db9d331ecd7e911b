/*
 * Loads every Name and Value row of sysConfig into a new DataTable on each call, with nothing
 * cached between calls.
 */
using System.Data;

namespace dorteRo.BO
{
    public class SysSetInfo
    {
        /// <summary> 系統設定 (sysConfig 的全部設定列) </summary>
        public class SysSet
        {
            public DataTable Settings;
        }

        public static SysSet GetSysSet()
        {
            SysSet sysSet = new SysSet();
            sysSet.Settings = new DBAccess().DBExecuteDataTable("SELECT Name, Value FROM sysConfig");
            return sysSet;
        }
    }
}
