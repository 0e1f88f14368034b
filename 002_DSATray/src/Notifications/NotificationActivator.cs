/*
 * Declares the COM callback interface that Windows calls when a notification is activated, and the
 * struct that carries each user input key/value pair. The public Activate implements that
 * interface. It receives the invoked argument string and the input array, wraps the array in
 * NotificationUserInput and forwards to the abstract OnActivated. Subclasses implement OnActivated
 * and are registered as COM classes.
 */
using System;
using System.Runtime.InteropServices;

namespace DSATray.Notifications
{
    public abstract class NotificationActivator : NotificationActivator.INotificationActivationCallback
    {
        [Serializable]
        public struct NOTIFICATION_USER_INPUT_DATA
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string Key;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string Value;
        }

        [Guid("53E31837-6600-4A81-9395-75CFFE746F94")]
        [ComVisible(true)]
        [ComImport]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface INotificationActivationCallback
        {
            /// <summary>
            /// SizeParamIndex is zero-based, so 3 means the array length is taken from dataCount.
            /// </summary>
            void Activate(
                    [In, MarshalAs(UnmanagedType.LPWStr)]
                    string appUserModelId,
                    [In, MarshalAs(UnmanagedType.LPWStr)]
                    string invokedArgs,
                    [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)]
                    NOTIFICATION_USER_INPUT_DATA[] data,
                    [In, MarshalAs(UnmanagedType.U4)]
                    uint dataCount);
        }

        public void Activate(string appUserModelId, string invokedArgs, NOTIFICATION_USER_INPUT_DATA[] data, uint dataCount)
        {
            // The argument order changes here: invokedArgs comes first and appUserModelId last,
            // and dataCount is not passed on.
            OnActivated(invokedArgs, new NotificationUserInput(data), appUserModelId);
        }

        public abstract void OnActivated(string arguments, NotificationUserInput userInput, string appUserModelId);
    }
}
