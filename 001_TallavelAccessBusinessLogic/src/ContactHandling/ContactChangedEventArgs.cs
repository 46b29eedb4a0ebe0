using System;

namespace Tallavel.Access.BusinessLogic.ContactHandling
{
  /// <summary>
  /// Provides data for events relating to contact changes.
  /// </summary>
  public class ContactChangedEventArgs : EventArgs
  {
    /// <summary>
    /// Contact is stored as passed without a null check, so it may be null.
    /// </summary>
    public ContactChangedEventArgs(ContactViewModel contact)
    {
      this.Contact = contact;
    }

    public ContactViewModel Contact { get; }

    /// <summary>
    /// Same as calling the constructor.
    /// </summary>
    public static ContactChangedEventArgs Create(ContactViewModel contact)
    {
      return new ContactChangedEventArgs(contact);
    }
  }
}
