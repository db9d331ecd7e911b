<%@ WebHandler Language="C#" Class="LanveNo.M.Pur.ashx.Site_Part_rec_ret_inv" %>
