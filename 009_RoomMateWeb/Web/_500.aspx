<%@ Page Language="C#" Inherits="RoomMate.Web._500" %>
<!DOCTYPE html>
<html>
<head><title>Error</title></head>
<body>
  <h1>Something went wrong</h1>
  <p>The server could not complete the request.</p>
  <p><a href="<%= ResolveUrl("~/") %>">Home</a></p>
</body>
</html>
