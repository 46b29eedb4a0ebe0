using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using Tallavel.Access.BusinessLogic.ContactHandling;

namespace Tallavel.Access.BusinessLogic.DoormaticHandling
{
  /// <summary>
  /// Bindable state of one doormatic switch. Identity comes from SystemId and Address.
  /// </summary>
  public class DoormaticViewModel : INotifyPropertyChanged, IEquatable<DoormaticViewModel>
  {
    #region Fields

    private string displayName = string.Empty;

    private int systemId;
    private string address;
    private bool value;
    private bool isFavorite;
    private bool isTransitioning;
    /// <summary>
    /// New instances start read-only until a permission says otherwise.
    /// </summary>
    private bool isReadOnly = true;
    private ContactType contactType;
    private bool isUserDoormatic;

    #endregion

    #region Constructor

    public DoormaticViewModel(int systemId, string address)
    {
      this.SystemId = systemId;
      this.Address = address;
    }

    #endregion

    #region Interface implementations

    /// <inheritdoc />
    public event PropertyChangedEventHandler PropertyChanged;

    #endregion

    #region Properties

    /// <summary>
    /// The id of the system the time belongs to.
    /// </summary>
    public int SystemId
    {
      get { return this.systemId; }
      set
      {
        if (this.systemId == value)
          return;
        this.systemId = value;
        // Key is derived from SystemId, so its change is raised too.
        this.OnPropertyChanged(nameof(this.Key));
        this.OnPropertyChanged(nameof(this.SystemId));
      }
    }

    /// <summary>
    /// The address without the 'addressType' prefix.
    /// </summary>
    public string Address
    {
      get { return this.address; }
      set
      {
        if (string.Equals(this.address, value, StringComparison.Ordinal))
          return;
        this.address = value;
        this.OnPropertyChanged(nameof(this.Key));
        // Key and EntityId are derived from Address.
        this.OnPropertyChanged(nameof(this.EntityId));
        this.OnPropertyChanged(nameof(this.Address));
      }
    }

    /// <summary>
    /// Combines the systemId and the address to create a unique key in the database.
    /// </summary>
    public string Key => $"{this.SystemId}_{this.Address}";

    /// <summary>
    /// Returns a id that can be used to match the name to the image.
    /// </summary>
    public string EntityId => this.Address.Split('/')[1];

    /// <summary>
    /// Name or brief description given to the doormatic visualization.
    /// </summary>
    public string DisplayName
    {
      get { return this.displayName; }
      set
      {
        if (string.Equals(this.displayName, value, StringComparison.Ordinal))
          return;
        this.displayName = value;
        this.OnPropertyChanged(nameof(this.DisplayName));
      }
    }

    /// <summary>
    /// The current state of the doormatic.
    /// </summary>
    public bool Value
    {
      get { return this.value; }
      set
      {
        if (this.value == value) return;
        this.value = value;
        this.OnPropertyChanged(nameof(this.Value));
      }
    }

    /// <summary>
    /// Whether or not this is in the favorites list.
    /// </summary>
    public bool IsFavorite
    {
      get { return this.isFavorite; }
      set
      {
        if (this.isFavorite == value)
          return;
        this.isFavorite = value;
        this.OnPropertyChanged(nameof(this.IsFavorite));
      }
    }

    /// <summary>
    /// Gets/Sets whether the Doormatic is currently switching.
    /// </summary>
    public bool IsTransitioning
    {
      get { return this.isTransitioning; }
      set
      {
        if (this.isTransitioning == value) return;
        this.isTransitioning = value;
        this.OnPropertyChanged(nameof(this.IsTransitioning));
      }
    }

    /// <summary>
    /// Gets whether the doormatic is read only or not.
    /// </summary>
    public bool IsReadOnly
    {
      get { return this.isReadOnly; }
      set
      {
        if (this.isReadOnly == value) return;
        this.isReadOnly = value;
        this.OnPropertyChanged(nameof(this.IsReadOnly));
      }
    }

    /// <summary>
    /// Gets the <see cref="ContactType"/>.
    /// </summary>
    public ContactType ContactType
    {
      get { return this.contactType; }
      set
      {
        if (this.contactType == value) return;
        this.contactType = value;
        this.OnPropertyChanged(nameof(this.ContactType));
      }
    }

    public bool IsUserDoormatic
    {
      get { return this.isUserDoormatic; }
      set
      {
        if (this.isUserDoormatic == value) return;
        this.isUserDoormatic = value;
        this.OnPropertyChanged(nameof(this.IsUserDoormatic));
      }
    }

    #endregion

    #region Methods

    public override string ToString() => $"{this.Key}/'{this.DisplayName}'/IsReadonly: '{this.IsReadOnly}'/Value: '{this.Value}'";

    #region Equitable members

    public bool Equals(DoormaticViewModel other)
    {
      if (other is null)
        return false;

      if (ReferenceEquals(this, other))
        return true;

      // Value and DisplayName are ignored. Address compares case-insensitively, and IsReadOnly
      // counts toward equality.
      return this.SystemId == other.SystemId && string.Equals(this.Address, other.Address, StringComparison.OrdinalIgnoreCase) && this.IsReadOnly == other.IsReadOnly;
    }

    public override bool Equals(object obj)
    {
      if (obj is null)
        return false;

      if (ReferenceEquals(this, obj))
        return true;

      if (obj.GetType() != this.GetType())
        return false;

      return this.Equals((DoormaticViewModel)obj);
    }

    public override int GetHashCode()
    {
      // unchecked lets the multiply wrap on overflow instead of throwing.
      unchecked
      {
        return (this.SystemId * 397) ^ this.Address.GetHashCode();
      }
    }

    #endregion

    #region Update members

    public void Update(bool value)
    {
      // If IsReadOnly was false, listeners see IsReadOnly become true, then Value, then IsReadOnly
      // false again. If it was already true, only Value is raised, and only when it changes.
      var wasReadOnly = this.IsReadOnly;
      this.IsReadOnly = true;
      this.Value = value;
      // Otherwise property changed is not fired at all
      this.IsReadOnly = wasReadOnly;
    }

    /// <inheritdoc />
    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion

    #endregion
  }
}
