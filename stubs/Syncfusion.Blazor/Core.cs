// Stand-in for Syncfusion.Blazor (core): the Operator enum, the service registration, the shared
// plumbing of the stand-in components, and one type for each namespace the app only imports.
using System.Collections;
using System.Globalization;
using System.Reflection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.DependencyInjection;

namespace Syncfusion.Blazor
{
    public enum Operator { Equal, NotEqual, IsNull }

    public static class SyncfusionBlazorServiceExtensions
    {
        public static IServiceCollection AddSyncfusionBlazor(this IServiceCollection services)
        {
            services.AddScoped<Popups.SfDialogService>();
            return services;
        }
    }
}

namespace Syncfusion.Blazor.Internal
{
    // A component that holds setting components (columns, events, templates ...) in its ChildContent.
    internal interface IHost
    {
        void Register(object setting);
        void Unregister(object setting);
    }

    // Base of the setting components: they render nothing and register with the nearest host.
    public abstract class SfSetting : ComponentBase, IDisposable
    {
        [CascadingParameter] internal IHost? Host { get; set; }
        protected override void OnInitialized() => Host?.Register(this);
        public void Dispose() => Host?.Unregister(this);
    }

    // Base of the hosting components. The host renders its ChildContent under a cascading value of
    // itself, followed by a Slot with its own body: the Slot renders after the settings got their
    // parameters, so the body always reads their current values.
    public abstract class SfHost : ComponentBase, IHost
    {
        [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object>? UnmatchedAttributes { get; set; }
        private readonly List<object> _settings = new();
        internal bool Rendered;

        internal T? Get<T>() where T : class => _settings.OfType<T>().LastOrDefault();
        internal IEnumerable<T> All<T>() => _settings.OfType<T>();
        void IHost.Register(object setting) { _settings.Add(setting); OnSettingsChanged(); }
        void IHost.Unregister(object setting) { _settings.Remove(setting); OnSettingsChanged(); }
        internal virtual void OnSettingsChanged() { }

        internal void Host<T>(RenderTreeBuilder b, int seq, T self, RenderFragment? child, RenderFragment body)
        {
            b.OpenComponent<CascadingValue<T>>(seq);
            b.AddComponentParameter(seq + 1, "Value", self);
            b.AddComponentParameter(seq + 2, "IsFixed", true);
            b.AddComponentParameter(seq + 3, "ChildContent", (RenderFragment)(c =>
            {
                c.AddContent(0, child);
                c.OpenComponent<Slot>(1);
                c.AddComponentParameter(2, "Content", body);
                c.CloseComponent();
            }));
            b.CloseComponent();
        }

        internal void Refresh() { if (Rendered) InvokeAsync(StateHasChanged); }

        protected override void OnAfterRender(bool firstRender) => Rendered = true;
    }

    internal sealed class Slot : ComponentBase
    {
        [Parameter] public RenderFragment? Content { get; set; }
        protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddContent(0, Content);
    }

    internal static class Sf
    {
        public static string Css(params string?[] parts) => string.Join(" ", parts.Where(p => !string.IsNullOrWhiteSpace(p)));

        // `hidden` given as an attribute must hide the element even where a stylesheet sets its display.
        public static bool IsHidden(Dictionary<string, object>? attributes) => attributes?.GetValueOrDefault("hidden") is true or string;

        public static void Hidden(RenderTreeBuilder b, int seq, Dictionary<string, object>? attributes)
        {
            if (IsHidden(attributes)) b.AddAttribute(seq, "style", "display:none");
        }

        public static Task Fire<T>(this EventCallback<T>? callback, T arg) => callback?.InvokeAsync(arg) ?? Task.CompletedTask;

        // A parameter counts as changed only when the parent passes a value other than the one it
        // passed before; then it is taken, otherwise the component keeps its own state.
        public static bool Unchanged<T>(ParameterView p, string name, ref T? supplied)
        {
            if (!p.TryGetValue<T>(name, out var v)) return false;
            if (EqualityComparer<T>.Default.Equals(v, supplied)) return true;
            supplied = v;
            return false;
        }

        // Reads a property or public field by name, along a dotted path ("Utente.IdString").
        public static object? Read(object? o, string? path) => Member(o, path).Value;

        public static (object? Value, Type? Type) Member(object? o, string? path)
        {
            if (string.IsNullOrEmpty(path)) return (o, o?.GetType());
            Type? type = null;
            foreach (var name in path.Split('.'))
            {
                if (o == null) return (null, null);
                var t = o.GetType();
                if (t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance) is { } p) { type = p.PropertyType; o = p.GetValue(o); }
                else if (t.GetField(name, BindingFlags.Public | BindingFlags.Instance) is { } f) { type = f.FieldType; o = f.GetValue(o); }
                else return (null, null);
            }
            return (o, type);
        }

        public static string Text(object? v) => v switch
        {
            null => "",
            IFormattable f => f.ToString(null, CultureInfo.CurrentCulture),
            _ => v.ToString() ?? ""
        };

        // Converts v to type t; false when it cannot stand for a value of that type.
        public static bool TryConvert(object? v, Type t, out object? result)
        {
            result = v;
            var u = Nullable.GetUnderlyingType(t) ?? t;
            if (v == null || u.IsInstanceOfType(v)) return true;
            try
            {
                if (u == typeof(string)) result = Text(v);
                else if (u == typeof(Guid)) result = Guid.Parse(Text(v));
                else if (u == typeof(bool) && v is not string)
                {
                    var n = Convert.ToDecimal(v, CultureInfo.InvariantCulture);
                    if (n != 0 && n != 1) return false;
                    result = n == 1;
                }
                else if (u.IsEnum) result = v is string s ? Enum.Parse(u, s, true) : Enum.ToObject(u, v);
                else result = Convert.ChangeType(v, u, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception e) when (e is FormatException or InvalidCastException or OverflowException or ArgumentException) { return false; }
        }

        public static T To<T>(object? v) => TryConvert(v, typeof(T), out var r) && r is T t ? t : default!;

        public static int Compare(object? a, object? b) => (a, b) switch
        {
            (null, null) => 0,
            (null, _) => -1,
            (_, null) => 1,
            (string x, string y) => string.Compare(x, y, StringComparison.CurrentCultureIgnoreCase),
            _ => Comparer.Default.Compare(a, b)
        };

        public static bool Equal(object? a, object? b) =>
            a is string x && b is string y ? string.Equals(x, y, StringComparison.OrdinalIgnoreCase) : Equals(a, b);
    }
}

namespace Syncfusion.Blazor.Calendars { public sealed class CalendarsStandIn { } }
namespace Syncfusion.Blazor.Data { public sealed class DataStandIn { } }
namespace Syncfusion.Blazor.Lists { public sealed class ListsStandIn { } }
namespace Syncfusion.Blazor.FileManager { public sealed class FileManagerStandIn { } }
namespace Syncfusion.Blazor.Notifications { public sealed class NotificationsStandIn { } }
namespace Syncfusion.Blazor.BarcodeGenerator { public sealed class BarcodeGeneratorStandIn { } }
