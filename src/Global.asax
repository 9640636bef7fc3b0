<%@ Application Codebehind="Global.asax.cs" Inherits="Syncfusion.TenantManagement.MvcApplication" Language="C#" %>
