<%@ Application Codebehind="MvcApplication.cs" Inherits="Garlatix.AmcWebService.MvcApplication" Language="C#" %>
