using System;

namespace Tallavel.Access.BusinessLogic.AudioHandling
{
    /// <summary>
    /// An audio endpoint of the system for ring tones, jingles and voice messages, as stored in the
    /// audio settings. Two instances are the same device when their Id matches.
    /// </summary>
    public class AudioDevice : IEquatable<AudioDevice>
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public static AudioDevice Create(string id, string name) => new AudioDevice { Id = id, Name = name };

        public bool Equals(AudioDevice other) => other is not null && string.Equals(this.Id, other.Id);

        public override bool Equals(object obj) => this.Equals(obj as AudioDevice);

        public override int GetHashCode() => this.Id?.GetHashCode() ?? 0;

        public override string ToString() => this.Name;
    }
}
