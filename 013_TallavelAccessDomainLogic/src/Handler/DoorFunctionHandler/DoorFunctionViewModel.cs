/*
 * Wraps one DoormaticStatePoint as a bindable view model, copying its address, label, permission,
 * value and entity type into properties that raise change notifications.
 * Update(DoormaticStatePoint) swaps in a freshly retrieved point, and Update(bool) applies a
 * pushed value and clears the transitioning flag the handler sets while a switch is pending.
 */
using Tallavel.Access.DomainLogic.ComponentModel;
using Tallavel.Access.DomainLogic.Handler.AutomationHandler;
using Tallavel.Access.DomainLogic.Handler.VCardHandler;
using Tallavel.Access.WebSocketModule.Services.DoormaticService;
using System;

namespace Tallavel.Access.DomainLogic.Handler.DoorFunctionHandler
{
  public sealed class DoorFunctionViewModel : PropertyChangedImplementation, IFavoriteViewModel
  {
    public DoorFunctionViewModel( DoormaticStatePoint wrappedStatePoint )
    {
      this.favoriteType_ = FavoriteType.DoorFunctions;
      this.WrappedStatePoint = wrappedStatePoint;
      this.key_ = wrappedStatePoint.Address;
      this.displayName_ = wrappedStatePoint.Label;
      // Both ReadOnlyValue and ReadWriteValidateValue permissions count as read-only here, the
      // same test Update(DoormaticStatePoint) uses.
      this.isReadOnly_ = wrappedStatePoint.Permission == Access.WebSocketModule.Services.Common.ClientPermission.ReadOnlyValue ||
                         wrappedStatePoint.Permission == Access.WebSocketModule.Services.Common.ClientPermission.ReadWriteValidateValue;
      this.value_ = wrappedStatePoint.Value;
      this.entityType_ = (VCardViewModelType)WrappedStatePoint.EntityType;
    }

    public FavoriteType FavoriteType
    {
      get => this.favoriteType_;
      set => this.SetProperty( ref this.favoriteType_, value, nameof( FavoriteType ) );
    }

    public string Key
    {
      get => this.key_;
      set => this.SetProperty( ref this.key_, value, nameof( Key ) );
    }

    public bool IsFavorite
    {
      get => this.isFavorite_;
      set => this.SetProperty( ref this.isFavorite_, value, nameof( IsFavorite ) );
    }

    public string DisplayName
    {
      get => this.displayName_;
      set => this.SetProperty( ref this.displayName_, value, nameof( DisplayName ) );
    }

    public bool IsReadOnly
    {
      // A writable point also reads as read-only while a switch is pending, so it cannot be
      // switched again until the flag is cleared.
      get => this.isReadOnly_ || this.IsTransitioning;
      set => this.SetProperty( ref this.isReadOnly_, value, nameof( IsReadOnly ) );
    }
    public bool Value
    {
      get => this.value_;
      // The callback also writes the new value into WrappedStatePoint, keeping it in step with the
      // view model.
      set => this.SetProperty( ref this.value_, value, nameof( Value ), ()
        => { this.WrappedStatePoint.Value = value; } );
    }

    public bool IsTransitioning
    {
      get => this.isTransitioning_;
      // No name is passed for this property; the callback instead raises a change for IsReadOnly,
      // whose getter depends on this flag.
      set => this.SetProperty( ref this.isTransitioning_, value, null, ()
      => { this.OnPropertyChanged( nameof( IsReadOnly ) ); } );
    }

    public VCardViewModelType EntityType
    {
      get => this.entityType_;
      set => this.SetProperty( ref this.entityType_, value, nameof( EntityType ) );
    }

    internal DoormaticStatePoint WrappedStatePoint { get; set; }

    internal void Update( DoormaticStatePoint ioStatePoint )
    {
      WrappedStatePoint = ioStatePoint;

      if ( !object.Equals( ioStatePoint.Label, DisplayName ) )
        this.DisplayName = ioStatePoint.Label;

      this.IsReadOnly = ioStatePoint.Permission == WebSocketModule.Services.Common.ClientPermission.ReadOnlyValue ||
                        ioStatePoint.Permission == WebSocketModule.Services.Common.ClientPermission.ReadWriteValidateValue;

      this.Value = ioStatePoint.Value;
    }

    /// <summary>
    /// For a new value the flag is set around the change, so IsReadOnly is re-raised; an equal
    /// value only re-raises Value. Either way the method ends with IsTransitioning false.
    /// </summary>
    internal void Update( bool value )
    {
      if ( value != this.value_ )
      {
        this.IsTransitioning = true;
        this.Value = value;
      }
      else
      {
        this.OnPropertyChanged( nameof( Value ) );
      }

      this.IsTransitioning = false;
    }

    private FavoriteType favoriteType_;
    private VCardViewModelType entityType_;
    private string key_;
    private string displayName_;
    private bool isFavorite_;
    private bool isTransitioning_;
    private bool isReadOnly_;
    private bool value_;
  }
}
