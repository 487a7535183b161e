<%@ Page Language="C#" Inherits="Scripts_Default" %>
<!DOCTYPE html>
<html>
<head><title>Logout</title></head>
<body><p>You are logged out.</p></body>
</html>
