namespace Tallavel.Access.ControlLibrary.Other
{
    /// <summary>
    /// The view a client window shows: the full main window or the small widget of the client, the home and
    /// control views of the widget, and the phone/native views (native maximised, full content, large storey
    /// calls) of the softphone.
    /// </summary>
    public enum ClientView
    {
        MainWindow,
        Widget,
        Home,
        Control,
        Phone,
        Native,
        NativeMax,
        StoreyLarge,
        FullContent
    }
}
