<%@ Page Language="C#" Inherits="PayPal" %>
