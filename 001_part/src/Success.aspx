<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head><title>Success</title></head>
<body>
    <p>You are online. <a href="Counter.aspx" target="Counter">Counter</a></p>
</body>
</html>
