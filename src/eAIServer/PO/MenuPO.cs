/*
 * Flattens the whole MenuM tree, with no permission filter, into one Name/Parent/Path table. Each
 * top-level row appears in Seq order, followed by its direct children in Seq order. GetMenuList
 * runs one GetSubMenu query per top-level row.
 */
using System.Data;
using dorteRo.BO;

namespace eAIServer.PO
{
    public class MenuPO
    {
        public static DataTable GetMenuList()
        {
            DataTable result = null;
            DataTable dt = GetMenu();

            // When there are no top-level rows, the result is null, not an empty table.
            if (dt != null && dt.Rows.Count > 0)
            {
                result = new DataTable();
                result.Columns.Add("Name");
                result.Columns.Add("Parent");
                result.Columns.Add("Path");

                foreach (DataRow row in dt.Rows)
                {
                    InsertRow(result, row, true);

                    DataTable subDT = GetSubMenu(row["Function_ID"].ToString());
                    if (subDT != null)
                        foreach (DataRow subRow in subDT.Rows)
                            InsertRow(result, subRow, false);
                }
            }

            return result;
        }

        /// <summary>
        /// Parent is the string 1 for top-level rows and 0 for children. A Path of exactly # is
        /// stored as empty, while every other Path is kept as is.
        /// </summary>
        private static void InsertRow(DataTable dt, DataRow dr, bool isParent)
        {
            DataRow datarow = dt.NewRow();
            datarow["Name"] = dr["Name"];
            datarow["Parent"] = isParent ? "1" : "0";
            datarow["Path"] = (dr["Path"].ToString() == "#") ? "" : dr["Path"].ToString();
            dt.Rows.Add(datarow);
        }

        public static DataTable GetMenu()
        {
            DBAccess DB = new DBAccess();
            string SQL = @"SELECT * 
                           FROM MenuM
                           WHERE Parent_ID IS NULL
                           ORDER BY Seq";

            return DB.DBExecuteDataTable(SQL);
        }

        public static DataTable GetSubMenu(string parentId)
        {
            DBAccess DB = new DBAccess();
            string SQL = @"SELECT * 
                           FROM MenuM
                           WHERE Parent_ID = @Parent_ID
                           ORDER BY Seq";
            DB.AddParameter("@Parent_ID", parentId);

            return DB.DBExecuteDataTable(SQL);
        }
    }
}
