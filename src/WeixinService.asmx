<%@ WebService Language="C#" Class="QueryCilent.WeixinService" %>
