/*
 * Queries users, their page permissions and their tracking flag, and records tracked actions. Each
 * query goes through a new DBAccess with its own connection. Only the account lookup catches
 * database errors; the other methods let exceptions reach the caller.
 */
using System;
using System.Data;
using System.Web;

namespace dorteRo.BO.PO
{
    public class AuthPO
    {
        /// <summary> 以帳號取得使用者 (sysUser); 資料庫錯誤時回傳 null </summary>
        public DataTable GetUserByAcunt(string acunt)
        {
            try
            {
                DBAccess db = new DBAccess();
                db.AddParameter("@Acunt", acunt);
                return db.DBExecuteDataTable("SELECT * FROM sysUser WHERE Acunt = @Acunt");
            }
            catch (Exception ex)
            {
                // The failure is passed to Table.log, and the caller receives null instead of an
                // exception, so callers must check for null before reading rows.
                dorteRo.M.BO.Table.log("AuthPO.GetUserByAcunt", ex.Message);
                return null;
            }
        }

        /// <summary> 使用者 (本身或所屬群組) 對該頁面的權限 </summary>
        public DataTable GetMobileUserAuth(string userID, string path)
        {
            DBAccess db = new DBAccess();
            db.AddParameter("@ID", userID);
            db.AddParameter("@Path", path);
            // A permission may be granted to the user's ID or to the user's group, so the result
            // can hold one row per matching grant. An empty table means the page is not permitted.
            return db.DBExecuteDataTable(@"SELECT U.ID, U.Acunt, U.Name, M.Function_ID, M.Path
                                             FROM sysUser U
                                            INNER JOIN PermissionM P ON P.Control_ID = U.ID OR P.Control_ID = U.Group_ID
                                            INNER JOIN MenuM M ON M.Function_ID = P.Function_ID
                                            WHERE U.ID = @ID AND M.Path = @Path");
        }

        /// <summary> 是否記錄使用者的操作軌跡 </summary>
        public bool IsTrack(string userID)
        {
            DBAccess db = new DBAccess();
            db.AddParameter("@ID", userID);
            object track = db.DBExecuteScalar("SELECT Track_Flag FROM sysUser WHERE ID = @ID");
            // A missing user (null) and a NULL flag (DBNull) both count as not tracked.
            return track != null && track != DBNull.Value && Convert.ToBoolean(track);
        }

        /// <summary> 記錄目前登入者的操作軌跡 </summary>
        public void Track(string action)
        {
            DBAccess db = new DBAccess();
            // Requires a logged-in session: if Session["User"] is null, ToString throws before
            // anything is written.
            db.AddParameter("@User_ID", HttpContext.Current.Session["User"].ToString());
            db.AddParameter("@Action", action);
            db.ExecuteNonQuery("INSERT INTO sysUserTrack (User_ID, Track_Time, Action) VALUES (@User_ID, getdate(), @Action)");
        }
    }
}
