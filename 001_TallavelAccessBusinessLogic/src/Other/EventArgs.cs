/*
 * Event arguments that carry one value of type T; any T converts implicitly into a new instance
 * wrapping it.
 */
namespace Tallavel.Access.BusinessLogic.Other
{
  public class EventArgs<T> : System.EventArgs
  {
    public EventArgs()
    {
    }

    public EventArgs(T value) : this()
    {
      Value = value;
    }

    public T Value { get; protected set; }

    public static implicit operator EventArgs<T>(T item)
    {
      return new EventArgs<T>(item);
    }
  }
}
