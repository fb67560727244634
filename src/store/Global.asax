<%@ Application Inherits="store.MvcApplication" Language="C#" %>
