<%@ Application Inherits="RoomMate.Web.MvcApplication" Language="C#" %>
