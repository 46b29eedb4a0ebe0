/*
 * Configures AutoMapper maps from ContactViewModel and RedirectionViewModel onto the same types,
 * so one instance's values can be copied onto another of its kind.
 */
using AutoMapper;

using Tallavel.Access.BusinessLogic.ContactHandling;
using Tallavel.Access.BusinessLogic.RedirectionHandling;

namespace Tallavel.Access.Commons
{
    public class AutoMapperCommonProfile : Profile
    {
        public AutoMapperCommonProfile()
        {
            ConfigureMappings();
        }

        public override string ProfileName => "AutoMapperCommonProfile";

        private void ConfigureMappings()
        {
            // IsFavorite and IsDndActive are ignored, so a mapped-onto contact keeps its own
            // values for these two properties.
            CreateMap<ContactViewModel, ContactViewModel>()
                .ForMember(c => c.IsFavorite, m => m.Ignore())
                .ForMember(c => c.IsDndActive, m => m.Ignore());

            CreateMap<RedirectionViewModel, RedirectionViewModel>();
        }
    }
}
