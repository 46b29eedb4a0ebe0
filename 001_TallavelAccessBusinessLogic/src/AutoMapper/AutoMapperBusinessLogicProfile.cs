/*
 * Registers the AutoMapper conversions between the data and SIP plugin entities and the
 * business-logic view models, so the rest of the layer can convert objects without copying fields
 * by hand. The constructor calls ConfigureMappings, which declares every map in turn. Members
 * named the same on both sides map by convention; the explicit rules rename members, derive flags
 * from permissions, statuses or values, skip members the caller fills in, or pick a constructor.
 * Many maps also get a ReverseMap, and three enum pairs go through dedicated type converters.
 */
using System;
using AutoMapper;
using Tallavel.Access.BusinessLogic.CallHandling;
using Tallavel.Access.BusinessLogic.ConfigurationHandling.SettingsFiles;
using Tallavel.Access.BusinessLogic.ContactHandling;
using Tallavel.Access.BusinessLogic.DoNotDisturbHandling;
using Tallavel.Access.BusinessLogic.DoormaticHandling;
using Tallavel.Access.BusinessLogic.StatePointHandling;
using Tallavel.Access.DataPlugin.Entities.Record;
using Tallavel.Access.DataPlugin.Entities.StatePoint;
using Tallavel.Access.SipPlugin.Entities.PhoneService;
using Tallavel.Access.VideoPlugin.Controls;
using Tallavel.Access.BusinessLogic.VideoHandling;
using Tallavel.Access.DataPlugin.Entities.Video;
using Tallavel.Access.BusinessLogic.RedirectionHandling;
using Tallavel.Access.BusinessLogic.JournalHandling;
using Permission = Tallavel.Access.DataPlugin.Entities.ServerPermission;
using StatePointType = Tallavel.Access.DataPlugin.Entities.StatePoint.StatePointType;

namespace Tallavel.Access.BusinessLogic.AutoMapper
{
    /// <summary>
    /// Provides mapping convention for auto mapper
    /// </summary>
    public class AutoMapperBusinessLogicProfile : Profile
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public AutoMapperBusinessLogicProfile()
        {
            // All maps must be declared here in the constructor, because AutoMapper reads a
            // profile's maps only when the profile is added to a configuration.
            this.ConfigureMappings();
        }

        /// <summary>
        /// This profile name
        /// </summary>
        public override string ProfileName => "AutoMapperBusinessLogicProfile";

