/*
 * Notification source passed to IContext.SendNotification: system or user.
 */
namespace BelvaTro.Common.Retail
{
    public enum TipoNotifica { Sistema, Utente }
}
