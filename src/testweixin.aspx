<%@ Page Language="C#" AutoEventWireup="true" Inherits="QueryCilent.testweixin" %>
