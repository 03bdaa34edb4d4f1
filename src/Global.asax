<%@ Application Language="C#" CodeBehind="Global.asax.cs" Inherits="VideoConverterSite.Global" %>
