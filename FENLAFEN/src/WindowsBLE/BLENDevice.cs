/*
 * Connects to a Bluetooth LE device through the Win32 GATT API. FindDevices lists present device
 * interfaces through SetupDi. Open then opens a device path, finds a service whose characteristics
 * match four known UUIDs, registers a value-changed callback on the card data characteristic and
 * subscribes to its notifications. These steps must run in that order because each one uses a
 * handle or characteristic stored by the step before it. Value changes travel from
 * GattEventCallback through NotificationCharacteristicValueChanged to the caller's handler, while
 * reads and writes go through the service handle. Close and Dispose release the event
 * registration, the service handle and the device handle in that order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

using FENLAFEN.Win32;
using static FENLAFEN.Win32.Win32BLE;
using static FENLAFEN.Win32.Win32Device;

namespace FENLAFEN.WindowsBLE
{
    /// <summary>
    /// Holds one connection at a time: the handles and characteristics below are instance fields
    /// that each Open overwrites.
    /// </summary>
    abstract class BLENDevice : Win32Device, IDisposable
    {
        #region Data Members

        /// <summary>
        /// Last connection state passed to the state handler; only SetState changes it.
        /// </summary>
        private bool m_state = false;
        private string m_devicePath;
        private string m_deviceID;

        /// <summary>
        /// Each handle is IntPtr.Zero while nothing is held. Close and Dispose test for zero before
        /// releasing a handle and reset it to zero afterwards, so calling them twice releases
        /// nothing a second time.
        /// </summary>
        private IntPtr m_hDevice = IntPtr.Zero;
        private IntPtr m_hGattService = IntPtr.Zero;
        private IntPtr m_hGattEvent = IntPtr.Zero;
        /// <summary>
        /// Attribute handle of the characteristic registered for value-changed events;
        /// GattEventCallback drops events for any other handle.
        /// </summary>
        private uint m_hNotificationCharacteristic;

        /// <summary>
        /// Set by GetGattService from characteristics whose UUIDs match the device constants; they
        /// keep default values until a match is seen.
        /// </summary>
        protected BthLeGattCharacteristic m_notificationCharacteristic;
        protected BthLeGattCharacteristic m_cardDataCharacteristic;
        protected BthLeGattCharacteristic m_readStatusCharacteristic;
        protected BthLeGattCharacteristic m_commandDataCharacteristic;

        public BthLeGattEventCallback m_gattEventCallBack;

        /// <summary>
        /// Supplied by Open and may be null; with no handler, state changes and notifications are
        /// not reported.
        /// </summary>
        protected Action<bool> m_stateChangedEventHandler;
        protected Action<byte[]> m_notificationReceivedEventHandler;

        /// <summary>
        /// Static, so it refers to the most recently constructed instance of any derived class;
        /// Dispose sets it back to null.
        /// </summary>
        private static BLENDevice ThisInstance;

        /// <summary>
        /// Static and reassigned by every constructor, so all instances share the lock created by
        /// the latest construction.
        /// </summary>
        public static ReaderWriterLockSlim m_dataLock;
        #endregion

        #region IDisposable

        public BLENDevice()
        {
            m_dataLock = new ReaderWriterLockSlim();
            ThisInstance = this;
        }

        /// <summary>
        /// Clears the static instance reference before releasing handles; unlike Close, it does not
        /// report a state change to the handler.
        /// </summary>
        public void Dispose()
        {
            ThisInstance = null;
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Unregisters the value-changed event, then releases the two handles.
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            // The event registration was made on the service handle, so it is removed before that
            // handle is closed below.
            if (m_hGattEvent != IntPtr.Zero)
            {
                BluetoothGATTUnregisterEvent(m_hGattEvent, 0);
                m_hGattEvent = IntPtr.Zero;
            }

            if (m_hGattService != IntPtr.Zero)
            {
                CloseHandle(m_hGattService);
                m_hGattService = IntPtr.Zero;
            }

            if (m_hDevice != IntPtr.Zero)
            {
                CloseHandle(m_hDevice);
                m_hDevice = IntPtr.Zero;
            }
        }

        #endregion

        #region Public

        /// <summary>
        /// Releases in the same order as Dispose and then reports the disconnected state. Open also
        /// calls it to undo a partial open. It returns true whether or not anything was held.
        /// </summary>
        public bool Close()
        {
            if (m_hGattEvent != IntPtr.Zero)
            {
                uint Flags = 0;
                BluetoothGATTUnregisterEvent(m_hGattEvent, Flags);
                m_hGattEvent = IntPtr.Zero;
            }

            if (m_hGattService != IntPtr.Zero)
            {
                CloseHandle(m_hGattService);
                m_hGattService = IntPtr.Zero;
            }

            if (m_hDevice != IntPtr.Zero)
            {
                CloseHandle(m_hDevice);
                m_hDevice = IntPtr.Zero;
            }

            SetState(false);
            return true;
        }

        /// <summary>
        /// Stores the path, ID and handlers, then runs four steps, each needing the previous
        /// result: open the device, find the service and its characteristics, register the
        /// callback, and subscribe through the descriptor. The first failure skips the remaining
        /// steps and calls Close. A failed Open therefore holds no handles and sends false to the
        /// state handler; success sends true.
        /// </summary>
        public bool Open(string devicePath, string deviceID,
            Action<bool> stateChangedEventHandler, Action<byte[]> notificationReceivedEventHandler)
        {
            bool bSuccess = false;

            m_devicePath = devicePath;
            m_deviceID = deviceID;
            m_stateChangedEventHandler = stateChangedEventHandler;
            m_notificationReceivedEventHandler = notificationReceivedEventHandler;

            m_hDevice = OpenFile(m_devicePath);

            if (m_hDevice != IntPtr.Zero)
            {
                bSuccess = true;
            }

            if (bSuccess)
            {
                bSuccess = GetGattService(m_hDevice, m_deviceID);
            }

            if (bSuccess)
            {
                // Both registration and subscription use the card data characteristic, so the
                // notifications that reach the handler come from it.
                bSuccess = RegisterGattCallback(m_cardDataCharacteristic);
            }

            if (bSuccess) {
                bSuccess = RegisterGattDescriptorEvent(m_cardDataCharacteristic);
            }

            if (bSuccess)
            {
                SetState(bSuccess);
            } else {
                Close();
            }

            return bSuccess;
        }

        /// <summary>
        /// Both the stored state and the report depend on a handler: with none set, m_state keeps
        /// its previous value.
        /// </summary>
        private void SetState(bool state)
        {
            if (m_stateChangedEventHandler != null)
            {
                m_state = state;
                m_stateChangedEventHandler(m_state);
            }
        }
        #endregion

        #region Private

        /// <summary>
        /// Returns whatever CreateFile yields; callers treat IntPtr.Zero as failure.
        /// </summary>
        protected IntPtr OpenFile(string path)
        {
            IntPtr hFile = IntPtr.Zero;

            //Opens the file; if it is a device, establishes shared access to read and write to 
            // the device.
            hFile = CreateFile(path,
                GENERIC_READ | GENERIC_WRITE, // Write and read type access to the device
                FILE_SHARE_READ | FILE_SHARE_WRITE, // Share access
                IntPtr.Zero, // Default Security
                OPEN_EXISTING, // Open only if it exists.
                0, // No overlapped IO - So calls block
                IntPtr.Zero); // No template file

            return hFile;
        }

        /// <summary>
        /// Uses the two-call pattern: a call with an empty buffer reports the service count, then a
        /// second call fills an unmanaged array of that many structures. Services are scanned from
        /// last to first, and each one's characteristics are fetched the same way and compared with
        /// four UUIDs. The first service that has all four opens the service handle from
        /// m_devicePath, which must be set before this call, and ends the scan.
        /// </summary>
        protected bool GetGattService(IntPtr hDevice, string deviceID)
        {
            bool bSuccess = false;
            UInt16 nGattSvcCount = 0;
            // The result of this sizing call is not checked; only the reported count decides
            // whether to continue.
            uint Result = BluetoothGATTGetServices(hDevice, 0, IntPtr.Zero, ref nGattSvcCount, 0);

            if (nGattSvcCount > 0)
            {
                UInt16 nSvc = 0;
                BthLeGattService[] gattBuffer = new BthLeGattService[nGattSvcCount];
                // Size is the marshalled size of one structure times the count; if one structure
                // took 40 bytes, three services would need 120.
                IntPtr attBuffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BthLeGattService)) * nGattSvcCount);

                try
                {
                    Result = BluetoothGATTGetServices(hDevice, nGattSvcCount, attBuffer, ref nSvc, 0);
                    if (Result == 0 && nSvc > 0)
                    {
                        for (int i = 0; i < nSvc; ++i)
                        {
                            // Structure i starts at the base address plus i times the structure
                            // size.
                            IntPtr sub = attBuffer + Marshal.SizeOf(typeof(BthLeGattService)) * i;
                            gattBuffer[i] = (BthLeGattService)Marshal.PtrToStructure(sub, typeof(BthLeGattService));
                        }
                    }

                    if (nSvc > 0)
                    {
                        string servicePath = "";
                        // Scanning backwards means that the later service wins when more than one
                        // qualifies.
                        for (int i = nSvc - 1; i >= 0; --i)
                        {
                            servicePath = m_devicePath;

                            if (servicePath != null && servicePath.Length > 0)
                            {
                                UInt16 nCharCount = 0;
                                IntPtr sub = attBuffer + Marshal.SizeOf(typeof(BthLeGattService)) * i;
                                // Passes a pointer into the unmanaged service array, so that array
                                // must stay allocated for the whole loop; the outer finally frees
                                // it.
                                Result = BluetoothGATTGetCharacteristics(hDevice, sub, 0, IntPtr.Zero, ref nCharCount, 0);

                                if (nCharCount > 0)
                                {
                                    BthLeGattCharacteristic[] charBuffer = new BthLeGattCharacteristic[nCharCount];
                                    UInt16 nChar = 0;
                                    IntPtr charBufferIntPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BthLeGattCharacteristic)) * nCharCount);

                                    try
                                    {
                                        Result = BluetoothGATTGetCharacteristics(hDevice, sub, nCharCount, charBufferIntPtr, 
                                            ref nChar, 0);

                                        if (Result == 0 && nChar > 0)
                                        {
                                            bool bCmdDataFound = false;
                                            bool bCardDataFound = false;
                                            bool bNotifyDataFound = false;
                                            bool bReadStatusFound = false;

                                            for (int j = 0; j < nChar; ++j)
                                            {
                                                IntPtr charBufferStruct = charBufferIntPtr +
                                                    Marshal.SizeOf(typeof(BthLeGattCharacteristic)) * j;
                                                charBuffer[j] = (BthLeGattCharacteristic)Marshal.PtrToStructure(charBufferStruct,
                                                    typeof(BthLeGattCharacteristic));

                                                // Matches are stored as soon as they are seen; only
                                                // the all-four check below decides whether this
                                                // service is kept.
                                                if (charBuffer[j].CharacteristicUuid.LongUuid.Equals(MTDeviceConstants.UUID_SCRA_BLE_DEVICE_COMMAND_DATA))
                                                {
                                                    this.m_commandDataCharacteristic = charBuffer[j];
                                                    bCmdDataFound = true;
                                                }

                                                if (charBuffer[j].CharacteristicUuid.LongUuid.Equals(MTDeviceConstants.UUID_SCRA_BLE_DEVICE_CARD_DATA))
                                                {
                                                    this.m_cardDataCharacteristic = charBuffer[j];
                                                    bCardDataFound = true;
                                                }

                                                if (charBuffer[j].CharacteristicUuid.LongUuid.Equals(MTDeviceConstants.UUID_SCRA_BLE_DEVICE_NOTIFY_DATA))
                                                {
                                                    this.m_notificationCharacteristic = charBuffer[j];
                                                    bNotifyDataFound = true;
                                                }

                                                if (charBuffer[j].CharacteristicUuid.LongUuid.Equals(MTDeviceConstants.UUID_SCRA_BLE_DEVICE_READ_STATUS))
                                                {
                                                    this.m_readStatusCharacteristic = charBuffer[j];
                                                    bReadStatusFound = true;
                                                }
                                            }

                                            // The service handle is opened only when all four
                                            // characteristics were found in this same service.
                                            if (bCmdDataFound == true)
                                            {
                                                if (bCardDataFound == true)
                                                {
                                                    if (bNotifyDataFound == true)
                                                    {
                                                        if (bReadStatusFound == true)
                                                        {
                                                            this.m_hGattService = OpenFile(servicePath);
                                                            if (this.m_hGattService != IntPtr.Zero)
                                                            {
                                                                bSuccess = true;
                                                                // This break leaves the service loop, and both
                                                                // finally blocks still free their unmanaged buffers.
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    finally
                                    {
                                        Marshal.FreeHGlobal(charBufferIntPtr);
                                    }
                                }
                            }
                        }
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(attBuffer);
                }
            }

            return bSuccess;
        }

        /// <summary>
        /// Registers for value-changed events on one characteristic through the service handle, so
        /// GetGattService must have succeeded first. On success it keeps the event handle for
        /// unregistering later and the characteristic's attribute handle for filtering in
        /// GattEventCallback.
        /// </summary>
        protected bool RegisterGattCallback(BthLeGattCharacteristic characteristic)
        {
            bool success = false;
            int CharStructureSize = Marshal.SizeOf(typeof(BluetoothGattValueChangedEventRegistration));
            int CharListBuffer = Marshal.SizeOf(typeof(BthLeGattCharacteristic));

            BluetoothGattValueChangedEventRegistration eventRegistration = new BluetoothGattValueChangedEventRegistration();
            eventRegistration.NumCharacteristics = 1;
            eventRegistration.Characteristics = characteristic;

            // No context pointer is passed; the callback reaches instance state through the
            // delegate's target object.
            IntPtr CallbackContext = new IntPtr(0);
            IntPtr CallBackHandle = new IntPtr(0);
            uint Flags = 2;

            //The callback method needs to be a member variable, otherwise it might get garbage 
            // collected. 
            m_gattEventCallBack = new BthLeGattEventCallback(GattEventCallback);

            uint Result = BluetoothGATTRegisterEvent(m_hGattService,
                BthLeGattEventType.CharacteristicValueChangedEvent,
                ref eventRegistration,
                m_gattEventCallBack,
                CallbackContext,
                ref CallBackHandle,
                Flags);

            if (Result == 0)
            {
                m_hGattEvent = CallBackHandle;
                m_hNotificationCharacteristic = characteristic.AttributeHandle;
                success = true;
            }
            else
            {
                // A failed registration returns false, and m_hGattEvent then stays zero.
                int nErr = Marshal.GetLastWin32Error();
                if (nErr > 0)
                {
                    success = false;
                }
            }

            return success;
        }

        /// <summary>
        /// Fetches the characteristic's descriptors with the two-call pattern and writes a client
        /// characteristic configuration value that turns notifications on and indications off. The
        /// characteristic is copied into unmanaged memory because the descriptor query takes a
        /// pointer. Returns true only when the write succeeds; with no descriptors it returns
        /// false, which makes Open fail.
        /// </summary>
        protected bool RegisterGattDescriptorEvent(BthLeGattCharacteristic characteristic) {
            bool success = false;
            UInt16 nDescCount = 0;
            IntPtr pDescBuf = new IntPtr(0);
            uint Flags = 2;

            IntPtr attrib = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BthLeGattCharacteristic)));
            Marshal.StructureToPtr(characteristic, attrib, false);

            uint Result = BluetoothGATTGetDescriptors(m_hGattService, attrib, 0, pDescBuf, ref nDescCount, Flags);
            if (nDescCount > 0)
            {
                BthLeGattDescriptor[] Desc = new BthLeGattDescriptor[nDescCount];
                IntPtr pDesc = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BthLeGattDescriptor)) * nDescCount);
                try
                {
                    UInt16 nDesc = 0;
                    Result = BluetoothGATTGetDescriptors(m_hGattService, attrib, nDescCount, pDesc, ref nDesc, Flags);

                    if (nDesc > 0)
                    {
                        // Only the first descriptor returned is read and written; any others are
                        // ignored.
                        Desc[0] = (BthLeGattDescriptor)Marshal.PtrToStructure(pDesc,
                                        typeof(BthLeGattDescriptor));

                        BthLeGattDescriptorValue DescValue = new BthLeGattDescriptorValue();

                        DescValue.DescriptorType = BthLeGattDescriptorType.ClientCharacteristicConfiguration;
                        DescValue.ClientCharacteristicConfiguration.IsSubscribeToNotification = 1;
                        DescValue.ClientCharacteristicConfiguration.IsSubscribeToIndication = 0;

                        Result = BluetoothGATTSetDescriptorValue(
                                    m_hGattService,
                                    ref Desc[0],
                                    ref DescValue,
                                    Flags);

                        if (Result == 0)
                        {
                            success = true;
                        }
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(pDesc);
                }
            }

            Marshal.FreeHGlobal(attrib);

            return success;
        }

        /// <summary>
        /// Read the current value of a GATT characteristic
        /// </summary>
        public byte[] ReadCharacteristicValue(BthLeGattCharacteristic characteristic)
        {
            byte[] data = null;
            UInt16 nSize = 0;

            IntPtr attrib = Marshal.AllocHGlobal(Marshal.SizeOf(characteristic));
            Marshal.StructureToPtr(characteristic, attrib, false);

            uint Result = BluetoothGATTGetCharacteristicValue(m_hGattService, attrib, 0,
                IntPtr.Zero, ref nSize, 4);

            if (nSize > 0)
            {
                IntPtr value = Marshal.AllocHGlobal(nSize);

                try
                {
                    UInt16 nBytes = 0;
                    Result = BluetoothGATTGetCharacteristicValue(m_hGattService, attrib, nSize, value, ref nBytes,
                        4);

                    if (nBytes > 0)
                    {
                        BthLeGattCharacteristicValue gattValue = (BthLeGattCharacteristicValue)Marshal.PtrToStructure(value,
                            typeof(BthLeGattCharacteristicValue));
                        // DataSize from the returned structure, not nBytes, decides how many bytes
                        // are copied out.
                        int iLength = (int)gattValue.DataSize;
                        if (iLength > 0)
                        {
                            data = new byte[iLength];
                            Array.Copy(gattValue.Data, 0, data, 0, iLength);
                        }
                    }
                }
                finally { Marshal.FreeHGlobal(value); }
            }

            Marshal.FreeHGlobal(attrib);

            return data;
        }

        /// <summary>
        /// Writes the value of a GATT characteristic
        /// </summary>
        public bool WriteCharacteristicValue(BthLeGattCharacteristic characteristic, byte[] data)
        {
            bool bReturnValue = false;

            if (data != null && data.Length > 0)
            {
                int iLength = data.Length;

                int iBufferLength = Marshal.SizeOf(typeof(UInt32)) + iLength;
                IntPtr pCharValue = Marshal.AllocHGlobal(iBufferLength);

                try
                {
                    Marshal.WriteInt32(pCharValue, iLength);

                    IntPtr pData = pCharValue + Marshal.SizeOf(typeof(UInt32));

                    Marshal.Copy(data, 0, pData, iLength);

                    uint Result = BluetoothGATTSetCharacteristicValue(m_hGattService, ref characteristic,
                        pCharValue, 0, 2);

                    if (Result == 0)
                    {
                        bReturnValue = true;
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(pCharValue);
                }
            }

            return bReturnValue;
        }

        /// <summary>
        /// These four helpers use the characteristics found by GetGattService and the service
        /// handle, so they need a successful Open first.
        /// </summary>
        public byte[] ReadCardData()
        {
            return ReadCharacteristicValue(m_cardDataCharacteristic);
        }

        public byte[] ReadCommandData()
        {
            return ReadCharacteristicValue(m_commandDataCharacteristic);
        }

        /// <summary>
        /// Writes to the read-status characteristic, not the command one.
        /// </summary>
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

        /// <summary>
        /// Lists devices that expose the given interface class and returns one entry per interface
        /// with a non-blank path, so a device with two such interfaces yields two entries with the
        /// same names and IDs. The outer loop raises the device index until enumeration returns
        /// false. The inner loop does the same for that device's interface indexes. The device list
        /// is destroyed in finally even if a property read throws.
        /// </summary>
        public static List<BLEDeviceInformation> FindDevices(Guid interfaceUUID)
        {
            List<BLEDeviceInformation> FoundDevices = new List<BLEDeviceInformation>();
            int nCount = 0;
            int index = 0;
            IntPtr hDevInfoSet;

            hDevInfoSet = SetupDiGetClassDevsW(ref interfaceUUID, null, IntPtr.Zero, DIGCF_PRESENT | DIGCF_DEVICEINTERFACE);

            try
            {
                Win32Device.DevInfoData devInfoData = new Win32Device.DevInfoData
                {
                    Size = (uint)Marshal.SizeOf(typeof(Win32Device.DevInfoData))
                };

                Win32Device.DeviceInterfaceData deviceInterfaceData = new Win32Device.DeviceInterfaceData
                {
                    Size = Marshal.SizeOf(typeof(Win32Device.DeviceInterfaceData))
                };

                string nodeName = "";

                while (SetupDiEnumDeviceInfo(hDevInfoSet, (uint)nCount, ref devInfoData))
                {
                    UInt32 nRequiredSize = 0;
                    // The instance ID is read into a fixed 2048-byte buffer, and the string is
                    // built from one character fewer than the required size so that the
                    // terminating character is dropped.
                    int bufSize = 2048;
                    IntPtr pBuf = Marshal.AllocHGlobal(bufSize);
                    if (Win32Device.SetupDiGetDeviceInstanceId(hDevInfoSet, ref devInfoData, pBuf, (uint)bufSize, ref nRequiredSize) == true)
                    {
                        if (nRequiredSize > 0)
                        {
                            nodeName = Marshal.PtrToStringAnsi(pBuf, (int)nRequiredSize - 1);
                        }
                    }
                    Marshal.FreeHGlobal(pBuf);

                    // The interface index restarts at zero for each device.
                    index = 0;

                    while (SetupDiEnumDeviceInterfaces(hDevInfoSet, ref devInfoData, ref interfaceUUID, (uint)index,
                        ref deviceInterfaceData))
                    {
                        string devicePath = Win32DeviceHelper.GetDevicePath(hDevInfoSet, ref deviceInterfaceData);

                        if (!String.IsNullOrWhiteSpace(devicePath))
                        {
                            BLEDeviceInformation detectedDevice = new BLEDeviceInformation();
                            detectedDevice.DevicePath = devicePath;
                            detectedDevice.FriendlyName = Win32DeviceHelper.GetDeviceRegistryProperty(hDevInfoSet, ref devInfoData,
                                SPDRP_FRIENDLYNAME);
                            detectedDevice.HardwareId = Win32DeviceHelper.GetDeviceRegistryProperty(hDevInfoSet, ref devInfoData,
                                SPDRP_HARDWAREID);
                            detectedDevice.InstanceId = nodeName;

                            Win32Device.DevPropKey propertyKey = DEVPKEY_Device_Parent_InstanceId;
                            detectedDevice.ParentInstanceId = Win32DeviceHelper.GetDeviceProperty(hDevInfoSet, ref devInfoData, ref propertyKey);
                            FoundDevices.Add(detectedDevice);
                        }
                        // Increment index for next device interface enum
                        index++;
                    }
                    nCount++;
                }
            }
            finally
            {
                // Always clean up
                SetupDiDestroyDeviceInfoList(hDevInfoSet);
            }
            return FoundDevices;
        }
        
        /// <summary>
        /// Ignores calls with a null size or data pointer and forwards only non-empty data to the
        /// handler.
        /// </summary>
        protected void NotificationCharacteristicValueChanged(IntPtr dataValueSize, IntPtr lpDataValue)
        {
            if ((dataValueSize != IntPtr.Zero) && (lpDataValue != IntPtr.Zero))
            {
                BthLeGattCharacteristicValue buffer = MarshalIntPtrToCharacteristicValue(lpDataValue);
                byte[] notification = buffer.Data;
                if (m_notificationReceivedEventHandler != null && notification!=null && notification.Length > 0)
                {
                    m_notificationReceivedEventHandler(notification);
                }
            }
        }

        /// <summary>
        /// Runs when the native stack reports an event. Other event types, and value changes for
        /// other attribute handles, are dropped, so only the characteristic registered in
        /// RegisterGattCallback reaches the handler.
        /// </summary>
        internal void GattEventCallback(BthLeGattEventType nEventType, IntPtr lpEventOutParameter, IntPtr lpContext)
        {
            if (nEventType == BthLeGattEventType.CharacteristicValueChangedEvent)
            {
                BluetoothGattValueChangedEvent obj = (BluetoothGattValueChangedEvent)Marshal.PtrToStructure(lpEventOutParameter,
                    typeof(BluetoothGattValueChangedEvent));

                if (obj.ChangedAttributeHandle == m_hNotificationCharacteristic)
                {
                    NotificationCharacteristicValueChanged(obj.CharacteristicValueDataSize, obj.CharacteristicValue);
                }
            }
        }

        #endregion
    }
}
