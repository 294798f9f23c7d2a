<%@ WebService Language="C#" CodeBehind="app_json_param.asmx.cs" Class="ValdeTia.app_json_param" %>
