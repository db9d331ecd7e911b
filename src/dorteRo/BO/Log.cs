/*
 * Writes log messages either to a daily text file under App_Data/Log or as a row in the sysLog
 * table.
 */
using System;
using System.IO;
using System.Web.Hosting;

namespace dorteRo.BO
{
    public class Log
    {
        /// <summary> 寫入檔案 log: ~/App_Data/Log/yyyyMMdd.log </summary>
        public static void WriteEntry(string message)
        {
            string folder = HostingEnvironment.MapPath("~/App_Data/Log");
            // Does nothing if the folder already exists, so each call can make sure it is there
            // before appending.
            Directory.CreateDirectory(folder);
            // The file name comes from the local date, so entries move to a new file at midnight;
            // each line starts with the local time.
            File.AppendAllText(Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd") + ".log"),
                string.Format("{0:yyyy/MM/dd HH:mm:ss} {1}{2}", DateTime.Now, message, Environment.NewLine));
        }

        /// <summary> 寫入資料庫 log (sysLog) </summary>
        public static void LogtoDB(string program, string message)
        {
            DBAccess db = new DBAccess();
            db.AddParameter("@Program", program);
            db.AddParameter("@Message", message);
            // The time column comes from the database server's clock through getdate(), not from
            // the web server's clock.
            db.ExecuteNonQuery("INSERT INTO sysLog (Program, Message, Log_Time) VALUES (@Program, @Message, getdate())");
        }
    }
}
