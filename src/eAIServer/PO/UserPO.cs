/*
 * Accepts a login when some sysUser row has the given Acunt and a Password equal to the typed
 * password after Security.Encryptor has transformed it.
 */
using System.Data;
using dorteRo.BO;

namespace eAIServer.PO
{
    public class UserPO
    {
        public static bool Check(string account, string password)
        {
            DBAccess DB = new DBAccess();
            string SQL = @"SELECT * 
                           FROM sysUser
                           WHERE Acunt = @Acunt
                             AND Password = @Password";
            DB.AddParameter("@Acunt", account);
            DB.AddParameter("@Password", Security.Encryptor(password));
            DataTable dt = DB.DBExecuteDataTable(SQL);

            // A null table and an empty table both give false.
            if (dt != null && dt.Rows.Count > 0)
                return true;

            return false;
        }
    }
}
