namespace Tallavel.Access.VideoReceiverModule.DomainLogic
{
    /// <summary>
    /// The stream's media description as the server sends it. The parameter sets are base64
    /// NAL units without start code; Width and Height give the picture size.
    /// </summary>
    public class DecoderConfig
    {
        public string? SequenceParameterSet { get; set; }

        public string? PictureParameterSet { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public string? Profile { get; set; }

        public string? ProfileLevelId { get; set; }
    }
}
