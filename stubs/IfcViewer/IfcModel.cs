// Stand-in for the 3D viewer's IFC reader: parses the DATA section of an IFC (STEP) text and answers what the
// viewer's panels need: each entity's express id, type, GlobalId and name, the spatial tree (aggregation and
// containment), the groups, the property sets and the element quantities.
using System.Globalization;
using System.Text.RegularExpressions;

namespace IfcViewer;

public sealed record IfcRef(long Id);
public sealed record IfcEnum(string Value);
public sealed record IfcTyped(string Type, object? Value);
/// <summary>A property or a quantity: its value as text (null when empty) and its unit.</summary>
public sealed record IfcValue(string Name, string? Value, string? Unit);

public sealed class IfcEntity(long id, string type, List<object?> args)
{
    public long Id { get; } = id;
    /// <summary>The IFC class in capitals, as written (IFCWALL).</summary>
    public string Type { get; } = type;
    public List<object?> Args { get; } = args;
    // Objects (IfcRoot) begin with a 22-character GlobalId, then OwnerHistory, Name, Description.
    public string? GlobalId => Args.Count > 3 && Args[0] is string { Length: 22 } g ? g : null;
    public string? Name => GlobalId != null ? Args[2] as string : null;
    public string? Description => GlobalId != null ? Args[3] as string : null;
    public object? Arg(int i) => i < Args.Count ? Args[i] : null;
}

public sealed partial class IfcModel
{
    private static readonly string[] _containers = ["IFCPROJECT", "IFCSITE", "IFCBUILDING", "IFCBUILDINGSTOREY"];
    private readonly Dictionary<long, List<long>> _children = [];
    private readonly Dictionary<long, (long Id, bool Contained)> _parent = [];
    private readonly Dictionary<long, List<long>> _definitions = [];

    public Dictionary<long, IfcEntity> Entities { get; } = [];
    /// <summary>Each group (IfcRelAssignsToGroup) with the ids of its members.</summary>
    public List<(IfcEntity Group, List<long> Members)> Groups { get; } = [];

    public IEnumerable<IfcEntity> Roots => Entities.Values.Where(e => e.Type == "IFCPROJECT");

    /// <summary>Aggregated parts (IfcRelAggregates) and contained elements (IfcRelContainedInSpatialStructure), in file order.</summary>
    public IReadOnlyList<long> Children(long id) => _children.TryGetValue(id, out var c) ? c : [];

    /// <summary>The spatial parent, and whether the entity is contained in it (else a part of it).</summary>
    public (IfcEntity Entity, bool Contained)? Parent(long id) =>
        _parent.TryGetValue(id, out var p) && Entities.TryGetValue(p.Id, out var e) ? (e, p.Contained) : null;

    /// <summary>What the spatial tree holds below the project, site, building and storeys.</summary>
    public IEnumerable<IfcEntity> Elements => Roots.SelectMany(r => Below(r.Id)).Where(e => !_containers.Contains(e.Type));

    private IEnumerable<IfcEntity> Below(long id) =>
        Children(id).Where(Entities.ContainsKey).SelectMany(c => Below(c).Prepend(Entities[c]));

    public IEnumerable<(string Name, List<IfcValue> Values)> PropertySets(long id) =>
        Definitions(id, "IFCPROPERTYSET").Select(p => (Text(p.Arg(2)) ?? "", Refs(p.Arg(4)).Select(Entity).OfType<IfcEntity>()
            .Select(v => new IfcValue(Text(v.Arg(0)) ?? "", Text(v.Arg(2)), null)).ToList()));

    /// <summary>Quantities without a unit of their own take the SI unit of their kind.</summary>
    public IEnumerable<(string Name, List<IfcValue> Values)> Quantities(long id) =>
        Definitions(id, "IFCELEMENTQUANTITY").Select(q => (Text(q.Arg(2)) ?? "", Refs(q.Arg(5)).Select(Entity).OfType<IfcEntity>()
            .Select(v => new IfcValue(Text(v.Arg(0)) ?? "", Text(v.Arg(3)), v.Type switch
            {
                "IFCQUANTITYLENGTH" => "m", "IFCQUANTITYAREA" => "m²", "IFCQUANTITYVOLUME" => "m³",
                "IFCQUANTITYWEIGHT" => "kg", "IFCQUANTITYTIME" => "s", _ => null
            })).ToList()));

    private IEnumerable<IfcEntity> Definitions(long id, string type) =>
        (_definitions.TryGetValue(id, out var d) ? d : []).Select(Entity).OfType<IfcEntity>().Where(e => e.Type == type);

    private IfcEntity? Entity(long id) => Entities.GetValueOrDefault(id);

