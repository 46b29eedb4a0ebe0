namespace ObmeVia
{
    /// <summary>
    /// Members get implicit values 0, 1, 2, so reordering renumbers them.
    /// </summary>
    public enum SettingsMode {
        Xpress,
        Default,
        None 

    }
    public enum PhoneNumberId
    {
        /**
         * Emergency number N1001
         */
        EmergencyNumber = 0,

        /**
         * Voice mail number N1002
         */
        VoiceMailNumber = 1,

        /**
         * Speed dial number N1003
         */
        SpeedDialNumber = 2,
    }

}
