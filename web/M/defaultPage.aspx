<%@ Page Language="C#" Inherits="BRALALIN.M.defaultPage" %>
<!DOCTYPE html>
<html>
<head>
  <meta charset="utf-8" />
  <meta name="viewport" content="width=device-width, initial-scale=1" />
  <title>eAI Mobile</title>
  <script src="<%= ResolveUrl("~/M/menu.js") %>"></script>
</head>
<body>
  <div data-menu="MainMenu"></div>
</body>
</html>
