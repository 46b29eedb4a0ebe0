using AutoMapper;
using Ninject;
using Ninject.Activation;
using Ninject.Modules;
using System.Linq;

namespace ValteTo
{
    public class AutoMapperModule : NinjectModule
    {
        public override void Load()
        {
            MapperConfiguration mapperConfiguration = CreateConfiguration();

            Bind<MapperConfiguration>().ToConstant(mapperConfiguration).InSingletonScope();

            // One shared configuration, but a new Mapper per request; the service constructor
            // resolves resolvers and converters through the kernel so they can take injected
            // dependencies.
            Bind<IMapper>().ToMethod(ctx => new Mapper(
                mapperConfiguration,
                t => ctx.Kernel.Get(t)));
        }

        private MapperConfiguration CreateConfiguration()
        {
            // An assembly of maps that this assembly does not reference, or whose name lacks the
            // "Tallavel." prefix, is never scanned.
            return new MapperConfiguration(cfg =>
            {
                // maps are spread out over different assemblies.
                // Those assemblies must be explicitly added.
                cfg.AddMaps(GetType().Assembly.GetReferencedAssemblies().Where(asm => asm.Name.StartsWith("Tallavel.", System.StringComparison.CurrentCultureIgnoreCase)).Select(asm => asm.Name).ToArray());
            });
        }
    }
}
