<%@ WebHandler Language="C#" Class="eAIServer.ashx.Hello" %>
