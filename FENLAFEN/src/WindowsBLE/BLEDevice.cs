/*
 * Drives a Bluetooth LE reader through SetupAPI and the Windows BluetoothGATT functions. Open
 * opens the device path, searches its GATT services from the last one backwards for one exposing
 * four required characteristics, opens a second handle on the same path, registers a value-changed
 * callback on the notification characteristic and enables notifications through its descriptor.
 * Only then does it mark the device connected and start a background watcher. The watcher polls
 * the device node status about every five seconds and calls Close once the node reports
 * disconnected; a generation counter retires older watchers when a newer one starts. Notifications
 * flow from GattEventCallback, filtered by attribute handle, to the notification handler. Reads
 * and writes use the characteristics cached during discovery, so they need a successful Open
 * first.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using System.Security.Principal;

using FENLAFEN.Win32;
using static FENLAFEN.Win32.Win32BLE;

namespace FENLAFEN.WindowsBLE
{
    abstract class BLEDevice : Win32Device, IDisposable
    {
        #region member variables

        /// <summary>
        /// Device node status bit tested by isDeviceConnected; the node counts as connected unless
        /// this bit is set in DEVPKEY_Device_Node_Status.
        /// </summary>
        private const uint DN_DEVICE_DISCONNECTED = 0x02000000;

        /// <summary>
        /// True from a successful Open until the next Close; isConnected reads it, and the watcher
        /// loop stops as soon as it is false.
        /// </summary>
        private bool m_state = false;

        /// <summary>
        /// Path given to Open; it is opened twice (device handle and service handle) and matched
        /// against service paths in getDeviceInstanceId.
        /// </summary>
        private string m_devicePath = null;
        private string m_deviceID = null;

        /// <summary>
        /// Set for the duration of Close, so a nested Close returns at once and isConnected reports
        /// false while teardown runs.
        /// </summary>
        private bool m_closing = false;

        /// <summary>
        /// Increased each time a watcher starts; an older watcher stops once it no longer matches.
        /// </summary>
        private int m_watcherGeneration = 0;

        /// <summary>
        /// Zero means not open; Dispose and Close test for zero before closing and reset to zero
        /// afterwards, so a second call skips the handle.
        /// </summary>
        private IntPtr m_hDevice = (IntPtr) 0;
        private IntPtr m_hGattService = (IntPtr) 0;

        /// <summary>
        /// Attribute handle of the notification characteristic, stored by RegisterGattCallback;
        /// GattEventCallback ignores value-changed events for any other handle.
        /// </summary>
        private uint m_hNotificationCharacteristic = 0;

        /// <summary>
        /// Filled by GetGattService as matching UUIDs are found; the read and write helpers pass
        /// these back to the GATT API on m_hGattService.
        /// </summary>
        private BthLeGattCharacteristic m_notificationCharacteristic;
        private BthLeGattCharacteristic m_cardDataCharacteristic;
        private BthLeGattCharacteristic m_readStatusCharacteristic;
        private BthLeGattCharacteristic m_commandDataCharacteristic;

        /// <summary>
        /// Registration handle from BluetoothGATTRegisterEvent; nonzero tells Close there is a
        /// registration to remove.
        /// </summary>
        private IntPtr m_hGattEvent = (IntPtr)0;
        /// <summary>
        /// Keeping the delegate in a field holds a reference to it, so the garbage collector does
        /// not free it while native code may still call it.
        /// </summary>
        public BthLeGattEventCallback m_gattEventCallBack = null;

        /// <summary>
        /// Both handlers come from Open; either may be null, and each is null-checked before it is
        /// raised.
        /// </summary>
        protected Action<bool> m_stateChangedEventHandler = null;
        protected Action<byte[]> m_notificationReceivedEventHandler = null;

        #endregion

        #region public methods

        // Public implementation of Dispose pattern callable by consumers. 
        public void Dispose()
        {
            // Finalization is suppressed because the handles have already been released here.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // Protected implementation of Dispose pattern. 
        protected virtual void Dispose(bool bDisposing)
        {
            // The service handle is closed before the device handle, the same order Close uses;
            // exceptions from CloseHandle are swallowed so the second handle is still attempted.
            if (m_hGattService != (IntPtr)0)
            {
                try
                {
                    Win32Device.CloseHandle(m_hGattService);
                }
                catch (System.Exception e)
                {
                }
                m_hGattService = (IntPtr)0;
            }
            if (m_hDevice != (IntPtr)0)
            {
                try
                {
                    Win32Device.CloseHandle(m_hDevice);
                }
                catch (System.Exception e)
                {
                }
                m_hDevice = (IntPtr)0;
            }
        }

        internal BLEDevice()
        {
            m_state = false;
            m_closing = false;
        }

        /// <summary>
        /// Tears down in reverse of Open: unregisters the GATT event, closes the service handle,
        /// closes the device handle, then raises the state handler with false. It returns true on
        /// every path, including the early return while already closing.
        /// </summary>
        internal bool Close()
        {
            if (m_closing == true)
            {
                return true;
            }

            m_closing = true;

            // The event is unregistered while the service handle it was registered on is still
            // open.
            if (m_hGattEvent != (IntPtr) 0)
            {
                UInt32 EventHandle = 0;

                try
                {
                    UInt32 dwError = Win32BLE.BluetoothGATTUnregisterEvent(m_hGattEvent, EventHandle); 
                }
                catch (System.Exception e)
                {
                }
                m_hGattEvent = (IntPtr) 0;
            }

            if (m_hGattService != (IntPtr)0)
            {
                try
                {
                    Win32Device.CloseHandle(m_hGattService);
                }
                catch (System.Exception e)
                {
                }
                m_hGattService = (IntPtr) 0;
            }
            if (m_hDevice != (IntPtr)0)
            {
                try
                {
                    Win32Device.CloseHandle(m_hDevice);
                }
                catch (System.Exception e)
                {
                }
                m_hDevice = (IntPtr)0;
            }
            // Runs even when nothing was open, so a failed Open, which calls Close, also reports
            // false to the state handler.
            SetState(false);

            // Cleared at the end so a later Close, after a new Open, runs the teardown again.
            m_closing = false;

            return true;
        }

        /// <summary>
        /// Each step runs only if the previous one succeeded; any failure calls Close. Returns true
        /// only after the state handler has seen true and the watcher has started. An exception is
        /// swallowed and reported as false.
        /// </summary>
        internal bool Open(
            string devicePath, string deviceID,
            Action<bool> stateChangedEventHandler,
            Action<byte[]> notificationReceivedEventHandler)
        {
            bool bSuccess = false;

            // Stored first because GetGattService and getDeviceInstanceId read m_devicePath rather
            // than a parameter.
            m_devicePath = devicePath;
            m_deviceID = deviceID;
            m_stateChangedEventHandler = stateChangedEventHandler;
            m_notificationReceivedEventHandler = notificationReceivedEventHandler;

            try
            {
                m_hDevice = OpenFile(m_devicePath);
                if (m_hDevice != (IntPtr) 0)
                {
                    bSuccess = true;
                }

                if (bSuccess)
                {
                    // Sets m_hGattService and the cached characteristics; the next two steps use
                    // the notification characteristic found here.
                    bSuccess = GetGattService(m_hDevice, m_deviceID);
                }
                if (bSuccess)
                {
					// The callback is registered before notifications are enabled on the
					// descriptor, so a value sent right after enabling already has a receiver.
					bSuccess = RegisterGattCallback(m_notificationCharacteristic);
                }
                if (bSuccess)
                {
                    bSuccess = RegisterGattDescriptorEvent(m_notificationCharacteristic);
                }

                if (bSuccess)
                {
                    // State must be true before the watcher starts, because isWatching requires
                    // isConnected and the watcher loop would otherwise exit on its first check.
                    SetState(bSuccess);

                    if (bSuccess)
                    {
                        StartConnectionWatcher();
                    }
                }
                else
                {
                    Close();
                }
            }
            catch (System.Exception e)
            {
            }

            return bSuccess;
        }

        /// <summary>
        /// Each call takes a new generation number; the task keeps its own copy, so any watcher
        /// started earlier sees a mismatch and stops.
        /// </summary>
        internal void StartConnectionWatcher()
        {
            //Run an event loop to look for the connection after the reader has started.  When the reader resets, the connection is
            // dropped and we need to close our handles and wait for a new connection.
            int generation = Interlocked.Increment(ref m_watcherGeneration);
            // The device is passed as the task state object and recovered with a type test; a null
            // result ends the task.
            Task.Factory.StartNew(obj =>
            {
                bool bConnected = false;

                var thisDevice = obj as BLEDevice;
                if (thisDevice == null)
                {
                    return;
                }

                bool bContinue = true;
                // Resolved once per watcher; getDeviceInstanceId returns an empty string when no
                // matching device is found.
                string instanceID = thisDevice.getDeviceInstanceId();

                // Each pass checks the node status, then sleeps in five one-second steps and
                // re-checks isWatching after each, so Close or a newer watcher stops this loop
                // within about a second.
                while (bContinue && isWatching(generation))
                {
                    bConnected = thisDevice.isDeviceConnected(instanceID);
                    if (bConnected == false)
                    {
                        // A disconnected node ends the loop and leads to the Close below.
                        bContinue = false;
                    }
                    else
                    {
                        for (int retry = 0; retry < 5; retry++)
                        {
                            Thread.Sleep(1000);
                            if (!isWatching(generation))
                            {
                                bContinue = false;
                                break;
                            }
                        }
                    }
                }

                // Runs only while this watcher's session is still open; if Close is already
                // running, it returns at once.
                if (isWatching(generation))
                {
                    thisDevice.Close();
                }

            }, this);
        }

        /// <summary>
        /// True only while opened and not inside Close; both flags must agree.
        /// </summary>
        internal bool isConnected()
        {
            if (m_state == false)
            {
                return false;
            }

            if (m_closing == true)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Example: Open starts watcher 1; a later StartConnectionWatcher raises the counter to 2,
        /// so watcher 1 sees 1 != 2, leaves its loop and skips Close. Volatile.Read picks up the
        /// value written by Interlocked on another thread.
        /// </summary>
        private bool isWatching(int generation)
        {
            return isConnected() && generation == Volatile.Read(ref m_watcherGeneration);
        }

        /// <summary>
        /// Finds the service entry whose DevicePath equals m_devicePath, then the device-interface
        /// entry whose InstanceId equals that service's ParentInstanceId, ignoring case. Returns an
        /// empty string when there are no services, no path match or no parent match.
        /// </summary>
        internal string getDeviceInstanceId()
        {
            var BLEdevices = ZenriRio.GetDevices(VelmeVex.UUID_SCRA_BLE_DEVICE_INTERFACE);
            var BLEServices = ZenriRio.GetDevices(VelmeVex.UUID_SCRA_BLE_DEVICE_READER_SERVICE);

            string readerInstanceId = "";
            if (BLEServices.Count > 0)
            {
                foreach (var BLEservice in BLEServices)
                {
                    if (BLEservice == null)
                    {
                        continue;
                    }

                    // CompareTo is case-sensitive here, unlike the instance ID comparison below.
                    if (m_devicePath.CompareTo(BLEservice.DevicePath) != 0)
                    {
                        continue;
                    }

                    foreach (var BLEdevice in BLEdevices)
                    {
                        if (BLEdevice == null)
                        {
                            continue;
                        }

                        if (string.Compare(BLEdevice.InstanceId, BLEservice.ParentInstanceId, true) != 0)
                        {
                            continue;
                        }

                        readerInstanceId = BLEdevice.InstanceId;
                        break;
                    }
                    // Only the first service whose path matches is examined, whether or not a
                    // parent device was found for it.
                    break;
                }
            }
            return readerInstanceId;
        }

        /// <summary>
        /// Builds a list of present devices on the interface GUID filtered by instanceId and
        /// inspects only the first entry. No entry gives false; otherwise the result is true unless
        /// the node status has DN_DEVICE_DISCONNECTED set.
        /// </summary>
        internal bool isDeviceConnected(string instanceId)
        {
            bool retVal = false;

            Guid interfaceGuid = VelmeVex.UUID_SCRA_BLE_DEVICE_INTERFACE;

            int i = 0;
            IntPtr hDevInfo = Win32Device.SetupDiGetClassDevsW(
                ref interfaceGuid, instanceId, IntPtr.Zero,
                Win32Device.DIGCF_DEVICEINTERFACE |
                Win32Device.DIGCF_PRESENT);
            try
            {
                Win32Device.DevInfoData devInfoData = new Win32Device.DevInfoData();
                devInfoData.Size = (UInt32)Marshal.SizeOf(devInfoData);
                if (Win32Device.SetupDiEnumDeviceInfo(hDevInfo, (uint)i, ref devInfoData))
                {
                    Win32Device.DevPropKey devPropKey = Win32Device.DEVPKEY_Device_Node_Status;
                    uint deviceStatus = Win32DeviceHelper.GetDevicePropertyInt(
                        hDevInfo, ref devInfoData, ref devPropKey);
                    if ((deviceStatus & DN_DEVICE_DISCONNECTED) != DN_DEVICE_DISCONNECTED)
                    {
                        retVal = true;
                    }
                }
            }
            finally
            {
                // The list is destroyed in finally so it is freed even if reading the property
                // throws.
                Win32Device.SetupDiDestroyDeviceInfoList(hDevInfo);
            }
            return retVal;
        }

        /// <summary>
        /// Fires the StateChanged Event if it has been assigned.
        /// </summary>
        /// <param name="state">A bool representing the state of the device.</param>
        private void SetState(bool state)
        {
            // m_state is always updated; the handler is raised only when one exists.
            m_state = state;
            if (m_stateChangedEventHandler != null)
            {
                m_stateChangedEventHandler(m_state);
            }
        }

        /// <summary>
        /// Opens an existing device for read and write with read and write sharing, and returns the
        /// raw CreateFile result; callers compare it with zero.
        /// </summary>
        protected IntPtr OpenFile(string path)
        {
            IntPtr retVal = (IntPtr) 0;

            retVal = Win32Device.CreateFile(path,
                               Win32Device.GENERIC_WRITE | Win32Device.GENERIC_READ,
                               Win32Device.FILE_SHARE_READ | Win32Device.FILE_SHARE_WRITE, 
                               (IntPtr) 0, 
                               Win32Device.OPEN_EXISTING, 
                               (uint) 0,
                               (IntPtr) 0);

            // If successful, return the handle
            return retVal;
        }

        /// <summary>
        /// Uses the two-call pattern twice: a zero-size call learns the service count, then a
        /// native buffer of count times the struct size is filled. Services are scanned from last
        /// to first; the first one whose characteristics include all four required UUIDs wins, and
        /// a handle opened on m_devicePath is stored in m_hGattService. Returns false if the count
        /// is zero or no service qualifies.
        /// </summary>
        protected bool GetGattService(IntPtr hDevice, string deviceID)
        {
            bool retVal = false;
            ushort serviceCount = 0;

            uint hResult = 0;

            // Get the counts of services
            hResult = Win32BLE.BluetoothGATTGetServices(hDevice, 0, IntPtr.Zero, ref serviceCount, 0);

            // A zero count returns false without allocating anything.
            if (serviceCount > 0)
            {
                ushort servicesBufferCount = 0;
                BthLeGattService[] pServiceBuffer = new BthLeGattService[serviceCount];

                IntPtr pBuffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BthLeGattService))*serviceCount);
                try
                {
                    // Get the BLE services information
                    hResult = Win32BLE.BluetoothGATTGetServices(hDevice, serviceCount, pBuffer, ref servicesBufferCount, 0);

                    // The managed copy is filled only when the second call reports success.
                    if ((hResult == 0) && (servicesBufferCount > 0))
                    {
                        for (int serviceCounter = 0; serviceCounter < servicesBufferCount; serviceCounter++)
                        {
                            // Example: index 2 starts at pBuffer plus 2 times the marshalled
                            // struct size.
                            IntPtr pSvcOffset = pBuffer + (Marshal.SizeOf(typeof(BthLeGattService))*serviceCounter);
                            pServiceBuffer[serviceCounter] = (BthLeGattService)Marshal.PtrToStructure(
                                pSvcOffset, typeof(BthLeGattService));
                        }
                    }

                    // Native service entries are passed back through pBuffer offsets, so the
                    // search does not depend on the managed copy.
                    if (servicesBufferCount > 0)
                    {
                        string serviceDevicePath = "";

                        // The last service is the one we access due to an issue with the LS20 reader
                        for (int serviceCounter = (int)servicesBufferCount - 1; serviceCounter >= 0; serviceCounter--)
                        {
                            // The path is the same on every pass, so an empty m_devicePath skips
                            // every service and the method returns false.
                            serviceDevicePath = m_devicePath;
                            if (string.IsNullOrEmpty(serviceDevicePath))
                                continue;

                            ushort characteristicsBufferCount = 0;
                            IntPtr pSvcOffset = pBuffer + (Marshal.SizeOf(typeof(BthLeGattService))*serviceCounter);

                            // A zero-size call to learn the characteristic count of this service.
                            hResult = Win32BLE.BluetoothGATTGetCharacteristics(
                                hDevice, pSvcOffset, 0, IntPtr.Zero, ref characteristicsBufferCount, 0);

                            if (characteristicsBufferCount <= 0)
                                continue;

                            BthLeGattCharacteristic[] pCharacteristicBuffer = new BthLeGattCharacteristic[characteristicsBufferCount];

                            IntPtr pCharacteristicsBuffer = Marshal.AllocHGlobal((int)Marshal.SizeOf(typeof(BthLeGattCharacteristic))* (int)characteristicsBufferCount);
                            try
                            {
                                hResult = Win32BLE.BluetoothGATTGetCharacteristics(
                                    hDevice, pSvcOffset, 
                                    characteristicsBufferCount, pCharacteristicsBuffer, 
                                    ref characteristicsBufferCount, 0);

                                // continue inside try still runs finally, so the characteristic
                                // buffer is freed on every path.
                                if ((hResult != 0) || (characteristicsBufferCount <= 0))
                                    continue;

                                if (hResult == 0)
                                {
                                    bool found_command_channel = false;
                                    bool found_card_channel = false;
                                    bool found_notification_channel = false;
                                    bool found_status_channel = false;

                                    // Fields are assigned as each match is seen, before the
                                    // four-way check below decides whether this service is used.
                                    for (int i = 0; i < characteristicsBufferCount; i++)
                                    {
                                        IntPtr pCharOffset = (IntPtr)((long)pCharacteristicsBuffer + 
                                            (Marshal.SizeOf(typeof(BthLeGattCharacteristic))*i));
                                        pCharacteristicBuffer[i] = (BthLeGattCharacteristic) Marshal.PtrToStructure(
                                            pCharOffset, typeof(BthLeGattCharacteristic));

                                        if (pCharacteristicBuffer[i].CharacteristicUuid.LongUuid == VelmeVex.UUID_SCRA_BLE_DEVICE_COMMAND_DATA)
                                        {
                                            m_commandDataCharacteristic = pCharacteristicBuffer[i];
                                            found_command_channel = true;
                                        }
                                        if (pCharacteristicBuffer[i].CharacteristicUuid.LongUuid == VelmeVex.UUID_SCRA_BLE_DEVICE_CARD_DATA)
                                        {
                                            m_cardDataCharacteristic = pCharacteristicBuffer[i];
                                            found_card_channel = true;
                                        }
                                        if (pCharacteristicBuffer[i].CharacteristicUuid.LongUuid == VelmeVex.UUID_SCRA_BLE_DEVICE_NOTIFY_DATA)
                                        {
                                            m_notificationCharacteristic = pCharacteristicBuffer[i];
                                            found_notification_channel = true;
                                        }
                                        if (pCharacteristicBuffer[i].CharacteristicUuid.LongUuid == VelmeVex.UUID_SCRA_BLE_DEVICE_READ_STATUS)
                                        {
                                            m_readStatusCharacteristic = pCharacteristicBuffer[i];
                                            found_status_channel = true;
                                        }
                                    }

                                    // All four characteristics are required; if any is missing,
                                    // the search moves to the previous service.
                                    if (found_command_channel == false)
                                        continue;
                                    if (found_card_channel == false)
                                        continue;
                                    if (found_notification_channel == false)
                                        continue;
                                    if (found_status_channel == false)
                                        continue;

                                    // A zero handle leaves retVal false and the search goes on to
                                    // the earlier service.
                                    m_hGattService = OpenFile(serviceDevicePath);
                                    if (m_hGattService != (IntPtr)0)
                                    {
                                        retVal = true;
                                        // Breaking runs the inner finally, then the outer finally,
                                        // freeing both native buffers.
                                        break;
                                    }
                                }
                            }
                            finally
                            {
                                Marshal.FreeHGlobal(pCharacteristicsBuffer);
                            }
                        }
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(pBuffer);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Registers a value-changed callback for a single characteristic on the service handle. On
        /// success it records the event handle and the attribute handle used to filter events. Any
        /// nonzero result is reported as false, with no event handle stored.
        /// </summary>
        protected bool RegisterGattCallback(BthLeGattCharacteristic characteristic)
        {
            bool retVal = false;

            uint sizeEventParams = (uint) Marshal.SizeOf(typeof(BluetoothGattValueChangedEventRegistration));
            uint sizeCharacteristic = (uint) Marshal.SizeOf(typeof(BthLeGattCharacteristic));

            BluetoothGattValueChangedEventRegistration eventParams;
            eventParams = new BluetoothGattValueChangedEventRegistration();
            // Exactly one characteristic is registered; it is copied into the registration struct.
            eventParams.NumCharacteristics = 1;
            eventParams.Characteristics = characteristic;

            // A null context is passed; the callback reaches this object's fields through the
            // bound delegate instead.
            IntPtr lpContext = new IntPtr(0);
            IntPtr hGattEvent = new IntPtr(0);
            uint flags = 2;

            this.m_gattEventCallBack = new BthLeGattEventCallback(this.GattEventCallback);
            UInt32 bleResult = Win32BLE.BluetoothGATTRegisterEvent(
                m_hGattService, BthLeGattEventType.CharacteristicValueChangedEvent,
                ref eventParams, this.m_gattEventCallBack, lpContext, ref hGattEvent, flags);

            // Zero is success; both the handle and the attribute filter are stored only then.
            if (bleResult == 0)
            {
                m_hGattEvent = hGattEvent;
                m_hNotificationCharacteristic = characteristic.AttributeHandle;
                retVal = true;
            }
            else
            {
                int iError = Marshal.GetLastWin32Error();
                if (iError > 0)
                {
                    retVal = false;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Enables notifications for the characteristic by writing its first descriptor with
        /// subscribe-to-notification 1 and indication 0. The characteristic is copied into native
        /// memory, the descriptor count is learned with a zero-size call, then the descriptors are
        /// read. True only if a write returns zero; false when no descriptors exist.
        /// </summary>
        protected bool RegisterGattDescriptorEvent(BthLeGattCharacteristic characteristic)
        {
            bool retVal = false;

            UInt16 descriptorsBufferCount = 0;
            IntPtr pDescriptorsBuffer = new IntPtr(0);
            // Native copy of the characteristic, freed at the end on both the found and not-found
            // paths.
            IntPtr pBlePacketData = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BthLeGattCharacteristic)));
            Marshal.StructureToPtr(characteristic, pBlePacketData, false);

            UInt32 bleResult = Win32BLE.BluetoothGATTGetDescriptors(
                m_hGattService, pBlePacketData, 0, pDescriptorsBuffer, ref descriptorsBufferCount, 
                2u);
                
            if (descriptorsBufferCount > 0)
            {
                BthLeGattDescriptor[] pDescriptorBuffer = new BthLeGattDescriptor[descriptorsBufferCount];
                IntPtr pDescriptorsData = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BthLeGattDescriptor)) * descriptorsBufferCount);

                UInt16 retDescriptorCount = 0;
                bleResult = Win32BLE.BluetoothGATTGetDescriptors(
                    m_hGattService, pBlePacketData, descriptorsBufferCount,
                    pDescriptorsData, ref retDescriptorCount, 2u);

                // Only the first descriptor is marshalled and written.
                if (retDescriptorCount > 0)
                {
                    pDescriptorBuffer[0] = (BthLeGattDescriptor)
                        Marshal.PtrToStructure(pDescriptorsData, typeof(BthLeGattDescriptor));

                    BthLeGattDescriptorValue bleGattDescriptorValue;
                    bleGattDescriptorValue = new BthLeGattDescriptorValue();
                    bleGattDescriptorValue.DescriptorType =
                        Win32BLE.BthLeGattDescriptorType.ClientCharacteristicConfiguration;
                    bleGattDescriptorValue.ClientCharacteristicConfiguration.IsSubscribeToNotification = 1;
                    bleGattDescriptorValue.ClientCharacteristicConfiguration.IsSubscribeToIndication = 0;

                    bleResult = Win32BLE.BluetoothGATTSetDescriptorValue(
                        m_hGattService, ref pDescriptorBuffer[0], 
                        ref bleGattDescriptorValue, Win32BLE.BLUETOOTH_GATT_FLAG_NONE);

                    // A failed write with no flags is retried once, with the same flags value as
                    // the descriptor queries.
                    if (bleResult != 0)
                    {
                        bleResult = Win32BLE.BluetoothGATTSetDescriptorValue(
                            m_hGattService, ref pDescriptorBuffer[0], 
                            ref bleGattDescriptorValue, 2u);
                    }

                    if (bleResult == 0)
                    {
                        retVal = true;
                    }
                }

                Marshal.FreeHGlobal(pDescriptorsData);
            }

            Marshal.FreeHGlobal(pBlePacketData);

            return retVal;
        }

        /// <summary>
        /// Both calls force a read from the device: the first, with a zero size, learns the byte
        /// count; the second fills a buffer of that size, which is marshalled as
        /// BthLeGattCharacteristicValue, and DataSize bytes are copied from its Data array. Returns
        /// null when the size is zero, nothing is returned or DataSize is zero.
        /// </summary>
        public byte[] ReadCharacteristicValue(BthLeGattCharacteristic characteristic)
        {
            byte[] retVal = null;
            UInt32 bleResult = 0;

            ushort characteristicValueDataSize = 0;
            IntPtr pCharacteristicInformation = new IntPtr(0);

            IntPtr pBlePacketData = Marshal.AllocHGlobal(Marshal.SizeOf(characteristic));
            Marshal.StructureToPtr(characteristic, pBlePacketData, false);

            // Getting the packet size using BluetoothGATTGetCharacteristicValue.
            bleResult = Win32BLE.BluetoothGATTGetCharacteristicValue(
                m_hGattService, pBlePacketData, 0, pCharacteristicInformation, 
                ref characteristicValueDataSize, Win32BLE.BLUETOOTH_GATT_FLAG_FORCE_READ_FROM_DEVICE);

            // Allocating the memory to the BthLeGattCharacteristicValue structure
            if (characteristicValueDataSize > 0)
            {
                // Only a placeholder; it is replaced by the marshalled value below.
                Win32BLE.BthLeGattCharacteristicValue pCharacteristicValue = new Win32BLE.BthLeGattCharacteristicValue();
                IntPtr pCharacteristicOffset = Marshal.AllocHGlobal((int)characteristicValueDataSize);
                try 
                { 
                    ushort returnedDataSize = 0;
                    // Getting the packet data using BluetoothGATTGetCharacteristicValue
                    bleResult = Win32BLE.BluetoothGATTGetCharacteristicValue(
                        m_hGattService, pBlePacketData, characteristicValueDataSize, 
                        pCharacteristicOffset, ref returnedDataSize, 
                        Win32BLE.BLUETOOTH_GATT_FLAG_FORCE_READ_FROM_DEVICE);

                    // Marshalling the pointer into BTH_LE_GATT_CHARACTERISTIC_VALUE struct
                    if (returnedDataSize > 0)
                    {
                        pCharacteristicValue = (Win32BLE.BthLeGattCharacteristicValue)Marshal.PtrToStructure(
                            pCharacteristicOffset, typeof(Win32BLE.BthLeGattCharacteristicValue));

                        int nSize = (int)pCharacteristicValue.DataSize;
                        if (nSize > 0)
                        {
                            retVal = new byte[nSize];
                            Array.Copy(pCharacteristicValue.Data, 0, retVal, 0, nSize);
                        }
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(pCharacteristicOffset);
                }
            }

            // Freeing the memory
            Marshal.FreeHGlobal(pBlePacketData);

            return retVal;
        }

        /// <summary>
        /// Builds the native value layout of a 32-bit length followed by the bytes. Example: three
        /// bytes give a seven-byte buffer, with 3 in the first four bytes and the data at offset 4.
        /// Null or empty data returns false without calling the GATT API.
        /// </summary>
        public bool WriteCharacteristicValue(
            Win32BLE.BthLeGattCharacteristic characteristic, byte[] data)
        {
            bool writeSuccess = false;

            if (data == null) return writeSuccess;
            if (data.Length <= 0) return writeSuccess;

            int dataSize = data.Length;
            int dataArrayStart = Marshal.SizeOf(typeof(UInt32));
            int cbCharacteristicValueSize = dataArrayStart + dataSize;
            IntPtr pCharacteristicValue = Marshal.AllocHGlobal(cbCharacteristicValueSize);
            try
            {
                Marshal.WriteInt32(pCharacteristicValue, dataSize);
                IntPtr pCharacteristicValuePosition = pCharacteristicValue + dataArrayStart;
                Marshal.Copy(data, 0, pCharacteristicValuePosition, dataSize);

                uint bleResult = Win32BLE.BluetoothGATTSetCharacteristicValue(
                    m_hGattService, ref characteristic, pCharacteristicValue,
                    0, Win32BLE.BLUETOOTH_GATT_FLAG_NONE);
                // Only a zero result counts as a successful write; the buffer is freed either way.
                if (bleResult == 0)
                {
                    writeSuccess = true;
                }
            }
            finally
            {
                Marshal.FreeHGlobal(pCharacteristicValue);
            }

            return writeSuccess;
        }

        /// <summary>
        /// These wrappers only choose a cached characteristic; the command characteristic is used
        /// both by ReadCommandData and WriteData.
        /// </summary>
        public byte[] ReadCardData()
        {
            return ReadCharacteristicValue(m_cardDataCharacteristic);
        }

        public byte[] ReadCommandData()
        {
            return ReadCharacteristicValue(m_commandDataCharacteristic);
        }

        public bool WriteStatus(byte[] data)
        {
            return WriteCharacteristicValue(m_readStatusCharacteristic, data);
        }

        public bool WriteData(byte[] data)
        {
            return WriteCharacteristicValue(m_commandDataCharacteristic, data);
        }

        protected void HandleDeviceRemoved()
        {
        }

        #endregion

        #region Static methods

        /// <summary>
        /// Returns a collection of BLEDeviceInformation devices for a given device interface
        /// </summary>
        /// <returns>A List<!--<BLEDeviceInformation>--> containing devices exposing the specified interface.</returns>
        public static List<BLEDeviceInformation> FindDevices(Guid interfaceUUID)
        {
            List<BLEDeviceInformation> retVal = new List<BLEDeviceInformation>();
            int iDevice = 0;
            int iInterface = 0;

            IntPtr hDevInfo = Win32Device.SetupDiGetClassDevsW(
                ref interfaceUUID, null,
                (IntPtr) 0,
                Win32Device.DIGCF_DEVICEINTERFACE |
                Win32Device.DIGCF_PRESENT);

            try
            {
                Win32Device.DevInfoData devInfoData = new Win32Device.DevInfoData();
                devInfoData.Size = (UInt32)Marshal.SizeOf(devInfoData);

                Win32Device.DeviceInterfaceData interfaceData = new Win32Device.DeviceInterfaceData();
                interfaceData.Size = Marshal.SizeOf(interfaceData);

                string instanceID = "";

                // Now iterate through all of the entries;
                while (Win32Device.SetupDiEnumDeviceInfo(hDevInfo, (uint)iDevice, ref devInfoData))
                {
                    // Get the device insance ID - the device instance id is stored on the parent node
                    UInt32 requiredSize = 0;
                    // Fixed buffer; the string is taken only if the call succeeds and reports a
                    // nonzero size.
                    int bufferSize = 2048;
                    IntPtr ptrBuffer = Marshal.AllocHGlobal(bufferSize);

                    if ((Win32Device.SetupDiGetDeviceInstanceId(hDevInfo, ref devInfoData, ptrBuffer, (uint) bufferSize, ref requiredSize)) && 
                        (requiredSize > 0))
                    {
                        // requiredSize counts the terminator, so a size of 20 yields 19
                        // characters.
                        instanceID = Marshal.PtrToStringAnsi(ptrBuffer, ((int)requiredSize-1));
                    }
                    Marshal.FreeHGlobal(ptrBuffer);

                    // go through each interface
                    iInterface = 0;
                    while (Win32Device.SetupDiEnumDeviceInterfaces(
                               hDevInfo, ref devInfoData, ref interfaceUUID, (uint)iInterface, ref interfaceData))
                    {
                        // Get device path
                        string devicePath = Win32DeviceHelper.GetDevicePath(hDevInfo, ref interfaceData);
                        if (!string.IsNullOrWhiteSpace(devicePath))
                        {
                            BLEDeviceInformation deviceInfo = new BLEDeviceInformation();
                            // Fill in the fields
                            deviceInfo.DevicePath = devicePath;
                            deviceInfo.FriendlyName = Win32DeviceHelper.GetDeviceRegistryProperty(
                                hDevInfo, ref devInfoData, Win32Device.SPDRP_FRIENDLYNAME);
                            deviceInfo.HardwareId = Win32DeviceHelper.GetDeviceRegistryProperty(
                                hDevInfo, ref devInfoData, Win32Device.SPDRP_HARDWAREID);
                            deviceInfo.InstanceId = instanceID;

                            Win32Device.DevPropKey devPropKey = Win32Device.DEVPKEY_Device_Parent_InstanceId;
                            deviceInfo.ParentInstanceId = Win32DeviceHelper.GetDeviceProperty(
                                hDevInfo, ref devInfoData, ref devPropKey);
                            retVal.Add(deviceInfo);
                        }
                        iInterface++;
                    }
                    iDevice++;
                }
            }
            finally
            {
                // Destroyed in finally so the list is freed even if a property read throws.
                Win32Device.SetupDiDestroyDeviceInfoList(hDevInfo);
            }
            return retVal;
        }
        
        /// <summary>
        /// dataValueSize is only checked for zero; the length comes from DataSize in the marshalled
        /// value. If DataSize is shorter than the marshalled Data array, only that many bytes are
        /// kept (DataSize 5 keeps the first 5); otherwise the whole array is passed. Zero-length
        /// data is not raised.
        /// </summary>
        protected void NotificationCharacteristicValueChanged(IntPtr dataValueSize, IntPtr lpDataValue)
        {
            if (dataValueSize != IntPtr.Zero && lpDataValue != IntPtr.Zero)
            {
                BthLeGattCharacteristicValue gattCharValue = (BthLeGattCharacteristicValue)Marshal.PtrToStructure(lpDataValue, typeof(BthLeGattCharacteristicValue));
                byte[] data = gattCharValue.Data;
                int nSize = (int)gattCharValue.DataSize;
                if (data != null && nSize >= 0 && nSize < data.Length)
                {
                    data = new byte[nSize];
                    Array.Copy(gattCharValue.Data, 0, data, 0, nSize);
                }

                if (m_notificationReceivedEventHandler != null && data != null && data.Length > 0)
                {
                    // Raise message received event
                    m_notificationReceivedEventHandler(data);
                }
            }
        }

        /// <summary>
        /// Native callback set up by RegisterGattCallback; only value-changed events whose
        /// attribute handle matches the stored notification handle are passed on.
        /// </summary>
        internal void GattEventCallback(BthLeGattEventType nEventType, IntPtr lpEventOutParameter, IntPtr lpContext)
        {
            if (nEventType == BthLeGattEventType.CharacteristicValueChangedEvent)
            {
                BluetoothGattValueChangedEvent gattValueChangedEvent = (BluetoothGattValueChangedEvent) 
                    Marshal.PtrToStructure(lpEventOutParameter, typeof(BluetoothGattValueChangedEvent));
                
                if (gattValueChangedEvent.ChangedAttributeHandle == m_hNotificationCharacteristic)
                {
                    NotificationCharacteristicValueChanged(gattValueChangedEvent.CharacteristicValueDataSize, gattValueChangedEvent.CharacteristicValue);
                }
            }
        }
       
        #endregion
    }
}
