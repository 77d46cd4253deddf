<%@ WebService Language="C#" CodeBehind="ExportImportIFMdata.cs" Class="IFMS_WEB_SERVICE.ExportImportIFMdata" %>
