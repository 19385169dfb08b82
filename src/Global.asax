<%@ Application Codebehind="Global.asax.cs" Inherits="WebGardenService.MvcApplication" Language="C#" %>
