<%@ WebService Language="C#" Class="ERPStandIn" %>
// Stand-in for the ERP's SOAP service (DorteRoFWKService, contract ERP.DorteRoFWKServiceSoap in
// web.config), which can't be had here. scripts/site.sh places it at /stubs/ERP.asmx of the web
// root. CallERP marks the web document posted ('P') with an ERP number in the web database;
// CallERPPrint answers success for a known document. Both answer an error text otherwise.
using System.Web.Services;
using dorteRo.BO;

[WebService(Namespace = "http://tempuri.org/")]
public class ERPStandIn : WebService
{
    [WebMethod]
    public string CallERP(string DB, string User, string Password, string OrderType, string OrderNo)
    {
        return Run(OrderType, OrderNo, "update {0} set posted_flag = 'P', erp_rec_nbr = @erp where {1} = @no returning 1");
    }

    [WebMethod]
    public string CallERPPrint(string DB, string User, string Password, string PrintNo, string OrderType, string OrderNO)
    {
        return Run(OrderType, OrderNO, "select 1 from {0} where {1} = @no");
    }

    private static string Run(string type, string no, string sql)
    {
        string tableAndKey = null;
        switch (type)
        {
            case "RV11": case "RV13": case "RV14": tableAndKey = "pur_rec_mst,rec_nbr"; break;
            case "SV11": case "SV13": case "SV14": tableAndKey = "sub_recm,rec_nbr"; break;
            case "TR03": case "TR04": tableAndKey = "inv_trans_mst,web_nbr"; break;
        }
        DBAccess db = new DBAccess();
        db.AddParameter("@no", no);
        db.AddParameter("@erp", "E" + no);
        if (tableAndKey != null && db.DBExecuteDataTable(string.Format(sql, tableAndKey.Split(','))).Rows.Count > 0)
            return "";
        return "ERP: no document " + type + " " + no;
    }
}
