using System.Collections.ObjectModel;
using System.ComponentModel;
using IfcViewer;
using ModelData.Model;

namespace JoinWebUI.Utilities
{
    /// <summary>
    /// State of the IFC viewer shared by its panels: the models read by the viewer and their trees, the
    /// selection (highlighted in the viewer with everything below it), what is hidden, and the properties and
    /// quantities of the entity in view with the history of those shown.
    /// </summary>
    public class FragmentsHelper : INotifyPropertyChanged
    {
        public const string NullPlaceHolder = "(vuoto)";
        private static readonly string[] _openAtStart = ["IFCPROJECT", "IFCSITE", "IFCBUILDING"];
        private readonly Dictionary<ObjectKey, ModelNavTreeNode> _nodes = [];
        private readonly HashSet<ObjectKey> _hidden = [];
        private bool _ifcSpacesShown;

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>The models by key (the attachment id).</summary>
        public Dictionary<string, IfcModel> Models { get; } = [];
        public List<ModelNavTreeNode> SpatialTree { get; } = [];
        public List<ModelNavTreeNode> TypeTree { get; } = [];
        public List<ModelNavTreeNode> GroupTree { get; } = [];

        /// <summary>Hiding the spaces drops them from the selection.</summary>
        public bool IfcSpacesShown
        {
            get => _ifcSpacesShown;
            set
            {
                _ifcSpacesShown = value;
                if (!value && SelectedNodes.Any(n => n.IsIfcSpace)) SetSelection(SelectedNodes.Where(n => !n.IsIfcSpace).ToList());
                Raise(nameof(ShownExpressIDs));
            }
        }

        public IEnumerable<long> HiddenObjects => _hidden.Select(k => k.ExpressID);
        public bool HasHiddenObjects => _hidden.Count > 0;
        public List<ModelNavTreeNode> SelectedNodes { get; private set; } = [];
        public int SelectedExpressIdsCount => SelectedNodes.Count;

        /// <summary>What the viewer highlights: the selected nodes and everything below them.</summary>
        public HashSet<ObjectKey> SelectedExpressIDs => SelectedNodes.SelectMany(n => n.Subtree()).Select(n => n.ID).ToHashSet();

        /// <summary>What the viewer shows: the elements not hidden, spaces only while shown.</summary>
        public HashSet<ObjectKey> ShownExpressIDs => Models
            .SelectMany(m => m.Value.Elements.Where(e => _ifcSpacesShown || e.Type != "IFCSPACE").Select(e => new ObjectKey(m.Key, e.Id)))
            .Where(k => !_hidden.Contains(k)).ToHashSet();

        public List<ObjectKey> SelectionHistory { get; } = [];

        /// <summary>The entity in view is in the trees, selectable, and not already the selection.</summary>
        public bool Highlightable => SelectionHistory.Count > 0 && _nodes.TryGetValue(SelectionHistory[^1], out var n)
            && n.IsSelectable(_ifcSpacesShown) && !(SelectedNodes.Count == 1 && SelectedNodes[0] == n);

        /// <summary>Of the entity in view: its attributes and links, then each property set.</summary>
        public ObservableCollection<(string Collection, ObservableCollection<PropertyItem> Properties)> Properties { get; private set; } = [];
        /// <summary>Of the entity in view: each of its element quantities.</summary>
        public ObservableCollection<(string Collection, ObservableCollection<PropertyItem> Properties)> Quantities { get; private set; } = [];

        /// <summary>
        /// Reads a model and adds it to the trees: the spatial tree from the projects down, the elements by class,
        /// and the groups. An entity has one node, shared by the trees it appears in.
        /// </summary>
        public void AddModel(string key, string ifcText)
        {
            var model = IfcModel.Parse(ifcText);
            Models[key] = model;
            SpatialTree.AddRange(model.Roots.Select(r => Spatial(key, model, r.Id)));
            TypeTree.AddRange(model.Elements.GroupBy(e => e.Type).Select(g =>
            {
                var node = new ModelNavTreeNode(new ObjectKey(key, 0), ModelNavTreeNodeTypes.GroupByType, g.Key);
                node.Children.AddRange(g.Select(e => Node(key, e)));
                return node;
            }));
            foreach (var (group, members) in model.Groups)
            {
                var node = Node(key, group);
                node.Children.AddRange(members.Where(model.Entities.ContainsKey).Select(m => Node(key, model.Entities[m])));
                GroupTree.Add(node);
            }
        }

        private ModelNavTreeNode Spatial(string key, IfcModel model, long id)
        {
            var node = Node(key, model.Entities[id]);
            node.Children.AddRange(model.Children(id).Where(model.Entities.ContainsKey).Select(c => Spatial(key, model, c)));
            return node;
        }

