/*
 * Backs the tray icon's bindings. It exposes the current TrayState, whose setter raises
 * PropertyChanged, and one command per menu item. Most commands pass a URL from UrlController to
 * Process.Start. The opt-in command starts a local executable when DcaHelper reports one is
 * available, and opens a web page otherwise. Exit shuts down the application. The check and opt-in
 * items are enabled only when Common.IsRequiredDotNetVersionInstalled returns true.
 */
using DSATray.TrayCommunicationService;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Helpers;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using static Intel.DSA.CommonCore.Global;

namespace DSATray.ViewModels
{
    public class NotifyIconViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string NotifyIconGuid => "067f7a07-0169-4536-9dbf-4c639f47927a";

        private TrayState _trayIconState;
        /// <summary>
        /// Both enabled flags call the version check each time a binding reads them; no result is
        /// cached.
        /// </summary>
        public bool IsCheckMenuItemEnabled => Common.IsRequiredDotNetVersionInstalled();
        public bool IsOptInMenuItemEnabled => Common.IsRequiredDotNetVersionInstalled();

        /// <summary>
        /// Each read of a command property builds a new DelegateCommand. The URL is resolved only
        /// when the command runs, so a language change made since is honoured.
        /// </summary>
        public ICommand CheckForDriversCommand
        {
            get
            {
                return new DelegateCommand
                {
                    CommandAction = () => { Process.Start(UrlController.GetDsaUrl()); }
                };
            }
        }

        public ICommand FrequentlyAskQuestionsCommand
        {           
            get
            {
                return new DelegateCommand
                {
                    CommandAction = () => { Process.Start(UrlController.GetFaqUrl()); }
                };
            }
        }

        public ICommand GetSupportCommand
        {
            get
            {
                return new DelegateCommand
                {
                    CommandAction = () => { Process.Start(UrlController.GetSupportUrl()); }
                };
            }
        }

        public ICommand DcaToggleOptInCommand
        {
            get
            {
                return new DelegateCommand
                {
                    CommandAction = () =>
                    {
                        // Failures here, such as a missing executable or no handler for the URL,
                        // are caught and logged, whereas the other commands do not catch.
                        try
                        {
                            string command;
                            if (DcaHelper.IsDcaAvailable())
                            {
                                command = DcaHelper.DcaExecutablePath();
                            }
                            else
                            {
                                command = UrlController.GetIcipUrl();
                            }
                            Process.Start(command);
                        }
                        catch (Exception e)
                        {
                            Logging.TraceError("Unable to run ICIP Command", e, GetType(), "DcaToggleOptInCommand");
                        }
                    }
                };
            }
        }

        public ICommand ExitCommand
        {
            get
            {
                return new DelegateCommand
                {
                    CommandAction = () => { Application.Current.Shutdown(); }
                };
            }
            
        }
        
        public TrayState TrayIconState
        {
            get
            {
                return _trayIconState;
            }
            set
            {
                // The change notification is raised on every set, even when the value is
                // unchanged.
                _trayIconState = value;
                RaisePropertyChanged("TrayIconState");
            }
        }
   
        protected void RaisePropertyChanged(string propertyName)
        {
            // With no subscribers attached, nothing is raised.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