        /// <summary>
        /// Configures all mappings based on the naming conventions
        /// </summary>
        private void ConfigureMappings()
        {
            // Same-type maps let a settings object be copied member by member, either into a new
            // instance or onto an existing one.
            CreateMap<ApplicationSettings, ApplicationSettings>();

            CreateMap<ApplicationSettings, ApplicationSettings>();

            CreateMap<VideoSettings, VideoSettings>();

            // Contact maps run in both directions; the ForMember calls after ReverseMap target
            // ContactDto, so IsFavorite and Comment are never filled when a view model is mapped
            // back to a DTO.
            CreateMap<ContactDto, ContactViewModel>()
                .ForMember(c => c.SystemId, m =>
                {
                    m.MapFrom(s => s.SystemId);
                })
                .ReverseMap()
                .ForMember(c => c.IsFavorite, m =>
                {
                    m.Ignore();
                })
                .ForMember(c => c.Comment, m =>
                {
                    m.Ignore();
                });

            // A call view model is built through its (AccountId, SessionId) constructor. The
            // ignored members come out of this map unset and must be filled in elsewhere, and
            // CallState is taken from State. The reverse direction builds a SipCall from the view
            // model's SystemId and CallSessionId.
            CreateMap<SipCall, CallViewModel>()
                .ForMember(c => c.CallId, m =>
                {
                    m.Ignore();
                })
                .ForMember(c => c.CallType, m =>
                {
                    m.Ignore();
                })
                .ForMember(c => c.DisplayName, m =>
                {
                    m.Ignore();
                })
                .ForMember(c => c.Contact, m =>
                {
                    m.Ignore();
                })
                .ForMember(c => c.ImageControl, m =>
                {
                    m.Ignore();
                })
                .ForMember(c => c.CallState, m =>
                {
                    m.MapFrom(s => s.State);
                }).ConstructUsing(x => new CallViewModel(x.AccountId, x.SessionId))
                .ReverseMap()
                .ConstructUsing(x => new SipCall(x.SystemId, x.CallSessionId));

            // IsReadOnly is true for every permission other than ReadWrite. Because ReverseMap
            // returns the reverse map, statePointDto holds the view-model-to-DTO direction.
            var statePointDto = this.CreateMap<StatePointDto<bool>, StatePointViewModel>()
                .ForMember(c => c.IsFavorite, m =>
                {
                    m.Ignore();
                })
                .ForMember(c => c.DisplayName, m =>
                {
                    m.MapFrom(s => s.Label);
                })
                .ForMember(c => c.SystemId, m =>
                {
                    m.MapFrom(s => s.SystemId);
                })
                .ForMember(c => c.IsReadOnly, m =>
                {
                    m.MapFrom(s => s.Permission != Permission.ReadWrite);
                })
                .ReverseMap();

            // This rule applies to the reverse direction: a StatePointDto produced from a
            // StatePointViewModel always gets StatePointType.Default, whatever the view model
            // holds.
            statePointDto.ForMember(c => c.StatePointType, m =>
                {
                    m.MapFrom(src => StatePointType.Default);
                });

            // Do-not-disturb points share the label, id and read-only rules of the other
            // state-point maps, but no StatePointType rule is given for their reverse direction.
            this.CreateMap<StatePointDto<bool>, DoNotDisturbViewModel>()
                .ForMember(c => c.DisplayName, m =>
                {
                    m.MapFrom(s => s.Label);
                })
                .ForMember(c => c.SystemId, m =>
                {
                    m.MapFrom(s => s.SystemId);
                })
                .ForMember(c => c.IsReadOnly, m =>
                {
                    m.MapFrom(s => s.Permission != Permission.ReadWrite);
                })
                .ReverseMap();

            // Only the forward direction is kept here, so that a constructor can be attached
            // before the map is reversed.
            var dormaticDto = this.CreateMap<StatePointDto<bool>, DoormaticViewModel>()
                .ForMember(c => c.IsFavorite, m =>
                {
                    m.Ignore();
                })
                .ForMember(c => c.ContactType, m =>
                {
                    m.Ignore();
                })
                .ForMember(c => c.DisplayName, m =>
                {
                    m.MapFrom(s => s.Label);
                })
                .ForMember(c => c.SystemId, m =>
                {
                    m.MapFrom(s => s.SystemId);
                })
                .ForMember(c => c.IsReadOnly, m =>
                {
                    m.MapFrom(s => s.Permission != Permission.ReadWrite);
                });

            // Doormatic view models are created through their (SystemId, Address) constructor. The
            // reverse map returned here is then stored.
            var dormaticReverseDto = dormaticDto.ConstructUsing(x => new DoormaticViewModel(x.SystemId, x.Address)).ReverseMap();

            // Any DTO mapped back from a DoormaticViewModel is marked as StatePointType.Doormatic.
            dormaticReverseDto.ForMember(c => c.StatePointType, m =>
                {
                    m.MapFrom(src => StatePointType.Doormatic);
                });

            // Redirection points carry a string value. IsActive is true only when that value is
            // non-empty, so a null or "" target gives an inactive redirection.
            var redirectionDto = this.CreateMap<StatePointDto<string>, RedirectionViewModel>()
                .ForMember(c => c.SystemId, m =>
                {
                    m.MapFrom(s => s.SystemId);
                })
                .ForMember(c => c.IsReadOnly, m =>
                {
                    m.MapFrom(s => s.Permission != Permission.ReadWrite);
                })
                .ForMember(c => c.IsActive, m =>
                {
                    m.MapFrom(s => !string.IsNullOrEmpty(s.Value));
                })
                .ReverseMap();

            // This rule targets the reverse map: DTOs built from a RedirectionViewModel get
            // StatePointType.Redirection.
            redirectionDto.ForMember(c => c.StatePointType, m =>
                {
                    m.MapFrom(src => StatePointType.Redirection);
                });

            // Camera view-model state such as IsFavorite, IsScanned, SortIndex, ScanIndex and
            // Status is ignored, so this map never sets it.
            this.CreateMap<CameraDto, CameraViewModel>()
                .ForMember(c => c.IsFavorite, m =>
                {
                    m.Ignore();
                })
                .ForMember(c => c.IsScanned, m =>
                {
                    m.Ignore();
                })
                .ForMember(c => c.SortIndex, m =>
                {
                    m.Ignore();
                })
                .ForMember(c => c.ScanIndex, m =>
                {
                    m.Ignore();
                })
                .ForMember(c => c.Status, m =>
                {
                    m.Ignore();
                })
                .ForMember(c => c.SystemId, m =>
                {
                    m.MapFrom(s => s.SystemId);
                })
                .ForMember(c => c.Address, m =>
                {
                    // The full camera Id becomes Address, and Entity is derived from the same Id
                    // in the next rule.
                    m.MapFrom(s => s.Id);
                })
                .ForMember(c => c.Entity, m =>
                {
                    // Entity is the second '/'-separated segment of the Id. For example, "a/b/c"
                    // gives "b". An Id with no '/' has only one segment, so the index is out of
                    // range and the mapping fails.
                    m.MapFrom(s => s.Id.Split('/')[1]);
                })
                .ForMember(c => c.DisplayName, m =>
                {
                    m.MapFrom(s => s.Name);
                })
                .ReverseMap();

            // The enum conversion is left entirely to AccessCallTypeTypeConverter and applies
            // wherever this type pair is mapped.
            this.CreateMap<ServerContactType, SipPlugin.Entities.PhoneService.AccessCallType>()
                .ConvertUsing<AccessCallTypeTypeConverter>();

            // Call-field statuses become call states only through AccessCallStateTypeConverter.
            this.CreateMap<CallFieldStatus, AccessCallState>()
                .ConvertUsing<AccessCallStateTypeConverter>();

            // This self-map copies one call view model onto another. When the target is an
            // existing instance, its IsHidden and ImageControl keep their current values because
            // they are ignored.
            this.CreateMap<CallViewModel, CallViewModel>()
                .ForMember(c => c.IsHidden, m =>
                {
                    m.Ignore();
                })
                .ForMember(c => c.ImageControl, m =>
                {
                    m.Ignore();
                });

            // Call-field items produce call view models through the (SystemId, RemoteEntityId)
            // constructor. The remaining rules map the differently named remote and door address
            // members onto the view model's names.
            this.CreateMap<CallFieldItem, CallViewModel>()
                .ForMember(c => c.IsIncoming, m =>
                {
                    m.MapFrom(s => s.Incoming);
                })
                .ForMember(c => c.CallNumber, m =>
                {
                    m.MapFrom(s => s.RemotePhoneNumber);
                })
                .ForMember(c => c.DisplayName, m =>
                {
                    m.MapFrom(s => s.RemoteName);
                })
                .ForMember(c => c.DoorLightAddress, m =>
                {
                    m.MapFrom(s => s.AddressLight);
                })
                .ForMember(c => c.DoorOpenerAddress, m =>
                {
                    m.MapFrom(s => s.AddressOpener);
                })
                .ForMember(c => c.SystemId, m =>
                {
                    m.MapFrom(s => s.SystemId);
                })
                .ForMember(c => c.CallFieldEntity, m =>
                {
                    m.MapFrom(s => s.RemoteEntityId);
                })
                .ForMember(c => c.CallState, m =>
                {
                    m.MapFrom(s => s.Status);
                })
                .ForMember(c => c.IsStoreycall, m =>
                {
                    // Only CallFieldType.StoreyCall marks a storey call; every other call type gives
                    // false.
                    m.MapFrom(s => s.CallType == CallFieldType.StoreyCall);
                })

                .ConstructUsing(x => new CallViewModel(x.SystemId, x.RemoteEntityId));

            // Server contact types are converted to the business-logic ContactType by
            // ContactTypeTypeConverter alone.
            this.CreateMap<ServerContactType, ContactType>()
                .ConvertUsing<ContactTypeTypeConverter>();

            // Call detail records map one way only, with no ReverseMap.
            this.CreateMap<CallDetailRecordDto, CallJournalEntryViewModel>()
                .ForMember(c => c.Id, m =>
                {
                    m.MapFrom(s => s.Id);
                })
                .ForMember(c => c.CallNumber, m =>
                {
                    m.MapFrom(s => s.CallNumber);
                })
                .ForMember(c => c.DisplayName, m =>
                {
                    m.MapFrom(s => s.DisplayName);
                })
                .ForMember(c => c.ContactType, m =>
                {
                    m.MapFrom(s => s.ContactType);
                })
                .ForMember(c => c.IsIncoming, m =>
                {
                    // Only MissedCall and ReceivedCall count as incoming. OutgoingCall therefore
                    // gives false, and any other status also gives false.
                    m.MapFrom(s => s.Status == JournalEventType.MissedCall || s.Status == JournalEventType.ReceivedCall);
                })
                .ForMember(c => c.IsSuccess, m =>
                {
                    // IsSuccess is true for OutgoingCall and ReceivedCall. So a missed call is
                    // incoming but unsuccessful, a received call is both, and an outgoing call is
                    // successful but not incoming.
                    m.MapFrom(s => s.Status == JournalEventType.OutgoingCall || s.Status == JournalEventType.ReceivedCall);
                })
                .ForMember(c => c.Length, m =>
                {
                    m.MapFrom(s => s.Length);
                })
                .ForMember(c => c.TimeStamp, m =>
                {
                    // The stored time is converted to local time as it is mapped for display.
                    m.MapFrom(s => s.Time.ToLocalTime());
                });

            // Voicemail records map one way only, using the same member rules as call records but
            // without the incoming and success flags.
            this.CreateMap<VoicemailRecordDto, VoicemailJournalEntryViewModel>()
                .ForMember(c => c.Id, m =>
                {
                    m.MapFrom(s => s.Id);
                })
                .ForMember(c => c.CallNumber, m =>
                {
                    m.MapFrom(s => s.CallNumber);
                })
                .ForMember(c => c.DisplayName, m =>
                {
                    m.MapFrom(s => s.DisplayName);
                })
                .ForMember(c => c.ContactType, m =>
                {
                    m.MapFrom(s => s.ContactType);
                })
                .ForMember(c => c.Length, m =>
                {
                    m.MapFrom(s => s.Length);
                })
                .ForMember(c => c.TimeStamp, m =>
                {
                    // As with call records, the voicemail timestamp is shown in local time.
                    m.MapFrom(s => s.Time.ToLocalTime());
                });

            // Snapshot records map in both directions. Guid, CameraName and CameraId are renamed
            // from Id, RemoteName and RemoteEntityId.
            this.CreateMap<GrabPicRecordDto, SnapshotViewModel>()
                .ForMember(c => c.Guid, m =>
                {
                    m.MapFrom(s => s.Id);
                })
                .ForMember(c => c.CameraName, m =>
                {
                    m.MapFrom(s => s.RemoteName);
                })
                .ForMember(c => c.Time, m =>
                {
                    // The snapshot time is converted to local time on the way to the view model.
                    m.MapFrom(s => s.Time.ToLocalTime());
                })
                .ForMember(c => c.CameraId, m =>
                {
                    m.MapFrom(s => s.RemoteEntityId);
                })
                .ReverseMap();
        }
    }
}
