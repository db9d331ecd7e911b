<%@ WebHandler Language="C#" Class="dorteRo.M.ashx.Common" %>
