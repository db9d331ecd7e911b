<%@ WebHandler Language="C#" Class="LanveNo.M.Pur.ashx.Batchpostingprocess" %>
