/*
 * Wraps its base class's FindDevices, Open and Close. connect with arguments saves the path, ID
 * and handlers, then starts a task that calls the parameterless connect, which opens the device
 * with the saved values. The caller returns before Open finishes. connect() reconnects with the
 * saved settings and does nothing if none exist; disconnect calls Close.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FENLAFEN.WindowsBLE
{
    class ZenriRio : BLEDevice
    {
        internal class ConnectionSettings
        {
            public string DevicePath;
            public string DeviceID;
            public Action<bool> StateChangedEventHandler;
            public Action<byte[]> NotificationReceivedEventHandler;
        }

        private ConnectionSettings m_connectionSettings = null;
        
        internal static List<BLEDeviceInformation> GetDevices(Guid interfaceUUID)
        {
            return FindDevices(interfaceUUID);
        }

        protected override void Dispose(bool bDisposing)
        {
            base.Dispose(bDisposing);
        }

        internal void connect()
        {
            if (m_connectionSettings != null)
            {
                Open(m_connectionSettings.DevicePath, m_connectionSettings.DeviceID, 
                    m_connectionSettings.StateChangedEventHandler, m_connectionSettings.NotificationReceivedEventHandler);
            }
        }

        internal void connect(string devicePath, string deviceID, Action<bool> stateChangedEventHandler, Action<byte[]> notificationReceivedEventHandler)
        {
            m_connectionSettings = new ConnectionSettings() {
                DevicePath = devicePath,
                DeviceID = deviceID,
                StateChangedEventHandler = stateChangedEventHandler,
                NotificationReceivedEventHandler = notificationReceivedEventHandler
            };
            // The instance is passed as task state and cast back; the null check guards only that
            // cast.
            Task.Factory.StartNew((obj) => {
                ZenriRio ble = obj as ZenriRio;
                if (ble == null)
                {
                    return;
                }
                ble.connect();
            }, this);
        }

        internal void disconnect()
        {
            Close();
        }
    }
}
