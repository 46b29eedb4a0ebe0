/*
 * Presents a web-socket service vCard as a bindable view model for favorites and directory lists.
 * Text, type, status and capability properties read through to the wrapped vCard, while favorite,
 * redirection, do-not-disturb, user-card and image state live in fields of their own. The
 * constructors fix EntityId and compute CleanPhoneNumber. The Update overloads swap the wrapper or
 * its status, then raise change notifications for each property whose source was replaced.
 */
using Tallavel.Access.DomainLogic.ComponentModel;
using Tallavel.Access.DomainLogic.Miscellaneous;
using System.Collections.Generic;
using VCardWrapper =
    Tallavel.Access.WebSocketModule.Services.VCardService.VCard;
using VCardTypeWrapper =
    Tallavel.Access.WebSocketModule.Services.VCardService.VCardType;
using VCardStatusWrapper =
    Tallavel.Access.WebSocketModule.Services.VCardService.VCardStatus;
using System;

namespace Tallavel.Access.DomainLogic.Handler.VCardHandler
{
    public sealed class VCardViewModel : PropertyChangedImplementation, IFavoriteViewModel
    {
        private VCardWrapper wrappedVCard_;
        private bool isFavorite_;
        private bool isRedirected_;
        private bool isDoNotDisturbed_;
        private bool isUserVCard_;
        /// <summary>
        /// Starts as the shared empty array instance, which HasAddOns compares against by
        /// reference.
        /// </summary>
        private IReadOnlyCollection<byte> customImage_ = Array.Empty<byte>();

        public VCardViewModel(VCardWrapper wrappedVCard)
        {
            wrappedVCard_ = wrappedVCard;
            // Light cards are identified by their call number; every other type by the part of
            // Address that GetStringBetweenCharacters takes between '/' characters.
            if (wrappedVCard.Type == VCardTypeWrapper.Light)
            {
                EntityId = wrappedVCard.CallNumber;
            }
            else
            {
                EntityId = wrappedVCard.Address.GetStringBetweenCharacters('/', '/');
            }

            // Computed here and in the first two Update overloads only; setting CallNumber later
            // leaves CleanPhoneNumber as it was.
            CleanPhoneNumber = CallNumber.ToCleanPhoneNumber();
        }

        /// <summary>
        /// Wraps a new VCardWrapper built from the source's wrapper, and takes over its EntityId,
        /// favorite, redirection, do-not-disturb and image state through the setters, so
        /// SetProperty runs for each; IsUserVCard keeps its default false.
        /// </summary>
        public VCardViewModel(VCardViewModel viewModel)
        {
            wrappedVCard_ = new VCardWrapper(viewModel.WrappedVCard);
            EntityId = viewModel.EntityId;
            IsFavorite = viewModel.IsFavorite;
            IsRedirected = viewModel.IsRedirected;
            IsDoNotDisturbed = viewModel.IsDoNotDisturbed;
            CustomImage = viewModel.CustomImage;
            CleanPhoneNumber = viewModel.CallNumber.ToCleanPhoneNumber();
        }

        /// <summary>
        /// Read live from the wrapper, so it follows Update, whereas EntityId is get-only and keeps
        /// the value set by the constructor.
        /// </summary>
        public string Key => wrappedVCard_.Address;
        public string EntityId { get; }

        public string DisplayName
        {
            get => wrappedVCard_.DisplayName;
            set
            {
                wrappedVCard_.DisplayName = value;
                OnPropertyChanged(nameof(DisplayName));
            }
        }

        public string CallNumber
        {
            get => wrappedVCard_.CallNumber;
            set
            {
                wrappedVCard_.CallNumber = value;
                OnPropertyChanged(nameof(CallNumber));
            }
        }
        public string CleanPhoneNumber { get; set; }

        public string Comment
        {
            get => wrappedVCard_.Comment;
            set
            {
                wrappedVCard_.Comment = value;
                OnPropertyChanged(nameof(Comment));
            }
        }

        public string RedirectionAddress => wrappedVCard_.Capabilities.RedirectionAddress;
        public string LightAddress => wrappedVCard_.Capabilities.LightAddress;
        public string OpenerAddress => wrappedVCard_.Capabilities.OpenerAddress;
        public string AltOpenerAddress => wrappedVCard_.Capabilities.Opener2Address;
        public bool CanPortersDesk => wrappedVCard_.Capabilities.IsPortersDeskVideoSupported;

        public string CameraEntityId => wrappedVCard_.Capabilities.CameraId;

        public bool IsFavorite
        {
            get => isFavorite_;
            set => SetProperty(ref isFavorite_, value);
        }
        /// <summary>
        /// Always false for vCard favorites.
        /// </summary>
        public bool IsReadOnly => false;

        public bool IsRedirected
        {
            get => isRedirected_;
            set => SetProperty(ref isRedirected_, value);
        }

        public bool IsDoNotDisturbed
        {
            get => isDoNotDisturbed_;
            set
            {
                SetProperty(ref isDoNotDisturbed_, value);
            }
        }
        public bool IsUserVCard
        {
            get => isUserVCard_;
            set => SetProperty(ref isUserVCard_, value);
        }

