using Tallavel.SIP.Client.PortSip;
using Tallavel.SIP.Client.Services.Registration;

namespace Tallavel.SIP.Client.Services.Configuration
{
	/// <summary>
	/// Thin facade over the agent's AudioConfig. Every audio setting is read from and written to
	/// that shared object, so two instances over one agent see each other's changes.
	/// </summary>
	internal sealed class ConfigServiceImplementation : IConfigService
	{
		private readonly PortSipAgent portSipAgent_;

		/// <summary>
		/// Gets or sets the desired SIP log level.
		/// </summary>
		public LogLevel SipLogLevel { get; set; } = LogLevel.Error;

		/// <summary>
		/// Initialize a new instance of the <see cref="ConfigServiceImplementation"/> class.
		/// </summary>
		public ConfigServiceImplementation(PortSipAgent portSipAgent)
		{
			portSipAgent_ = portSipAgent;
		}

		/// <summary>
		/// Gets or sets the id of the selected render device.
		/// </summary>
		public int SelectedRenderDeviceId
		{
			get => portSipAgent_.AudioConfig.SelectedRenderDeviceId;
			set => portSipAgent_.AudioConfig.SelectedRenderDeviceId = value;
		}

		/// <summary>
		/// Gets or sets the id of the selected capture device.
		/// </summary>
		public int SelectedCaptureDeviceId
		{
			get => portSipAgent_.AudioConfig.SelectedCaptureDeviceId;
			set => portSipAgent_.AudioConfig.SelectedCaptureDeviceId = value;
		}

		/// <summary>
		/// Gets or sets if virtual devices are used.
		/// </summary>
		public bool UseVirtualDevices { get; set; }

        /// <summary>
        /// Gets or sets whether or not the acoustic echo canceller is enabled.
        /// </summary>
	    public bool EnableAec
	    {
	        get => portSipAgent_.AudioConfig.UseAec;
	        set
	        {
	            portSipAgent_.AudioConfig.UseAec = value;
	            // The flag is stored first, so the getter reports the requested value, and then
	            // ChangeAudioOption applies it to the agent. The Agc, Ans, Cng and Vad setters
	            // below follow the same order.
	            portSipAgent_.ChangeAudioOption(AudioOption.Aec, value);
	        }
	    }

        /// <summary>
        /// Gets or sets whether or not the automatic gain control is enabled.
        /// </summary>
        public bool EnableAgc
	    {
	        get => portSipAgent_.AudioConfig.UseAgc;
	        set
	        {
	            portSipAgent_.AudioConfig.UseAgc = value;
	            portSipAgent_.ChangeAudioOption(AudioOption.Agc, value);
	        }
	    }

        /// <summary>
        /// Gets or sets whether or not the acoustic noise suppressor is enabled.
        /// </summary>
        public bool EnableAns
	    {
	        get => portSipAgent_.AudioConfig.UseAns;
	        set
	        {
	            portSipAgent_.AudioConfig.UseAns = value;
	            portSipAgent_.ChangeAudioOption(AudioOption.Ans, value);
	        }
	    }

        /// <summary>
        /// Gets or sets whether or not the comfort noise generator is enabled.
        /// </summary>
        public bool EnableCng
	    {
	        get => portSipAgent_.AudioConfig.UseCng;
	        set
	        {
	            portSipAgent_.AudioConfig.UseCng = value;
	            portSipAgent_.ChangeAudioOption(AudioOption.Cng, value);
	        }
	    }

        /// <summary>
        /// Gets or sets whether or not voice activity detection is enabled.
        /// </summary>
        public bool EnableVad
	    {
	        get => portSipAgent_.AudioConfig.UseVad;
	        set
	        {
	            portSipAgent_.AudioConfig.UseVad = value;
	            portSipAgent_.ChangeAudioOption(AudioOption.Vad, value);
	        }
	    }

		/// <summary>
		/// Gets or sets the volume of the capture device.
		/// </summary>
		public int CaptureVolume
		{
			get => CalculatePercentageVolume(portSipAgent_.AudioConfig.CaptureVolume);
		    set
		    {
		        byte byteVolume = CalculateByteVolume(value);

                portSipAgent_.AudioConfig.CaptureVolume = byteVolume;
                // false selects the capture device; RenderVolume passes true.
                portSipAgent_.ChangeVolume(false, byteVolume);
            }
		}

		/// <summary>
		/// Gets or sets the volume of the render device.
		/// </summary>
		public int RenderVolume
		{
			get => CalculatePercentageVolume(portSipAgent_.AudioConfig.RenderVolume);
			set
			{
			    byte byteVolume = CalculateByteVolume(value);

                portSipAgent_.AudioConfig.RenderVolume = byteVolume;
                portSipAgent_.ChangeVolume(true, byteVolume);
            }
		}

		/// <summary>
		/// Calculate the percentage equivalent for the byte volume.
		/// </summary>
		/// <param name="byteVolume">The byte volume which will be calculated.</param>
		/// <returns>Returns the percentage equivalent of the byte volume.</returns>
		private static int CalculatePercentageVolume(byte byteVolume)
		{
			// Rounds to nearest: 127 / 2.55 = 49.8 becomes 50.
			return (int)(byteVolume / 2.55f + 0.5f);
		}

		/// <summary>
		/// Calculate the byte equivalent for the percentage volume.
		/// </summary>
		/// <param name="percentageVolume">The percentage volume which will be calculated.</param>
		/// <returns>Returns the byte equivalent of the percentage volume.</returns>
		private static byte CalculateByteVolume(int percentageVolume)
		{
			// Callers are expected to pass 0–100; the result is rounded to the nearest byte.
			return (byte)(percentageVolume * 2.55f + 0.5f);
		}
	}
}
