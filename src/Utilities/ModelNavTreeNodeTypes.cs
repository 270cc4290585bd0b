/*
 * Node kinds for the model navigation tree, numbered from zero by default.
 */
namespace JoinWebUI.Utilities
{
    public enum ModelNavTreeNodeTypes
    {
        SpatialRelation,
        Type,
        Element,
        Group,
        GroupByType,
    }
}
