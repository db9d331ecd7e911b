<%@ WebHandler Language="C#" Class="dorteRo.M.Pur.ashx.DirectstoragePur" %>
