using ModelData.Dto;
using ModelData.Model;

namespace JoinWebUI.Models.Filtri
{
    /// <summary>
    /// A leaf condition of a filter. The non-generic base is also the target of a
    /// <c>using static</c>.
    /// </summary>
    public abstract class FilterParameter : IFilterLogicalComponent
    {
        public Guid Id { get; protected set; } = Guid.NewGuid();
        public abstract string Evaluate();
        public abstract IFilterLogicalComponent Clone();
    }

    /// <summary>Attribute, operator and value of one condition.</summary>
    public class FilterParameter<T> : FilterParameter
    {
        public T AttributoFiltroSelezionato { get; set; }
        public ValoreConditionEnum Condition { get; set; }
        public string? ValoreAttributoSelezionato { get; set; }
        public IEnumerable<T> AttributiFiltriSelezionabili { get; set; } = new List<T>();

        public FilterParameter(T attributoFiltroSelezionato, ValoreConditionEnum condition)
        {
            AttributoFiltroSelezionato = attributoFiltroSelezionato;
            Condition = condition;
        }

        /// <summary>"(Codice  Condition  Valore)" with two spaces, or "" while incomplete.</summary>
        public override string Evaluate()
        {
            var codice = AttributoFiltroSelezionato is AttributoFiltroDto a ? a.Codice : AttributoFiltroSelezionato?.ToString();
            return string.IsNullOrEmpty(codice) || string.IsNullOrEmpty(ValoreAttributoSelezionato)
                ? string.Empty
                : $"({codice}  {Condition}  {ValoreAttributoSelezionato})";
        }

        /// <summary>Copy with the same Id; the selected attribute is copied too, the options list is shared.</summary>
        public override IFilterLogicalComponent Clone() => new FilterParameter<T>(
            AttributoFiltroSelezionato is AttributoFiltroDto a ? (T)(object)a.Clone() : AttributoFiltroSelezionato, Condition)
        {
            Id = Id,
            ValoreAttributoSelezionato = ValoreAttributoSelezionato,
            AttributiFiltriSelezionabili = AttributiFiltriSelezionabili,
        };
    }
}
