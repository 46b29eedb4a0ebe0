namespace Tallavel.Access.VideoPlugin
{
    using Ninject.Modules;

    /// <summary>
    /// Loaded by the programs' extension scan of the Tallavel assemblies. One factory for the
    /// whole program, because it keeps the decoders.
    /// </summary>
    public class VideoPluginModule : NinjectModule
    {
        public override void Load()
        {
            Bind<IDecoderFactory>().To<DecoderFactory>().InSingletonScope();
        }
    }
}
