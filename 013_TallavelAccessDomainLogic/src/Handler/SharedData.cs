using Tallavel.Access.DomainLogic.Handler.SessionHandler;
using Tallavel.Access.DomainLogic.Handler.SettingsHandler.Settings;

namespace Tallavel.Access.DomainLogic.Handler;

/// <summary>
/// Bound as a singleton, so all handlers read and replace the same settings objects.
/// </summary>
public class SharedData
{
    public SessionState SessionState { get; set; }

    /// <summary>
    /// Each settings object starts as a default instance, so none is null until replaced. Only this
    /// assembly can replace them.
    /// </summary>
    public ApplicationSettings ApplicationSettings { get; internal set; } = new();

    /// <summary>
    /// Gets or sets the user specific settings.
    /// </summary>
    public AscSettings AscSettings { get; internal set; } = new();

    /// <summary>
    /// Gets or sets the physical keys configuration setting.
    /// </summary>
    public AshtSettings AshtSettings { get; internal set; } = new();

    public AudioSettings AudioSettings { get; internal set; } = new();

    /// <summary>
    /// Gets or sets the telephony setting.
    /// </summary>
    public TelephonySettings TelephonySettings { get; internal set; } = new();

    /// <summary>
    /// Gets or sets the user setting.
    /// </summary>
    public UserSettings UserSettings { get; internal set; } = new();

    public VideoSettings VideoSettings { get; internal set; } = new();
}