        public FavoriteType FavoriteType => FavoriteType.VCard;
        public bool IsAsht => EntityType == VCardViewModelType.Client;
        public bool IsDoor => EntityType == VCardViewModelType.Door;

        /// <summary>
        /// A plain numeric cast, so the wrapper's type values must line up with
        /// VCardViewModelType's.
        /// </summary>
        public VCardViewModelType EntityType => (VCardViewModelType)wrappedVCard_.Type;

        /// <summary>
        /// Groups entity types for sorting: Door, Extern, Concierge and Group keep their own value,
        /// while Client and any other type sort as Intern.
        /// </summary>
        public VCardViewModelType SortEntityType
        {
            get
            {
                switch (EntityType)
                {
                    case VCardViewModelType.Door:
                        return VCardViewModelType.Door;
                    case VCardViewModelType.Extern:
                        return VCardViewModelType.Extern;
                    case VCardViewModelType.Concierge:
                        return VCardViewModelType.Concierge;
                    case VCardViewModelType.Group:
                        return VCardViewModelType.Group;
                    default:
                        return VCardViewModelType.Intern;
                }
            }
        }

        public VCardViewModelStatus VCardStatus => (VCardViewModelStatus)wrappedVCard_.Status;

        public IReadOnlyCollection<byte> CustomImage
        {
            get => customImage_;
            set
            {
                SetProperty(ref customImage_, value);
            }
        }

        /// <summary>
        /// True when the card is a favorite, or when CustomImage is non-null and is not the shared
        /// empty array instance; the test is by reference, not by length.
        /// </summary>
        public bool HasAddOns => IsFavorite || (CustomImage != null && CustomImage != Array.Empty<byte>());

        internal VCardWrapper WrappedVCard
        {
            get => wrappedVCard_;
            set => SetProperty(ref wrappedVCard_, value);
        }

        public override string ToString() => $"[VCardViewModel: '{Key}', '{DisplayName}', '{CallNumber}', '{EntityType}']";

        public void Update(VCardViewModel update)
        {
            // Takes the other view model's wrapper object itself, so both view models now share
            // it.
            wrappedVCard_ = update.WrappedVCard;

            OnWrappedVCardChanged();

            // Fields are written directly rather than through the setters, so no event fires per
            // field; the four notifications below are raised afterwards. EntityId and IsUserVCard
            // keep their current values.
            isFavorite_ = update.IsFavorite;
            customImage_ = update.CustomImage;
            isRedirected_ = update.IsRedirected;
            isDoNotDisturbed_ = update.IsDoNotDisturbed;

            OnPropertyChanged(nameof(IsFavorite));
            OnPropertyChanged(nameof(IsRedirected));
            OnPropertyChanged(nameof(IsDoNotDisturbed));
            OnPropertyChanged(nameof(CustomImage));

            CleanPhoneNumber = CallNumber.ToCleanPhoneNumber();
        }

        internal void Update(VCardWrapper update)
        {
            // Do-not-disturb is derived from the new card's Busy status, while favorite,
            // redirection and image state stay as they were.
            wrappedVCard_ = update;

            OnWrappedVCardChanged();

            isDoNotDisturbed_ = update.Status == VCardStatusWrapper.Busy;

            OnPropertyChanged(nameof(IsDoNotDisturbed));

            CleanPhoneNumber = CallNumber.ToCleanPhoneNumber();
        }

        /// <summary>
        /// Raises every property read from the wrapped vCard, after the wrapper was swapped.
        /// </summary>
        private void OnWrappedVCardChanged()
        {
            // IsFavorite, IsRedirected, IsDoNotDisturbed, IsUserVCard and CustomImage are left out
            // because they live in fields of their own, not in the wrapper.
            OnPropertyChanged(nameof(DisplayName));
            OnPropertyChanged(nameof(CallNumber));
            OnPropertyChanged(nameof(Comment));
            OnPropertyChanged(nameof(EntityType));
            OnPropertyChanged(nameof(VCardStatus));

            OnPropertyChanged(nameof(Key));
            OnPropertyChanged(nameof(IsAsht));
            OnPropertyChanged(nameof(IsDoor));
            OnPropertyChanged(nameof(SortEntityType));
            OnPropertyChanged(nameof(RedirectionAddress));
            OnPropertyChanged(nameof(LightAddress));
            OnPropertyChanged(nameof(OpenerAddress));
            OnPropertyChanged(nameof(AltOpenerAddress));
            OnPropertyChanged(nameof(CanPortersDesk));
            OnPropertyChanged(nameof(CameraEntityId));
        }

        /// <summary>
        /// Changes the status on the current wrapper object in place and notifies only VCardStatus;
        /// IsDoNotDisturbed is not recomputed here, unlike the Update that takes a whole wrapper.
        /// </summary>
        internal void Update(VCardStatusWrapper status)
        {
            WrappedVCard.Status = status;
            OnPropertyChanged(nameof(VCardStatus));
        }
    }
}
