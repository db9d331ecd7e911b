<%@ WebHandler Language="C#" Class="eAIServer.ashx.CheckAccount" %>
