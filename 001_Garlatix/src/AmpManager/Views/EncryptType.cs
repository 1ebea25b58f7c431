/*
 * Enumerates two encryption choices, None and TLS, valued 0 and 1.
 */
namespace Garlatix.AmpManager.Views
{
    public enum EncryptType
    {
        None,
        TLS,
    }
}
