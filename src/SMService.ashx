<%@ WebHandler Language="C#" Class="QueryCilent.SMService" %>
