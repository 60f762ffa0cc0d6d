/*
 * Holds one track's settings: its order, name and audio file, current and default volume, pan,
 * solo and mute, plus eight output routing flags. CloneItself relies on MemberwiseClone, and every
 * property is a string or a value type, so the copy shares nothing mutable with the original.
 */
using MultitrackPlayer.ViewModel;
using FMOD;

namespace MultitrackPlayer.Model
{
    public class Channel
    {


        public int Order
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public string FilePath
        {
            get;
            set;
        }

        public float Volume
        {
            get;
            set;
        }

        public float DefaultVolume
        {
            get;
            set;
        }

        public float Pan
        {
            get;
            set;
        }

        public float DefaultPan
        {
            get;
            set;
        }

        public bool Solo
        {
            get;
            set;
        }

        public bool DefaultSolo
        {
            get;
            set;
        }

        public bool Mute
        {
            get;
            set;
        }

        public bool DefaultMute
        {
            get;
            set;
        }
        
        public bool SaveMute
        {
            get;
            set;
        }

        /// <summary>
        /// XmlHelper sets all eight output flags to true for a song built from a single audio file.
        /// </summary>
        public bool Out1
        {
            get;
            set;
        }

        public bool Out2
        {
            get;
            set;
        }

        public bool Out3
        {
            get;
            set;
        }

        public bool Out4
        {
            get;
            set;
        }

        public bool Out5
        {
            get;
            set;
        }

        public bool Out6
        {
            get;
            set;
        }

        public bool Out7
        {
            get;
            set;
        }

        public bool Out8
        {
            get;
            set;
        }

        /// <summary>
        /// A shallow copy is enough here because strings are immutable and every other member is a
        /// value type.
        /// </summary>
        public Channel CloneItself()
        {
            return (Channel)this.MemberwiseClone();
        }
    }
}
