/*
 * Wraps a RingToneMapping for data binding, writing jingle and call number changes straight to the
 * wrapped mapping and raising PropertyChanged for them. An optional contact view and selected
 * vCard let the user take the call number from a contact, and IsPlaying tracks the preview state.
 */
using System.ComponentModel;
using Tallavel.Access.DomainLogic.ComponentModel;
using Tallavel.Access.DomainLogic.Handler.VCardHandler;

namespace Tallavel.Access.DomainLogic.Handler.AudioReplayHandler
{
    public class SystemRingToneMappingViewModel : PropertyChangedImplementation
    {
        private bool isPlaying_;
        private VCardViewModel selectedCardViewModel_;
        
        /// <summary>
        /// Used when no contact selection is needed; ContactSourceView stays null.
        /// </summary>
        public SystemRingToneMappingViewModel(RingToneMapping ringToneMapping)
        {
            RingToneMapping = ringToneMapping;
            ContactSourceView = null;
            selectedCardViewModel_ = null;
        }

        public SystemRingToneMappingViewModel(RingToneMapping ringToneMapping, ICollectionView collectionView, VCardViewModel vCardViewModel)
        {
            RingToneMapping = ringToneMapping;
            ContactSourceView = collectionView;
            selectedCardViewModel_ = vCardViewModel;
        }
        
        public RingToneTypeMapping TypeMapping => RingToneMapping.TypeMapping;

        public string JingleName
        {
            get => RingToneMapping.JingleName;
            set
            {
                RingToneMapping.JingleName = value;
                // The change event is raised on every set, even when the name is unchanged.
                OnPropertyChanged(nameof(JingleName));
            }
        }

        public VCardViewModel SelectedVCard
        {
            get => selectedCardViewModel_;
            set
            {
                // A null selection is ignored, so clearing the list selection keeps the previous
                // contact and call number.
                if (value is null)
                    return;

                selectedCardViewModel_ = value;
                // Setting CallNumber updates the mapping and raises its own notification before
                // the one for SelectedVCard.
                CallNumber = value.CallNumber;
                OnPropertyChanged(nameof(SelectedVCard));
            }
        }
        
        public string CallNumber
        { 
            get => RingToneMapping.CallNumber;
            set
            {
                // An equal number skips both the write and the event, as SetProperty does for the
                // other properties.
                if (Equals(RingToneMapping.CallNumber, value))
                    return;
                
                RingToneMapping.CallNumber = value;
                OnPropertyChanged(nameof(CallNumber));
            }
        }

        public bool IsPlaying
        {
            get => isPlaying_;
            set => SetProperty(ref isPlaying_, value);
        }

        public RingToneMapping RingToneMapping { get; }
        public ICollectionView ContactSourceView { get; }
    }
}
