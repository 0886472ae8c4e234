<%@ WebService Language="C#" Class="QueryCilent.PhoneService1" %>
