// Stand-in for BracketPipe's Html.Sanitize: keeps the formatting tags and attributes of an allow
// list, drops script-like elements with their content, event handlers, unsafe URLs and comments.
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace BracketPipe;

public class HtmlString(string html)
{
    public override string ToString() => html;
}

public static class Html
{
    private static readonly HashSet<string> Tag = ["a", "b", "blockquote", "br", "caption", "code", "col", "colgroup", "dd", "del", "div", "dl", "dt", "em", "font", "h1", "h2", "h3", "h4", "h5", "h6", "hr", "i", "img", "ins", "li", "ol", "p", "pre", "s", "small", "span", "strike", "strong", "sub", "sup", "table", "tbody", "td", "tfoot", "th", "thead", "tr", "u", "ul"];
    private static readonly HashSet<string> ConContenuto = ["script", "style", "iframe", "object", "embed", "noscript", "template", "textarea", "select", "title", "head", "svg", "math"];
    private static readonly HashSet<string> Attributi = ["style", "class", "href", "src", "alt", "title", "width", "height", "colspan", "rowspan", "align", "valign", "dir", "lang", "color", "face", "size", "border", "cellpadding", "cellspacing", "start", "type"];
    private static readonly Regex Token = new(@"<!--.*?(-->|$)|<(/?)([a-zA-Z][a-zA-Z0-9]*)((?:[^>""']|""[^""]*""|'[^']*')*)>", RegexOptions.Singleline);
    private static readonly Regex Attributo = new(@"([^\s=/""'>]+)(?:\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s>]+)))?");

    public static HtmlString Sanitize(string html)
    {
        var sb = new StringBuilder();
        string? salta = null;
        var pos = 0;
        foreach (Match m in Token.Matches(html))
        {
            if (salta == null) Testo(sb, html[pos..m.Index]);
            pos = m.Index + m.Length;
            var nome = m.Groups[3].Value.ToLowerInvariant();
            var chiusura = m.Groups[2].Value == "/";
            if (salta != null)
            {
                if (chiusura && nome == salta) salta = null;
            }
            else if (ConContenuto.Contains(nome))
            {
                if (!chiusura && !m.Groups[4].Value.TrimEnd().EndsWith('/')) salta = nome;
            }
            else if (Tag.Contains(nome))
            {
                sb.Append('<').Append(chiusura ? "/" : "").Append(nome);
                if (!chiusura)
                    foreach (Match a in Attributo.Matches(m.Groups[4].Value))
                    {
                        var an = a.Groups[1].Value.ToLowerInvariant();
                        var av = WebUtility.HtmlDecode(a.Groups[2].Success ? a.Groups[2].Value : a.Groups[3].Success ? a.Groups[3].Value : a.Groups[4].Value);
                        if (Attributi.Contains(an) && Sicuro(an, av, nome)) sb.Append(' ').Append(an).Append("=\"").Append(WebUtility.HtmlEncode(av)).Append('"');
                    }
                sb.Append('>');
            }
        }
        if (salta == null) Testo(sb, html[pos..]);
        return new HtmlString(sb.ToString());
    }

    private static bool Sicuro(string nome, string valore, string tag)
    {
        var v = Regex.Replace(valore, @"[\s\x00-\x1f]", "").ToLowerInvariant();
        return nome switch
        {
            "href" => !v.Contains(':') || v.StartsWith("http:") || v.StartsWith("https:") || v.StartsWith("mailto:"),
            "src" => !v.Contains(':') || v.StartsWith("http:") || v.StartsWith("https:") || (tag == "img" && v.StartsWith("data:image/")),
            "style" => !v.Contains("expression(") && !v.Contains("javascript:") && !v.Contains("behavior:") && !v.Contains("url("),
            _ => true,
        };
    }

    private static void Testo(StringBuilder sb, string testo) => sb.Append(testo.Replace("<", "&lt;").Replace(">", "&gt;"));
}
