/*
 * Node of the model navigation tree, holding identity, type, name and children, with notifying
 * expand and check state. Recursive helpers open or close a whole branch and list a subtree. The
 * selection rules exclude class-grouping nodes and, when spaces are hidden, IFC spaces.
 */
using System.ComponentModel;

namespace JoinWebUI.Utilities
{
    /// <summary>Node of the model tree; Expanded and Checked raise PropertyChanged, which re-renders its item.</summary>
    public class ModelNavTreeNode : INotifyPropertyChanged
    {
        private bool _expanded;
        private bool _checked;

        public ModelNavTreeNode(ObjectKey id, ModelNavTreeNodeTypes nodeType, string name)
        {
            ID = id;
            NodeType = nodeType;
            Name = name;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        public ObjectKey ID { get; }
        public ModelNavTreeNodeTypes NodeType { get; set; }
        public string Name { get; set; }
        public bool IsIfcSpace { get; set; }
        public List<ModelNavTreeNode> Children { get; } = [];
        public bool HasChildren => Children.Count > 0;

        public bool Expanded
        {
            get => _expanded;
            // Raises PropertyChanged only on a real change, so ExpandAll on a half-open branch
            // notifies just the nodes that were closed.
            set { if (_expanded != value) { _expanded = value; PropertyChanged?.Invoke(this, new(nameof(Expanded))); } }
        }

        public bool Checked
        {
            get => _checked;
            set { if (_checked != value) { _checked = value; PropertyChanged?.Invoke(this, new(nameof(Checked))); } }
        }

        /// <summary>Class nodes are not elements; spaces only while they are shown.</summary>
        public bool IsSelectable(bool ifcSpacesShown) => NodeType != ModelNavTreeNodeTypes.GroupByType && (ifcSpacesShown || !IsIfcSpace);

        /// <summary>
        /// Checking follows exactly the selection rule.
        /// </summary>
        public bool IsCheckable(bool ifcSpacesShown) => IsSelectable(ifcSpacesShown);

        /// <summary>
        /// Recurses through every descendant, one call per level of depth.
        /// </summary>
        public void CollapseAll()
        {
            Expanded = false;
            Children.ForEach(c => c.CollapseAll());
        }

        public void ExpandAll()
        {
            Expanded = true;
            Children.ForEach(c => c.ExpandAll());
        }

        /// <summary>This node and every node below it.</summary>
        public IEnumerable<ModelNavTreeNode> Subtree() => Children.SelectMany(c => c.Subtree()).Prepend(this);
    }
}
