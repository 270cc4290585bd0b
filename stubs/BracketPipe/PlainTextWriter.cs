// Stand-in for BracketPipe's PlainTextWriter: an XmlWriter that takes HTML (as RtfPipe writes it)
// and writes only its text to a TextWriter: a line break for each block, table cell and <br>, a tab
// for an empty span (RtfPipe's tab stop).
using System.Net;
using System.Xml;

namespace BracketPipe;

public class PlainTextWriter(TextWriter writer) : XmlWriter
{
    private static readonly HashSet<string> Blocchi = ["p", "div", "li", "tr", "table", "ul", "ol", "h1", "h2", "h3", "h4", "h5", "h6", "pre", "blockquote", "hr", "td", "th"];
    private static readonly HashSet<string> Nascosti = ["script", "style", "head", "title"];
    private readonly Stack<(string Nome, long Scritti)> _elementi = new();
    private bool _inAttributo, _chiuso, _aCapo = true, _rigaPendente;
    private int _nascosti;
    private long _scritti;

    /// <summary>
    /// Content from the start until Close; writers from XmlWriter.Create begin in Start and also
    /// report Element and Attribute.
    /// </summary>
    public override WriteState WriteState => _chiuso ? WriteState.Closed : WriteState.Content;

    public override void WriteStartElement(string? prefix, string localName, string? ns)
    {
        var nome = localName.ToLowerInvariant();
        _elementi.Push((nome, _scritti));
        if (Nascosti.Contains(nome)) _nascosti++;
        else if (Blocchi.Contains(nome)) _rigaPendente = true;
        else if (nome == "br" && _nascosti == 0)
        {
            if (_rigaPendente && !_aCapo) NuovaRiga();
            NuovaRiga();
        }
    }

    public override void WriteEndElement()
    {
        var (nome, scritti) = _elementi.Count > 0 ? _elementi.Pop() : ("", 0);
        if (Nascosti.Contains(nome)) _nascosti--;
        else if (nome == "span" && scritti == _scritti) Testo("\t");
        else if (Blocchi.Contains(nome)) _rigaPendente = true;
    }

    public override void WriteFullEndElement() => WriteEndElement();
    public override void WriteStartAttribute(string? prefix, string localName, string? ns) => _inAttributo = true;
    public override void WriteEndAttribute() => _inAttributo = false;
    public override void WriteString(string? text) => Testo(text);
    public override void WriteChars(char[] buffer, int index, int count) => Testo(new string(buffer, index, count));
    public override void WriteWhitespace(string? ws) => Testo(ws);
    public override void WriteCData(string? text) => Testo(text);
    public override void WriteRaw(string data) => Testo(data);
    public override void WriteRaw(char[] buffer, int index, int count) => Testo(new string(buffer, index, count));
    public override void WriteCharEntity(char ch) => Testo(ch.ToString());
    public override void WriteSurrogateCharEntity(char lowChar, char highChar) => Testo(new string([highChar, lowChar]));
    public override void WriteEntityRef(string name) => Testo(WebUtility.HtmlDecode("&" + name + ";"));
    public override void WriteComment(string? text) { }
    public override void WriteProcessingInstruction(string name, string? text) { }
    public override void WriteDocType(string name, string? pubid, string? sysid, string? subset) { }
    public override void WriteStartDocument() { }
    public override void WriteStartDocument(bool standalone) { }
    public override void WriteEndDocument() { while (_elementi.Count > 0) WriteEndElement(); }
    /// <summary>
    /// The bytes are dropped; System.Xml writers write them as base64 text.
    /// </summary>
    public override void WriteBase64(byte[] buffer, int index, int count) { }
    /// <summary>
    /// Always null here; System.Xml writers return the prefix bound to the namespace in scope.
    /// </summary>
    public override string? LookupPrefix(string ns) => null;
    public override void Flush() => writer.Flush();
    /// <summary>
    /// Later writes still reach the TextWriter here; System.Xml writers throw once closed.
    /// </summary>
    public override void Close() { Flush(); _chiuso = true; }

    private void Testo(string? testo)
    {
        if (_inAttributo || _nascosti > 0 || string.IsNullOrEmpty(testo)) return;
        if (_rigaPendente && !_aCapo) NuovaRiga();
        _rigaPendente = false;
        writer.Write(testo.Replace('\u00A0', ' '));
        _scritti += testo.Length;
        _aCapo = testo.EndsWith('\n');
    }

    private void NuovaRiga()
    {
        writer.WriteLine();
        _aCapo = true;
        _rigaPendente = false;
    }
}
