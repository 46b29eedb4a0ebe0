/*
 * Names the two column text filter choices: All and Name.
 */
namespace Tallavel.Access.Concierge.Views.SystemFunctions
{
    public enum ColumnTextFilter
    {
        All,
        Name
    }
}
