<%@ WebHandler Language="C#" Class="BRALALIN.M.App.ashx.Upgrade" %>
