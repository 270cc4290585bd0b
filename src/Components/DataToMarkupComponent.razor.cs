/*
 * Renders a label and a Data value as HTML markup, choosing one of several string formatters by
 * FormattingType. Most formatters treat Data as a string whose segments are split by a fixed
 * multi-character separator, HTML-encode the pieces and join them with line breaks, bold text,
 * links or indentation. NewLineOnSemicolon also accepts a List<string>. SimplePreview runs
 * asynchronously after a render: it takes the first segment, converts it from RTF or reads a copy
 * cached in browser local storage under a hash-derived key, strips tags, keeps the first paragraph
 * in _simplePreview and requests another render. Helpers log their exceptions and return empty or
 * fallback text rather than throwing.
 */
using BracketPipe;
using Blazored.LocalStorage;
using JoinWebUI.Models;
using JoinWebUI.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using RtfPipe;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.RegularExpressions;
using Telerik.SvgIcons;
using TextWriter = System.IO.TextWriter;

namespace JoinWebUI.Components
{
    public class DataToMarkupComponent<TItem> : ComponentBase
    {
        #region Enums
        /// <summary>
        /// Each member selects one branch in DisplayDataToMarkupComponent. WingdingsBoolean also
        /// changes the layout in BuildRenderTree, and SimplePreview shows only text built earlier
        /// by OnAfterRenderAsync.
        /// </summary>
        public enum FormattingTypes : int
        {
            None = 0,
            NewLineOnSemicolon = 1,
            Attachments = 2,
            WingdingsBoolean = 3,
            SimplePreview = 4,
            ElementSequence = 5,
            RealValue = 6,
            ColonNewLineTextList = 7,
            BoldColonNewLineTextList = 8
        }
        #endregion

        #region Variabili

        /// <summary>
        /// Holds the text built by ApplySimplePreview; the SimplePreview branch renders it with CR
        /// and LF removed, and nothing is rendered while it is empty.
        /// </summary>
        private string _simplePreview = string.Empty;
        /// <summary>
        /// Set only while a preview is being built; BuildRenderTree then shows a loading message in
        /// the non-Wingdings layout.
        /// </summary>
        private bool _isLoading = false;
        /// <summary>
        /// The Data value the current preview was built from, compared in OnAfterRenderAsync so the
        /// preview is rebuilt only when Data changes.
        /// </summary>
        private TItem _previewData;

        #endregion

        #region Parametri

        [Parameter] public string Label { get; set; }
        /// <summary>
        /// Generic, but every formatter except NewLineOnSemicolon reads it with "as string", so any
        /// other type reaches them as null.
        /// </summary>
        [Parameter] public TItem Data { get; set; }
        [Parameter] public FormattingTypes FormattingType { get; set; }

        /// <summary>
        /// Delimiter between segments in a Data string. It is matched as a whole literal string by
        /// Split, never as single characters.
        /// </summary>
        string _sSeparator = "~!@#$%^&*()_+";

		#endregion

		#region Servizi Iniettati
		[Inject]
        private Log Log { get; set; } = null!;
        [Inject]
        private ILocalStorageService LocalStorage { get; set; } = null!;
        #endregion

        #region Rendering

        /// <summary>
        /// Sequence numbers are fixed per call site, as the Blazor diff requires. The Wingdings
        /// layout always prints the label and ignores _isLoading; the other layout prints the bold
        /// label only when Label is non-empty.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (FormattingType == FormattingTypes.WingdingsBoolean)
            {
                builder.OpenElement(0, "b");
                builder.AddContent(1, Label + ": ");
                builder.CloseElement();
                builder.AddMarkupContent(2, "\r\n    ");
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "wingdings-font");
                builder.AddContent(5, DisplayDataToMarkupComponent(Data, FormattingType));
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "default-font");

                if (_isLoading)
                {
                    builder.AddMarkupContent(8, "<p><em>Loading data...</em></p>");
                }
                else if (string.IsNullOrEmpty(Label))
                {
                    builder.AddContent(9, DisplayDataToMarkupComponent(Data, FormattingType));
                }
                else
                {
                    builder.OpenElement(10, "b");
                    builder.AddContent(11, Label + ": ");
                    builder.CloseElement();
                    builder.AddContent(12, DisplayDataToMarkupComponent(Data, FormattingType));
                }

