/*
 * Holds one boolean state point's identity, label, value and UI flags, and raises PropertyChanged
 * from each setter only when the value actually changes.
 */
using System;
using System.Runtime.CompilerServices;

namespace Tallavel.Access.BusinessLogic.StatePointHandling
{
  using System.ComponentModel;

  public class StatePointViewModel : INotifyPropertyChanged
  {
    #region Fields

    private string address;

    private int systemId;

    private bool isFavorite;

    private string displayName;

    private bool isReadOnly;

    private StatePointType statePointType;

    private bool value;

    private bool isTransitioning;

    #endregion

    #region Public Events

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion

    #region Public Properties

    /// <summary>
    /// Built from SystemId and Address; system 3 with address "A1" gives "3_A1", the key
    /// StatePointHandler stores entries under.
    /// </summary>
    public string Key => string.Format("{0}_{1}", this.SystemId, this.Address);

    public string Address
    {
      get => this.address;
      set
      {
        if (string.Equals(this.address, value, StringComparison.Ordinal))
        {
          return;
        }

        this.address = value;
        // Key is announced too, because it is built from Address.
        this.OnPropertyChanged(nameof(this.Key));
        this.OnPropertyChanged(nameof(this.Address));
      }
    }

    public int SystemId
    {
      get => this.systemId;
      set
      {
        if (this.systemId == value)
        {
          return;
        }

        this.systemId = value;
        // Key is announced too, because it is built from SystemId.
        this.OnPropertyChanged(nameof(this.Key));
        this.OnPropertyChanged(nameof(this.SystemId));
      }
    }

    public bool IsFavorite
    {
      get => this.isFavorite;
      set
      {

        // Equal values return early, so assigning the same value raises no notification.
        if (isFavorite == value)
          return;

        this.isFavorite = value;
        // CallerMemberName supplies "IsFavorite" as the property name.
        this.OnPropertyChanged();
      }
    }

    public string DisplayName
    {
      get => this.displayName;
      set
      {
        // Compared ordinally, so a change in letter case alone counts as a new value here.
        if (string.Equals(this.displayName, value, StringComparison.Ordinal))
        {
          return;
        }

        this.displayName = value;
        this.OnPropertyChanged(nameof(this.DisplayName));
      }
    }

    public bool IsReadOnly
    {
      get => this.isReadOnly;
      set
      {
        if (this.isReadOnly == value)
        {
          return;
        }

        this.isReadOnly = value;
        this.OnPropertyChanged(nameof(this.IsReadOnly));
      }
    }

    public StatePointType StatePointType
    {
      get => this.statePointType;
      set
      {
        if (this.statePointType == value)
        {
          return;
        }

        this.statePointType = value;
        this.OnPropertyChanged(nameof(this.StatePointType));
      }
    }

    public bool Value
    {
      get => this.value;
      set
      {
        if (this.value == value)
        {
          return;
        }

        this.value = value;
        this.OnPropertyChanged(nameof(this.Value));
      }
    }

    public bool IsTransitioning
    {
      get => this.isTransitioning;
      set
      {
        if (isTransitioning == value)
        {
          return;
        }

        isTransitioning = value;
        this.OnPropertyChanged(nameof(this.IsTransitioning));
      }
    }

    #endregion

    #region Public Methods and Operators

    public override string ToString()
    {
      return $"StatePoint {this.Key} ('{this.DisplayName}') is readonly {this.IsReadOnly} => value {this.Value}";
    }

    /// <summary>
    /// Raises IsReadOnly while Value is written, then restores the previous flag, so observers of
    /// the Value change see the point as read-only; starting from false with a different value,
    /// this raises three notifications: IsReadOnly true, then Value, then IsReadOnly false.
    /// </summary>
    public void Update(bool value)
    {
      bool wasReadOnly = IsReadOnly;
      IsReadOnly = true;
      Value = value;
      IsReadOnly = wasReadOnly;
    }

    #endregion

    #region Methods

    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      // PropertyChanged is read once, so a null check and invoke use the same delegate.
      this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion
  }
}
