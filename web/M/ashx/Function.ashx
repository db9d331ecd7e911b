<%@ WebHandler Language="C#" Class="dorteRo.M.ashx.Function" %>