                builder.CloseElement();
            }

            // The style block is emitted after the content in both layouts, so it is repeated for
            // each instance of the component.
            builder.AddMarkupContent(13, "<style>\r\n    .wingdings-font {\r\n        font-family: 'Wingdings';\r\n        white-space: nowrap;\r\n        font-size: 120% !important;\r\n        display: inline-block;\r\n    }\r\n\r\n    .default-font {\r\n        /* white-space: nowrap; */\r\n        display: inline-block;\r\n    }\r\n</style>");
        }

        #endregion

		#region Event Handler

		protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            try
            {
                // The preview is built after a render, for each new Data, because it awaits local
                // storage. StateHasChanged is then needed so the cached or converted text appears
                // in place of the empty preview.
                if ((firstRender || !EqualityComparer<TItem>.Default.Equals(_previewData, Data)) && FormattingType == FormattingTypes.SimplePreview && Data is not null)
                {
                    // Recording Data before the first await means the render caused by
                    // StateHasChanged sees an equal value and does not start the conversion again.
                    _previewData = Data;
                    _isLoading = true;
                    // A non-string TItem arrives here as null, which ends as the "Nessun dato da
                    // visualizzare" text, since the key and segment are both empty.
                    _simplePreview = await ApplySimplePreview(Data as string);
                    _isLoading = false;

                    await InvokeAsync(StateHasChanged);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
            finally
            {
                // Also reached after an exception, so a failed conversion never leaves the loading
                // message on screen.
                _isLoading = false;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Always returns a non-null MarkupString. If a formatter throws, the exception is logged
        /// and whatever was already appended is returned. Every output ends with a newline from
        /// AppendLine, even when the formatter returned null.
        /// </summary>
        private MarkupString? DisplayDataToMarkupComponent(TItem? strings, FormattingTypes formattingType)
        {
            StringBuilder stringBuilder = new StringBuilder();

            try
            {
                switch (formattingType)

                {
                    case FormattingTypes.None:
                        // Each segment is encoded and the segments are joined by a bold backslash,
                        // so "a" + separator + "b" becomes a<b>\</b>b. A non-string value gives
                        // null, which appends only a newline.
                        var sInput = strings is string sNone
                            ? string.Join("<b>\\</b>", sNone.Split(_sSeparator).Select(WebUtility.HtmlEncode))
                            : null;
                        stringBuilder.AppendLine(sInput);
                        break;

                    case FormattingTypes.NewLineOnSemicolon:                        
                        if(strings is List<string>)
                        {
                            // Each list item is formatted separately and ends up on its own output
                            // line.
                            var list = strings as List<string> ?? new List<string>();  
                            foreach (string text in list)
                            {
                                stringBuilder.AppendLine(ApplyNewLineOnSemicolon(text));
                            }
                        }
                        else
                            stringBuilder.AppendLine(ApplyNewLineOnSemicolon(strings as string));

                        break;

                    case FormattingTypes.WingdingsBoolean:                        
                        stringBuilder.AppendLine(ApplyWingdingsBoolean(strings as string));
                        break;

                    case FormattingTypes.RealValue:
                        stringBuilder.AppendLine(ApplyRealValue(strings as string));
                        break;
                    
                    case FormattingTypes.ColonNewLineTextList:
                        stringBuilder.AppendLine(ApplyColonNewLineTextList(strings as string));
                        break;

                    case FormattingTypes.BoldColonNewLineTextList:
                        stringBuilder.AppendLine(ApplyBoldColonNewLineTextList(strings as string));
                        break;

                    case FormattingTypes.SimplePreview:

                        if (!string.IsNullOrEmpty(_simplePreview))
                        {
                            // The preview text is inserted as markup without encoding here; only
                            // line breaks are removed.
                            stringBuilder.AppendLine((_simplePreview ?? "").Replace("\n","").Replace("\r",""));
                        }
                        break;

                    case FormattingTypes.ElementSequence:

                        stringBuilder.AppendLine(ApplyElementSequence(strings as string));
                        break;

                    case FormattingTypes.Attachments:
                        stringBuilder.AppendLine(ApplyAttachments(strings as string));
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {                
                Log.Error(ex.Message);
            }
            return new MarkupString(stringBuilder.ToString());
        }

        /// <summary>
        /// Encodes first, then turns every colon into a &lt;br /&gt; tag; encoding produces no
        /// colons, so only colons from the input are replaced. Null input returns null.
        /// </summary>
        private string ApplyNewLineOnSemicolon(string input = "")
        {
            try
            {
                return input is null ? null : WebUtility.HtmlEncode(input).Replace(":", "<br />");
            }
            catch (Exception ex)
            {                
                Log.Error(ex.Message);
                return string.Empty;
            }
        }

        private string ApplyWingdingsBoolean(string input = "")
        {
            try
            {
                // Only "false", in any casing, gives &#x6F;. Every other value, including null and
                // empty, gives &#xFE;, rendered in the Wingdings font.
                return input?.ToLower() == "false" ? "&#x6F;" : "&#xFE;";
            }
            catch (Exception ex)
            {
               Log.Error(ex.Message);
               return string.Empty;
            }
        }

        /// <summary>
        /// Regex.Split on a tab never returns null and returns one element for empty input, so the
        /// cases are chosen by the number of tab-separated parts.
        /// </summary>
        private string ApplyRealValue(string input = "")
        {
            try
            {
                string sOutput = string.Empty;
                var splitInput = Regex.Split(input ?? "", "\t");

                #region Analisi della stringa di input e generazione dell'output

                switch (splitInput)
                {
                    // Three or more parts: only the first three are used, for example "A\tB\tC\nD"
                    // gives <b>A</b>: <br /> <b>B</b>; <br /> C.<br />D, and any further parts are
                    // dropped.
                    case var _ when splitInput?.Length > 2: // Caso in cui ci sono due "\t"
                        sOutput = $"<b>{WebUtility.HtmlEncode(splitInput[0])}</b>: <br /> " +
                                  $"<b>{WebUtility.HtmlEncode(splitInput[1])}</b>; <br /> " +
                                  $"{WebUtility.HtmlEncode(splitInput[2]).Replace("\n", ".<br />")}";
                        break;

                    case var _ when splitInput?.Length > 1: // Caso in cui c'è un solo "\t"
                        sOutput = "<b>" + WebUtility.HtmlEncode(splitInput[0]) + "</b>: <br /> " + WebUtility.HtmlEncode(splitInput[1]).Replace("\n", ".<br />");
                        break;

                    // Array Contains compares whole elements, and with no tab the only element is
                    // the input itself, so this matches only when the whole input equals the
                    // separator.
                    case var _ when splitInput?.Contains(_sSeparator) == true: // Caso in cui contiene il separatore
                        sOutput = "<b>" + WebUtility.HtmlEncode(splitInput[0]) + ".</b><br />";
                        break;

                    // No tab: the segments are encoded and joined with ".<br>", so "x" + separator
                    // + "y" becomes x.<br>y.
                    case var _ when !string.IsNullOrEmpty(input): // Restituisce la stringa così com'è
                        sOutput = string.Join(".<br>", input.Split(_sSeparator).Select(WebUtility.HtmlEncode)) ?? "";
                        break;

                    // Reached only for null or empty input.
                    default:
                        sOutput = "<b>Nessun elemento disponibile da presentare.</b> <br />";
                        break;
                }
                #endregion

                return sOutput;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Each segment becomes one output line. A segment with exactly one newline gives "name:
        /// value; ", and any other count keeps only the text before the first newline. Null input
        /// returns an empty string.
        /// </summary>
        public string ApplyElementSequence(string input = "")
        {
            try
            {
                var splitInput = input?.Split(_sSeparator);
                StringBuilder formattedString = new StringBuilder();

                foreach (string line in splitInput ?? Enumerable.Empty<string>())
                {
                    var parts = line.Split('\n');
                    if (parts.Length == 2)
                    {
                        formattedString.AppendLine($"{WebUtility.HtmlEncode(parts[0])}: {WebUtility.HtmlEncode(parts[1])}; ");
                    }
                    else
                    {
                        formattedString.AppendLine($"{WebUtility.HtmlEncode(parts[0])}");
                    }
                }
            
                return formattedString.ToString();
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Each segment is "text\nurl" and becomes a link whose click calls OpenFile with the URL.
        /// A segment with no newline links to "#". The trailing semicolons, spaces and line breaks
        /// of the last entry are trimmed.
        /// </summary>
        public string ApplyAttachments(string input = "")
        {
            try
            {
                if (string.IsNullOrEmpty(input))
                    return string.Empty;

                var splitInput = input?.Split(_sSeparator);
                var formattedString = new StringBuilder();
                
                foreach (var line in splitInput ?? Enumerable.Empty<string>())
                {
                    var parts = line.Split('\n');
                    if (parts.Length >= 2)
                    {
                        var text = WebUtility.HtmlEncode(parts[0]);
                        var url = parts[1];
                        var href = WebUtility.HtmlEncode(ToAttachmentHref(url));
                        // The URL is JavaScript-encoded for the single-quoted OpenFile argument
                        // and then HTML-encoded because that argument sits inside a double-quoted
                        // attribute.
                        var jsUrl = WebUtility.HtmlEncode(JavaScriptEncoder.Default.Encode(url));
                        formattedString.AppendLine($"<a href=\"{href}\" onclick=\"OpenFile('{jsUrl}')\">{text}</a>; ");
                    }
                    else
                    {
                        var text = WebUtility.HtmlEncode(parts[0]);
                        var url = "#";
                        formattedString.AppendLine($"<a href={url} onclick=\"OpenFile('{url}')\">{text}</a>;");
                    }
                }

                return formattedString.ToString().TrimEnd(';', ' ', '\r', '\n');
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// The scheme test runs on a copy with whitespace and control characters removed, so " java
        /// script:x" compacts to "javascript:x" and becomes "#". Any other URL is returned
        /// unchanged, not compacted.
        /// </summary>
        private static string ToAttachmentHref(string url)
        {
            var compact = new string(url.Where(c => !char.IsWhiteSpace(c) && !char.IsControl(c)).ToArray());
            return compact.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase) ? "#" : url;
        }
              

        /// <summary>
        /// Uses only the first segment. The result is fallback text for an empty segment, "&lt;
        /// immagine &gt;" when no document text comes back, or otherwise the first paragraph of the
        /// document with its tags stripped.
        /// </summary>
        private async Task<string> ApplySimplePreview(string input = "")
        {
            try
            {
                var result = input?.Split(_sSeparator)?.FirstOrDefault() ?? input;
                // GetDataSimplePreview returns converted HTML on a cache miss but cached plain
                // text on a hit; both pass through the tag stripping below.
                var document = await GetDataSimplePreview(result);

                return string.IsNullOrEmpty(result)
                    ? "Nessun dato da visualizzare"
                    : string.IsNullOrEmpty(document)
                        ? "< immagine >"
                        : GetFirstParagraph(ExtractTextFromHtml(document));                        
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Blank or null input returns the Italian "no items" message. Input containing '¦' is read
        /// as a tree of paths. Any other input becomes one encoded line per segment, each followed
        /// by &lt;br&gt;.
        /// </summary>
        private string ApplyColonNewLineTextList(string input = "")
        {
            try
            {
                if (string.IsNullOrWhiteSpace(input) || input.Contains('¦'))
                {
                    if (string.IsNullOrWhiteSpace(input))
                    {
                        return "Nessun elemento disponibile da presentare.";
                    }

                    // Items are split on a comma and space followed by the separator, and empty
                    // items are dropped.
                    var items = input.Split(new[] { ", ~!@#$%^&*()_+" }, StringSplitOptions.RemoveEmptyEntries);
                    if (items.Length == 0)
                    {
                        return "Nessun elemento disponibile da presentare.";
                    }

                    var structuredData = new Dictionary<string, List<string>>();

                    foreach (var item in items)
                    {
                        // The last '¦' piece is the value and the pieces before it form the
                        // grouping key. For example "A¦B¦x" and "A¦B¦y" share the key "A¦B" with
                        // the values x and y. An item with no '¦' gets an empty key.
                        var parts = item.Split('¦');
                        var keyParts = string.Join("¦", parts, 0, parts.Length - 1).Trim();
                        var value = parts[parts.Length - 1].Trim();

                        if (!structuredData.ContainsKey(keyParts))
                        {
                            structuredData[keyParts] = new List<string>();
                        }
                        structuredData[keyParts].Add(value);
                    }

                    var formattedString = "";
                    
                    // Each key level is printed 20px further right than the one before, and its
                    // values one level deeper. For key "A¦B": A at 0px, B at 20px, x and y at
                    // 40px, then a ";" line at 0px.
                    foreach (var entry in structuredData)
                    {
                        var keyParts = entry.Key.Split('¦');
                        var currentIndent = 0;

                        foreach (var part in keyParts)
                        {
                            formattedString += $"<div style='margin-left: {currentIndent * 20}px;'>{WebUtility.HtmlEncode(part)}</div>\n";
                            currentIndent++;
                        }

                        foreach (var element in entry.Value)
                        {
                            formattedString += $"<div style='margin-left: {currentIndent * 20}px;'>{WebUtility.HtmlEncode(element)}</div>\n";
                        }

                        formattedString += "<div style='margin-left: 0px;'>;</div>\n";
                    }

                    // The trailing "..." is appended after every tree, whatever the number of
                    // entries.
                    formattedString += "<br>...";

                    return formattedString;
                }
                else
                {
                    var splitInput = input?.Split(_sSeparator);
                    StringBuilder formattedString = new StringBuilder();

                    foreach (string line in splitInput ?? Enumerable.Empty<string>())
                    {
                        formattedString.AppendLine($"{WebUtility.HtmlEncode(line)}<br>");
                    }

                    return formattedString.ToString();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Like ApplyElementSequence but with bold names and blank lines. A segment with exactly
        /// one newline gives a bold name, a colon, then the value and a full stop. Any other
        /// segment shows only its bold first line. Null input returns an empty string.
        /// </summary>
        private string ApplyBoldColonNewLineTextList(string input = "")
        {
            try
            {
                var splitInput = input?.Split(_sSeparator);
                StringBuilder formattedString = new StringBuilder();

                foreach (string line in splitInput ?? Enumerable.Empty<string>())
                {
                    var parts = line.Split('\n');
                    if (parts.Length == 2)
                    {
                        formattedString.AppendLine($"<b>{WebUtility.HtmlEncode(parts[0])}</b>: <br /> {WebUtility.HtmlEncode(parts[1])}.<br /><br />");
                    }
                    else
                    {
                        formattedString.AppendLine($"<b>{WebUtility.HtmlEncode(parts[0])}</b>: <br /><br />");
                    }
                }

                return formattedString.ToString();
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Keeps the body content, removes CRLF pairs and strips every tag with a non-greedy
        /// pattern. Entities such as &amp;amp; stay encoded, and lone \n characters remain for
        /// GetFirstParagraph to split on.
        /// </summary>
        private string ExtractTextFromHtml(string html = "")
        {
            try
            {
                string sBody = ExtractBodyContent(html);

                string sBodyNoNewLine = sBody.Replace("\r\n", "");

                // Define the regex pattern to match HTML tags
                string sPattern = "<.*?>";
                string sCleanedText = Regex.Replace(sBodyNoNewLine, sPattern, string.Empty);

                return sCleanedText;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// The test is case-sensitive and needs both "&lt;html" and "&lt;body". The cut removes
        /// everything up to and including the first "&lt;body&gt;" (6 characters) and deletes
        /// "&lt;/body&gt;&lt;/html&gt;". Other input is returned unchanged, with null as empty.
        /// </summary>
        public string ExtractBodyContent(string html)
        {
            try
            {
                // Check if the string contains <HTML> and <BODY>
                if ((html ?? "").Contains("<html") && (html ?? "").Contains("<body"))
                {
                    // Extract the content inside <BODY> tags
                    return (html ?? "").Remove(0, (html ?? "").IndexOf("<body>") + 6).Replace("</body></html>", "");
                }
                return html ?? "";
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            return string.Empty;
            }                       
        }

        private string GetFirstFiveWords(string input)
        {
            try
            {
                // Check if the input string is null or empty
                if (string.IsNullOrWhiteSpace(input)) return string.Empty;

                // Split the string into words
                var words = input.Split(new[] { ' ', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);

                // Take the first five words
                var firstFiveWords = words.Take(Math.Min(5, words.Length));

                // Join the words back into a string and append the "..."
                return string.Join(" ", firstFiveWords.Append("..."));
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Splits on CR or LF with empty pieces removed, so leading blank lines are skipped and the
        /// first non-empty line is returned.
        /// </summary>
        private string GetFirstParagraph(string input)
        {
            try
            {
                // Check if the input string is null or empty
                if (string.IsNullOrWhiteSpace(input)) return string.Empty;

                // Split the string into paragraphs
                var paragraphs = input.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);

                // Return the first paragraph, or an empty string if there are no paragraphs
                return paragraphs.Length > 0 ? paragraphs[0] : string.Empty;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Looks up the key derived from the RTF. A hit returns the cached TextData, and a missing
        /// stored item gives a new DataPersistence. A miss converts the RTF and returns HTML. An
        /// empty key from GenerateKey is still looked up, but it is never written.
        /// </summary>
        private async Task<string> GetDataSimplePreview(string sValore)
        {
            try
            {
                string sContentData = string.Empty;
                string sKey = GenerateKey(sValore ?? "");
               
                //La chiave non c'è, occorre convertire il contenuto rtf in testo e salvare anche i valori nella cache del browser                   
                if (await LocalStorage.ContainKeyAsync(sKey))
                {
                    DataPersistence dataPersistence = await LocalStorage.GetItemAsync<DataPersistence?>(sKey) ?? new DataPersistence();
                    sContentData = dataPersistence.TextData;
                }
                else
                {
                    sContentData = await ConvertRtfToHtml(sValore ?? "", sKey);
                }

                return sContentData;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// The RTF is converted twice: once to an HTML string and once through the PlainTextWriter
        /// wrapper to plain text. The record holds the key, both results and the original RTF, and
        /// it is saved only when the HTML and the key are both non-empty. The HTML is returned.
        /// </summary>
        private async Task<string> ConvertRtfToHtml(string rtfContent, string key)
        {
            try
            {
                string sHtml = string.Empty;

                // Registering the code-pages provider makes Windows code pages available to
                // Encoding on .NET Core, which RTF content can reference.
                System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
                sHtml = Rtf.ToHtml(rtfContent);

                string plainText = string.Empty;
                using (StringWriter stringWriter = new StringWriter())
                {
                    using (var writer = new PlainTextWriter(stringWriter))
                    {
                        Rtf.ToHtml(rtfContent, writer);
                        writer.Flush();
                        plainText = stringWriter.ToString();                        
                    }

                }

                DataPersistence dataPersistence = new DataPersistence();
                dataPersistence.HashCode = key;
                dataPersistence.HtmlData = sHtml == string.Empty ? "" : sHtml;
                dataPersistence.TextData = plainText == string.Empty ? "" : plainText;
                dataPersistence.RtfData = rtfContent;

                if (!string.IsNullOrEmpty(sHtml) && !string.IsNullOrEmpty(key))
                    await LocalStorage.SetItemAsync(key, dataPersistence);

                return string.IsNullOrEmpty(sHtml) ? string.Empty : sHtml;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns "rtf_" plus the hash, or an empty string when the input is empty or the hash is
        /// 0, which includes a failed hash.
        /// </summary>
        private string GenerateKey(string input)
        {
            try
            {
                int hash = 0;
                if (!string.IsNullOrEmpty(input))
                    hash = GetDeterministicHashCode(input);
                return hash == 0 ? string.Empty : $"rtf_{hash}";
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Two running hashes each start from (5381 &lt;&lt; 16) + 5381. Characters at even indexes
        /// feed hash1 and those at odd indexes feed hash2; for "abc", hash1 takes 'a' and 'c' and
        /// hash2 takes 'b'. The result depends only on the characters, so keys stay stable across
        /// sessions. An exception returns 0.
        /// </summary>
        private int GetDeterministicHashCode(string str)
        {

            try
            {
                int hash1 = (5381 << 16) + 5381;
                int hash2 = hash1;

                for (int i = 0; i < str.Length; i += 2)
                {
                    hash1 = ((hash1 << 5) + hash1) ^ str[i];
                    // With an odd length the last character has no partner, so the loop stops
                    // before reading past the end.
                    if (i == str.Length - 1)
                        break;
                    hash2 = ((hash2 << 5) + hash2) ^ str[i + 1];
                }

                return hash1 + (hash2 * 1566083941);
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                return 0;
            }
        }
        #endregion

    }
}