        private ModelNavTreeNode Node(string key, IfcEntity e)
        {
            var id = new ObjectKey(key, e.Id);
            if (_nodes.TryGetValue(id, out var node)) return node;
            var type = e.Type is "IFCPROJECT" or "IFCSITE" or "IFCBUILDING" or "IFCBUILDINGSTOREY" or "IFCSPACE" ? ModelNavTreeNodeTypes.SpatialRelation
                : Models[key].Groups.Any(g => g.Group == e) ? ModelNavTreeNodeTypes.Group : ModelNavTreeNodeTypes.Element;
            return _nodes[id] = new ModelNavTreeNode(id, type, e.Name ?? "") { IsIfcSpace = e.Type == "IFCSPACE", Expanded = _openAtStart.Contains(e.Type) };
        }

        public void Select(ModelNavTreeNode node, bool removePrevious) =>
            SetSelection(removePrevious ? [node] : SelectedNodes.Contains(node) ? SelectedNodes : [.. SelectedNodes, node]);

        public void Deselect(ModelNavTreeNode node) => SetSelection(SelectedNodes.Where(n => n != node).ToList());

        /// <summary>A click in the viewer: as a click on the element's row in the tree.</summary>
        public void Pick(ObjectKey id, bool ctrl)
        {
            if (!_nodes.TryGetValue(id, out var node)) return;
            if (ctrl && SelectedNodes.Contains(node)) Deselect(node);
            else Select(node, !ctrl);
        }

        /// <summary>Selects the entities with those GlobalIds; those not in a loaded model are skipped.</summary>
        public void SelectByGlobalIds(IEnumerable<GlobalIdPair> pairs) => SetSelection(pairs
            .Select(p => Models.TryGetValue(p.IfcModelKey, out var m) ? m.Entities.Values.FirstOrDefault(e => e.GlobalId == p.GlobalId) is { } e
                ? _nodes.GetValueOrDefault(new ObjectKey(p.IfcModelKey, e.Id)) : null : null)
            .OfType<ModelNavTreeNode>().Distinct().ToList());

        /// <summary>The highlighted entities that have a GlobalId.</summary>
        public List<GlobalIdPair> SelectedGlobalIds() => SelectedExpressIDs
            .Select(k => new GlobalIdPair { IfcModelKey = k.IfcModelKey, GlobalId = Models[k.IfcModelKey].Entities[k.ExpressID].GlobalId ?? "" })
            .Where(g => g.GlobalId != "").ToList();

        public void HighlightCurrent()
        {
            if (Highlightable) Select(_nodes[SelectionHistory[^1]], true);
        }

        public void HideSelected()
        {
            _hidden.UnionWith(SelectedExpressIDs);
            Raise(nameof(ShownExpressIDs));
        }

        public void ShowAll()
        {
            _hidden.Clear();
            Raise(nameof(ShownExpressIDs));
        }

        private void SetSelection(List<ModelNavTreeNode> nodes)
        {
            SelectedNodes.ForEach(n => n.Checked = false);
            SelectedNodes = nodes;
            nodes.ForEach(n => n.Checked = true);
            if (nodes.Count == 1) LoadProperties(nodes[0].ID, true);
            Raise(nameof(SelectedExpressIDs));
        }

        /// <summary>Shows the properties and quantities of any entity of a loaded model.</summary>
        public void LoadProperties(ObjectKey id, bool addToHistory)
        {
            if (!Models.TryGetValue(id.IfcModelKey, out var m) || !m.Entities.TryGetValue(id.ExpressID, out var e)) return;
            if (addToHistory && (SelectionHistory.Count == 0 || SelectionHistory[^1] != id)) SelectionHistory.Add(id);
            ObservableCollection<PropertyItem> attributi =
            [
                Item("ExpressID", e.Id.ToString(), null), Item("Classe", IfcCategories.IfcCategoryFormattedNames.GetValueOrDefault(e.Type, e.Type), null),
                Item("GlobalId", e.GlobalId, null), Item("Nome", e.Name, null), Item("Descrizione", e.Description, null)
            ];
            if (m.Parent(e.Id) is { } p)
            {
                var link = Item(p.Contained ? "Contenuto in" : "Parte di", p.Entity.Name ?? "#" + p.Entity.Id, null);
                link.LinkKey = p.Entity.Id;
                attributi.Add(link);
            }
            Properties = [("Attributi", attributi), .. m.PropertySets(e.Id).Select(s => (s.Name, Items(s.Values)))];
            Quantities = [.. m.Quantities(e.Id).Select(q => (q.Name, Items(q.Values)))];
            Raise(nameof(Properties));
        }

        public void GoBack()
        {
            if (SelectionHistory.Count < 2) return;
            SelectionHistory.RemoveAt(SelectionHistory.Count - 1);
            LoadProperties(SelectionHistory[^1], false);
        }

        private static ObservableCollection<PropertyItem> Items(IEnumerable<IfcValue> values) => [.. values.Select(v => Item(v.Name, v.Value, v.Unit))];

        private static PropertyItem Item(string name, string? value, string? unit) => new()
        {
            Name = name,
            Value = value ?? NullPlaceHolder,
            ValueAndUnit = value == null ? NullPlaceHolder : unit == null ? value : value + " " + unit
        };

        private void Raise(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
