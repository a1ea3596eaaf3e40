/*
 * Declares the callback signature used to report a sent e-mail.
 */
namespace WelroMex
{
    public delegate void DelegateEMailSent(object sender, EMailSendingEventArgs e);
}
