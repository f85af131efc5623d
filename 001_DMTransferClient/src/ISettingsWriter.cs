/*
 * Contract for saving the customer id, server address, login and activation flag together in one
 * call.
 */
using System;

namespace DMTransferClient
{
    public interface ISettingsWriter
    {
        void SaveSettings(Guid customerId, string documasterServerUrl, string userName, string password, bool activateDM);
    }
}
