namespace Tallavel.Access.Concierge;

using AutoMapper;
using System;
using System.Linq;
using System.Reflection;
using Ninject;
using Ninject.Modules;
using Ninject.Syntax;

public class AutoMapperModule : NinjectModule
{
    public override void Load()
    {
        var mapperConfiguration = this.CreateConfiguration();

        this.Bind<MapperConfiguration>().ToConstant(mapperConfiguration).InSingletonScope();
        // Each resolution creates a new Mapper over the single shared configuration. Services that
        // mappings need are resolved from the kernel.
        this.Bind<IMapper>().ToMethod(ctx => new AutoMapper.Mapper(mapperConfiguration, type => ctx.Kernel.Get(type)));
    }

    private MapperConfiguration CreateConfiguration()
    {
        return new MapperConfiguration(cfg =>
        {
            // Profiles are scanned only in referenced assemblies named "Tallavel.*". An assembly
            // this one does not reference contributes no maps.
            var modules = this.GetType().Assembly.GetReferencedAssemblies()
                .Where(asm => asm.Name.StartsWith("Tallavel.", StringComparison.CurrentCultureIgnoreCase))
                .Select(asm => asm.Name)
                .ToArray();

            // Register all profile assemblies
            cfg.AddMaps(modules);
        });
    }
}
