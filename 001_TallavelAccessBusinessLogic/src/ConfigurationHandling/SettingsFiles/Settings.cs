/*
 * Aggregates the five settings sections, each created by its property initializer before the
 * constructor body runs.
 */
namespace Tallavel.Access.BusinessLogic.ConfigurationHandling.SettingsFiles
{
    public class Settings
    {
        public AudioSettings Audio { get; set; } = new AudioSettings();

        public ApplicationSettings Application { get; set; } = new ApplicationSettings();

        public TelephonySettings Telephony { get; set; } = new TelephonySettings();

        public UserSettings User { get; set; } = new UserSettings();
        
        public VideoSettings Video { get; set; } = new VideoSettings();

        /// <summary>
        /// Because the initializers have already created Application, Init adds one master account
        /// to a new, empty list.
        /// </summary>
        public Settings()
           => Application.Init();
    }
}
