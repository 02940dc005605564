/*
 * PDU type codes stored in the first header byte of an ArsMessage.
 */
namespace Garlevik.Ars
{
    public enum ArsPduTypeEnum : byte
    {
        Registration = 0,
        DeRegistration = 65,
        /// <summary>
        /// Shares 63 with RegistrationAckSuccess, so a parsed 63 matches both names.
        /// </summary>
        QueryAck = 63,
        RegistrationAckSuccess = 63,
        RegistrationAckFailure = 127,
        Query = 116,
        AuthenticationResponse = 2
    }
}
