/*
 * Three ordered states with values 0 to 2; First is the default.
 */
namespace Tallavel.Access.BusinessLogic.CallHandling
{
    public enum CallListState
    {
        First,

        Second,

        Third
    }
}
