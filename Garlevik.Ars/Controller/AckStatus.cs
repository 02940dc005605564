/*
 * Status codes for acknowledgements; only Success, value zero, is defined.
 */
namespace Garlevik.Ars.Controller
{
    public enum AckStatus : byte
    {
        Success = 0
    }
}
