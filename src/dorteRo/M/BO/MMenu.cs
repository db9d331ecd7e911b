/*
 * Reads the menu rows a user may see, in three shapes: every permitted row, only top-level rows,
 * or the children of one parent. Each method runs the same batch. A recursive CTE starts at the
 * user's group and walks down sysGroup through Parent_Group_ID, collecting that group and all its
 * descendants into #sysGroup. It then keeps MenuM rows whose Function_ID is granted in
 * PermissionM, either to one of those groups or to the user ID itself. Each call uses a new
 * DBAccess.
 */
using System.Data;
using dorteRo.BO;
namespace dorteRo.M.BO
{
    public class MMenu
    {
        //讀取側欄選單
        public static DataTable GetPanelMenu(string userID)
        {
            // Returns permitted rows of every level with Parent_ID included, ordered by Parent_ID
            // then Seq, so the caller can split parents and children in memory.
            DBAccess DB = new DBAccess();
            // top 1 picks a single group if the ID matches several sysUser rows. A user with no
            // group yields an empty #sysGroup, so only grants made directly to the user ID apply.
            string strsql = @"with tempTable (Group_ID) as (select Group_ID
                              from sysGroup where Group_ID= (select top 1 Group_ID from sysUser where ID =  @ID )
                              union all select a.Group_ID from sysGroup a inner join tempTable b on a.Parent_Group_ID=b.Group_ID  
                              ) select Group_ID into #sysGroup from tempTable order by Group_ID
                              
                              SELECT Function_ID,Parent_ID,Name,Pic_Path,Seq,Path
                                FROM MenuM M WHERE M.Function_ID IN(
                              SELECT DISTINCT P.Function_ID  FROM sysUser U
                               INNER JOIN PermissionM P
                                  ON P.Control_ID in (SELECT Group_ID FROM #sysGroup) 
                                  OR P.Control_ID = U.ID  WHERE ID = @ID )
                                  ORDER BY Parent_ID,Seq ";

            DB.ClearParameter();
            // @ID is used twice in the batch: to find the starting group and to limit the sysUser
            // join to that user.
            DB.AddParameter("@ID", userID);
            return DB.DBExecuteDataTable(strsql);
        }

        //讀取第一階層選單
        public static DataTable GetMasterMenu(string userID)
        {
            // Same permission filter, limited to rows whose Parent_ID is null and ordered by Seq.
            DBAccess DB = new DBAccess();
            string strsql = @"with tempTable (Group_ID) as (select Group_ID
                              from sysGroup where Group_ID= (select top 1 Group_ID from sysUser where ID =  @ID )
                              union all select a.Group_ID from sysGroup a inner join tempTable b on a.Parent_Group_ID=b.Group_ID  
                              ) select Group_ID into #sysGroup from tempTable order by Group_ID
                              
                              SELECT Function_ID,Name,Pic_Path,Seq,Path
                                FROM MenuM M WHERE M.Parent_ID IS NULL
                                 AND M.Function_ID IN(
                              SELECT DISTINCT P.Function_ID  FROM sysUser U
                               INNER JOIN PermissionM P
                                  ON P.Control_ID in (SELECT Group_ID FROM #sysGroup) 
                                  OR P.Control_ID = U.ID  WHERE ID = @ID )
                                  ORDER BY Seq";

            DB.ClearParameter();
            DB.AddParameter("@ID", userID);
            return DB.DBExecuteDataTable(strsql);
        }

        //讀取第二階層選單
        public static DataTable GetSubMenu(string userID, string Parent_ID)
        {
            // Same filter, limited to children of Parent_ID. Under SQL Server's default null
            // handling, = never matches NULL, so a null Parent_ID returns no rows and top-level
            // rows must come from GetMasterMenu.
            DBAccess DB = new DBAccess();
            string strsql = @"with tempTable (Group_ID) as (select Group_ID
                              from sysGroup where Group_ID= (select top 1 Group_ID from sysUser where ID =  @ID )
                              union all select a.Group_ID from sysGroup a inner join tempTable b on a.Parent_Group_ID=b.Group_ID  
                              ) select Group_ID into #sysGroup from tempTable order by Group_ID
                              
                              SELECT Function_ID,Name,Pic_Path,Seq,Path
                                FROM MenuM M WHERE M.Parent_ID = @Parent_ID
                                 AND M.Function_ID IN(
                              SELECT DISTINCT P.Function_ID  FROM sysUser U
                               INNER JOIN PermissionM P
                                  ON P.Control_ID in (SELECT Group_ID FROM #sysGroup) 
                                  OR P.Control_ID = U.ID  WHERE ID = @ID )
                                  ORDER BY Seq";

            DB.ClearParameter();
            DB.AddParameter("@ID", userID);
            DB.AddParameter("@Parent_ID", Parent_ID);
            return DB.DBExecuteDataTable(strsql);
        }
    }
}
