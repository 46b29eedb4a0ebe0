using System;
using System.Windows.Input;

namespace Tallavel.Access.ClientShared.Miscellaneous
{
  /// <summary>
  /// One entry of a context menu built by IContextMenuFactory: the header shown, the action it
  /// stands for and the item it acts on. Command is shared by all entries of a menu and takes the
  /// entry itself as its parameter, so a view binds Command and passes the entry. Entries whose
  /// action the page handles itself carry SpecialActionDelegate, which the command calls.
  /// </summary>
  public class DynamicContextMenuItem<T>
  {
    public DynamicContextMenuItem(AvailableContextAction contextAction, string header, ICommand command, T item)
    {
      ContextAction = contextAction;
      Header        = header;
      Command       = command;
      Item          = item;
    }

    public AvailableContextAction ContextAction { get; }

    public string Header { get; }

    public ICommand Command { get; }

    public T Item { get; }

    public Action<AvailableContextAction, T> SpecialActionDelegate { get; set; }
  }
}
