/*
 * Pairs a channel view model with the solo state requested for it; the constructor sets both, and
 * both stay writable afterwards.
 */
using MultitrackPlayer.ViewModel;

namespace MultitrackPlayer.Messages
{
    public class SetSoloMessage
    {
        #region Properties

        public ChannelViewModel Channel
        {
            get;
            set;
        }

        public bool Solo
        {
            get;
            set;
        }

        #endregion

        #region Constructors

        public SetSoloMessage(ChannelViewModel channel, bool solo)
        {
            this.Channel = channel;
            this.Solo = solo;
        }

        #endregion
    }
}