    private static IEnumerable<long> Refs(object? v) => v is IfcRef r ? [r.Id] : v is List<object?> l ? l.OfType<IfcRef>().Select(x => x.Id) : [];

    /// <summary>A value as shown: numbers in the current culture, booleans as Vero/Falso, lists joined.</summary>
    public static string? Text(object? v) => v switch
    {
        null => null,
        string s => s,
        double d => d.ToString("0.###", CultureInfo.CurrentCulture),
        IfcEnum { Value: "T" } => "Vero",
        IfcEnum { Value: "F" } => "Falso",
        IfcEnum e => e.Value,
        IfcTyped t => Text(t.Value),
        IfcRef r => "#" + r.Id,
        List<object?> l => string.Join(", ", l.Select(Text)),
        _ => v.ToString()
    };

    public static IfcModel Parse(string text)
    {
        var m = new IfcModel();
        var p = text.IndexOf("DATA;", StringComparison.Ordinal);
        while (p >= 0 && (p = text.IndexOf('#', p)) >= 0)
        {
            var eq = text.IndexOf('=', p);
            var open = text.IndexOf('(', eq);
            var id = long.Parse(text[(p + 1)..eq].Trim(), CultureInfo.InvariantCulture);
            var type = text[(eq + 1)..open].Trim().ToUpperInvariant();
            p = open;
            m.Entities[id] = new IfcEntity(id, type, (List<object?>)Value(text, ref p)!);
            p = text.IndexOf(';', p);
        }
        foreach (var e in m.Entities.Values)
            switch (e.Type)
            {
                case "IFCRELAGGREGATES": m.Link(e.Arg(4), e.Arg(5), false); break;
                case "IFCRELCONTAINEDINSPATIALSTRUCTURE": m.Link(e.Arg(5), e.Arg(4), true); break;
                case "IFCRELDEFINESBYPROPERTIES":
                    foreach (var o in Refs(e.Arg(4)))
                        (m._definitions.TryGetValue(o, out var d) ? d : m._definitions[o] = []).AddRange(Refs(e.Arg(5)));
                    break;
                case "IFCRELASSIGNSTOGROUP":
                    if (e.Arg(6) is IfcRef g && m.Entity(g.Id) is { } group) m.Groups.Add((group, Refs(e.Arg(4)).ToList()));
                    break;
            }
        return m;
    }

    private void Link(object? parent, object? children, bool contained)
    {
        if (parent is not IfcRef p) return;
        var list = _children.TryGetValue(p.Id, out var c) ? c : _children[p.Id] = [];
        foreach (var id in Refs(children))
        {
            list.Add(id);
            _parent[id] = (p.Id, contained);
        }
    }

    private static object? Value(string t, ref int p)
    {
        while (char.IsWhiteSpace(t[p])) p++;
        var c = t[p];
        if (c == '(')
        {
            var list = new List<object?>();
            p++;
            while (true)
            {
                while (char.IsWhiteSpace(t[p])) p++;
                if (t[p] == ')') { p++; return list; }
                if (t[p] == ',') p++;
                else list.Add(Value(t, ref p));
            }
        }
        if (c == '\'')
        {
            var s = new System.Text.StringBuilder();
            for (p++; ; p++)
            {
                if (t[p] == '\'') { if (t[p + 1] != '\'') break; p++; }
                s.Append(t[p]);
            }
            p++;
            return Unicode().Replace(s.ToString(), x => string.Concat(x.Groups[1].Value.Chunk(4).Select(h => (char)Convert.ToInt32(new string(h), 16))));
        }
        if (c is '$' or '*') { p++; return null; }
        var start = ++p;
        if (c == '#')
        {
            while (char.IsDigit(t[p])) p++;
            return new IfcRef(long.Parse(t[start..p], CultureInfo.InvariantCulture));
        }
        if (c == '.')
        {
            p = t.IndexOf('.', start) + 1;
            return new IfcEnum(t[start..(p - 1)]);
        }
        if (char.IsLetter(c))
        {
            while (char.IsLetterOrDigit(t[p]) || t[p] == '_') p++;
            var type = t[(start - 1)..p].ToUpperInvariant();
            var inner = (List<object?>)Value(t, ref p)!;
            return new IfcTyped(type, inner.Count == 1 ? inner[0] : inner);
        }
        while ("+-.0123456789Ee".Contains(t[p])) p++;
        return double.Parse(t[(start - 1)..p], CultureInfo.InvariantCulture);
    }

    // \X2\00E8\X0\ : UTF-16 code units in hex.
    [GeneratedRegex(@"\\X2\\((?:[0-9A-Fa-f]{4})+)\\X0\\")]
    private static partial Regex Unicode();
}
