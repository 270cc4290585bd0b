// Stand-in for the Join Web API: a project's workbook (fogliodicalcolo), written as xlsx from its seeded cells.
using System.Security.Claims;
using System.Text.Json;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using ModelData.Dto;

namespace JoinWebApi;

public class FoglioDiCalcolo
{
    public Guid ProgettoId { get; set; }
    // Sheet name -> rows of cells (text, numbers, or null for an empty cell).
    public Dictionary<string, List<List<JsonElement>>> Fogli { get; set; } = new();

    public byte[] Xlsx()
    {
        using var ms = new MemoryStream();
        using (var doc = SpreadsheetDocument.Create(ms, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook))
        {
            var wb = doc.AddWorkbookPart();
            wb.Workbook = new Workbook(new Sheets());
            foreach (var (nome, righe) in Fogli)
            {
                var ws = wb.AddNewPart<WorksheetPart>();
                ws.Worksheet = new Worksheet(new SheetData(righe.Select((r, i) => new Row(r.Select((v, j) => Cella(v, $"{(char)('A' + j)}{i + 1}"))
                    .OfType<Cell>()) { RowIndex = (uint)i + 1 })));
                wb.Workbook.Sheets!.Append(new Sheet { Id = wb.GetIdOfPart(ws), SheetId = (uint)wb.Workbook.Sheets.ChildElements.Count + 1, Name = nome });
            }
        }
        return ms.ToArray();
    }

    private static Cell? Cella(JsonElement v, string rif) => v.ValueKind switch
    {
        JsonValueKind.Null => null,
        JsonValueKind.Number => new Cell { CellReference = rif, CellValue = new CellValue(v.GetDouble()) },
        _ => new Cell { CellReference = rif, DataType = CellValues.InlineString, InlineString = new InlineString(new Text(v.ToString())) }
    };
}

public static class FoglioDiCalcoloRoutes
{
    public static void MapFoglioDiCalcolo(this RouteGroupBuilder api) =>
        api.MapGet("fogliodicalcolo/get-foglio-di-calcolo-progetto/{progettoId:guid}", (Store s, ClaimsPrincipal u, Guid progettoId) =>
            ProgettiRoutes.Visibile(s, u, progettoId) != null && s.FogliDiCalcolo.FirstOrDefault(f => f.ProgettoId == progettoId) is { } f
                ? Results.Ok(new FoglioDiCalcoloDto { FoglioDiCalcoloBase = f.Xlsx() }) : Results.NotFound());
}
