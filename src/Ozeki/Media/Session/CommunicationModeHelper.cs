/*
 * Stateless helpers that work out the direction of a media stream from communication modes. They
 * give the mirror of a remote mode, the mode to use when putting a call on hold or taking it off
 * hold, and the answer to a remote SDP mode given the local one.
 */
namespace Ozeki.Media.Session
{
    using Ozeki.Common.Logger;

    public static class CommunicationModeHelper
    {
        /// <summary>
        /// Returns the communication mode that answers the given unicast mode.
        /// </summary>
        /// <param name="cm">The communication mode to answer.</param>
        public static CommunicationMode AnswerUnicast(this CommunicationMode cm)
        {
            // SendOnly and ReceiveOnly swap, SendReceive and Inactive map to themselves, and any
            // other value gives Unknown.
            switch (cm)
            {
                case CommunicationMode.SendOnly:
                    return CommunicationMode.ReceiveOnly;
                case CommunicationMode.ReceiveOnly:
                    return CommunicationMode.SendOnly;
                case CommunicationMode.SendReceive:
                    return CommunicationMode.SendReceive;
                case CommunicationMode.Inactive:
                    return CommunicationMode.Inactive;
            }

            return CommunicationMode.Unknown;
        }

        /// <summary>
        /// A local SendOnly stays SendOnly, and SendReceive becomes SendOnly only when the remote
        /// side is SendReceive too; everything else becomes Inactive. Example: local SendReceive
        /// with remote ReceiveOnly gives Inactive.
        /// </summary>
        public static CommunicationMode LocalHold(CommunicationMode localCM, CommunicationMode remoteCM)
        {
            if (localCM == CommunicationMode.SendOnly) return CommunicationMode.SendOnly;
            if (localCM == CommunicationMode.SendReceive && remoteCM == CommunicationMode.SendReceive) return CommunicationMode.SendOnly;

            return CommunicationMode.Inactive;
        }

        /// <summary>
        /// Always gives SendReceive; neither argument is read.
        /// </summary>
        public static CommunicationMode LocalUnhold(CommunicationMode localCM, CommunicationMode remoteCM)
        {
            return CommunicationMode.SendReceive;
        }

        /// <summary>
        /// Picks the answer case by case from the remote mode first, then the local one. Example:
        /// remote SendOnly with local SendReceive gives ReceiveOnly, and with local SendOnly it
        /// gives Inactive.
        /// </summary>
        public static CommunicationMode AnswerRemoteCommunicationMode(
            CommunicationMode remoteCM,
            CommunicationMode localCM)
        {
            //INACTIVE SDP
            if (remoteCM == CommunicationMode.Inactive)
            {
                // Under a remote Inactive, each of the four local modes answers Inactive.
                if (localCM == CommunicationMode.SendReceive)
                {
                    return CommunicationMode.Inactive;
                }
                if (localCM == CommunicationMode.SendOnly)
                {
                    return CommunicationMode.Inactive;
                }
                if (localCM == CommunicationMode.ReceiveOnly)
                {
                    return CommunicationMode.Inactive;
                }
                if (localCM == CommunicationMode.Inactive)
                {
                    return CommunicationMode.Inactive;
                }
            }

            //SENDRECV SDP
            if (remoteCM == CommunicationMode.SendReceive)
            {
                // Under a remote SendReceive, the answer is the local mode itself for each of the
                // four modes.
                if (localCM == CommunicationMode.SendReceive)
                {
                    return CommunicationMode.SendReceive;
                }
                // If the remote side sends and receives but we are Inactive, the answer is Inactive.
                if (localCM == CommunicationMode.Inactive)
                {
                    return CommunicationMode.Inactive;
                }
                if (localCM == CommunicationMode.ReceiveOnly)
                {
                    return CommunicationMode.ReceiveOnly;
                }
                if (localCM == CommunicationMode.SendOnly)
                {
                    return CommunicationMode.SendOnly;
                }
            }

            //SENDONLY SDP
            if (remoteCM == CommunicationMode.SendOnly)
            {
                // The answer is ReceiveOnly when the local side can receive (SendReceive or
                // ReceiveOnly) and Inactive otherwise.
                if (localCM == CommunicationMode.SendReceive)
                {
                    return CommunicationMode.ReceiveOnly;
                }
                if (localCM == CommunicationMode.ReceiveOnly)
                {
                    return CommunicationMode.ReceiveOnly;
                }
                if (localCM == CommunicationMode.Inactive)
                {
                    return CommunicationMode.Inactive;
                }
                if (localCM == CommunicationMode.SendOnly)
                {
                    return CommunicationMode.Inactive;
                }
            }

            //ReciveOnly
            if (remoteCM == CommunicationMode.ReceiveOnly)
            {
                if (localCM == CommunicationMode.Inactive || localCM == CommunicationMode.ReceiveOnly)
                {
                    return CommunicationMode.Inactive;
                }

                // When the remote side only receives, we send unless we are Inactive or only receive.
                return CommunicationMode.SendOnly;
            }

            // Reached when remoteCM is none of the four modes, or when localCM is none of them
            // under a remote Inactive, SendReceive or SendOnly; such cases answer SendReceive.
            return CommunicationMode.SendReceive;
        }
    }
}
