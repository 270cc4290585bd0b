global using DialogOptions = JoinWebUI.Utilities.DialogOptions;
