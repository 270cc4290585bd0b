/*
 * A filter expression node that has an id, renders itself to text and clones itself.
 */
using System;

namespace JoinWebUI.Models.Filtri
{
    public interface IFilterLogicalComponent
    {
        Guid Id { get; }
        string Evaluate();

        IFilterLogicalComponent Clone();
    }
}
