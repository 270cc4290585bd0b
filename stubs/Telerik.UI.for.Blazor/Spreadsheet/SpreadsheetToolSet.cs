// Stand-in for Telerik's spreadsheet tool set types: the tools TelerikSpreadsheet shows in its toolbar.
namespace Telerik.Blazor.Components.Spreadsheet;

public class SpreadsheetToolSet { public List<SpreadsheetToolSetItem> Items { get; set; } = new(); }
/// <summary>
/// An item holds only its tools here, without the Title that Telerik's item has for naming its
/// toolbar tab.
/// </summary>
public class SpreadsheetToolSetItem { public List<SpreadsheetTool> Tools { get; set; } = new(); }
public class SpreadsheetTool { }
public class SpreadsheetToolSeparator : SpreadsheetTool { }
public class SpreadsheetOpenFileTool : SpreadsheetTool { }
public class SpreadsheetDownloadFileTool : SpreadsheetTool { }
public class SpreadsheetBoldTool : SpreadsheetTool { }
public class SpreadsheetItalicTool : SpreadsheetTool { }
public class SpreadsheetUnderlineTool : SpreadsheetTool { }
public class SpreadsheetTextColorTool : SpreadsheetTool { }
public class SpreadsheetBackgroundColorTool : SpreadsheetTool { }
public class SpreadsheetFontSizeTool : SpreadsheetTool { }
public class SpreadsheetUndoTool : SpreadsheetTool { }
public class SpreadsheetRedoTool : SpreadsheetTool { }
public class SpreadsheetHorizontalAlignTool : SpreadsheetTool { }
public class SpreadsheetVerticalAlignTool : SpreadsheetTool { }
public class SpreadsheetTextWrapTool : SpreadsheetTool { }
public class SpreadsheetMergeCellsTool : SpreadsheetTool { }
public class SpreadsheetInsertImageTool : SpreadsheetTool { }
