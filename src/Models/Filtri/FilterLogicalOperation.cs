using ModelData.Model;

namespace JoinWebUI.Models.Filtri
{
    /// <summary>A group of conditions and sub-groups joined by one logical operator.</summary>
    public class FilterLogicalOperation : IFilterLogicalComponent
    {
        private readonly List<IFilterLogicalComponent> _parameters = new();

        public Guid Id { get; private set; } = Guid.NewGuid();
        public ValoreConditionsGroupOperator Operator { get; set; }
        public IEnumerable<IFilterLogicalComponent> Parameters => _parameters;

        public FilterLogicalOperation(ValoreConditionsGroupOperator op)
        {
            Operator = op;
        }

        public void AddComponent(IFilterLogicalComponent component) => _parameters.Add(component);

        public bool RemoveComponent(IFilterLogicalComponent component) => _parameters.Remove(component);

        /// <summary>Children joined by " {Operator} " inside parentheses, or "" when empty.</summary>
        public string Evaluate()
        {
            var testo = string.Join($" {Operator} ", _parameters.Select(p => p.Evaluate()));
            return testo.Length > 0 ? $"({testo})" : string.Empty;
        }

        /// <summary>Deep copy of the whole subtree, keeping the Ids.</summary>
        public IFilterLogicalComponent Clone()
        {
            var copia = new FilterLogicalOperation(Operator) { Id = Id };
            copia._parameters.AddRange(_parameters.Select(p => p.Clone()));
            return copia;
        }
    }
}
