namespace Tallavel.Access.ControlLibrary.Other
{
    /// <summary>Layout mode of a client window: the default layout, the normal or the extended one.</summary>
    public enum ClientMode
    {
        Default,
        Normal,
        Extended
    }
}
