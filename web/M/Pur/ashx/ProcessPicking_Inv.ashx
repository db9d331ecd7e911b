<%@ WebHandler Language="C#" Class="LanveNo.M.Pur.ashx.ProcessPicking_Inv" %>
