/*
 * Three dependency resolution modes, each given a display title by
 * DependenciesResolveTypeEnumTitleConverter.
 */
namespace GenerativeDesign.Dynamo.PackAndGo.Enums
{
    public enum DependenciesResolveType
    {
        None,
        Transient,
        Permanent
    }
}
