/*
 * Looks up a page's menu entry and builds its display path from the parent's name and its own.
 */
using System.Data;

namespace dorteRo.BO.PO
{
    public class sysUserTrackPO
    {
        /// <summary> 頁面在選單中的路徑 (上層名稱/名稱); 不在選單中時為空字串 </summary>
        public static string GetFunctionPath(string path, string culture)
        {
            DBAccess db = new DBAccess();
            db.AddParameter("@Path", path);
            // With a parent named A and an entry named B the result is A/B. Without a parent,
            // P.Name is NULL, NULL + '/' stays NULL, and isnull turns it into '', so the result is
            // just B.
            DataTable dt = db.DBExecuteDataTable(@"SELECT isnull(P.Name + '/', '') + M.Name AS FunctionPath
                                                     FROM MenuM M LEFT JOIN MenuM P ON P.Function_ID = M.Parent_ID
                                                    WHERE M.Path = @Path");
            return dt.Rows.Count > 0 ? dt.Rows[0]["FunctionPath"].ToString() : "";
        }
    }
}
