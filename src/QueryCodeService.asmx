<%@ WebService Language="C#" Class="QueryCilent.QueryCodeService" %>
