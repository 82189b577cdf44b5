using System;
using System.Windows;
using System.Windows.Input;
using System.Diagnostics;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Collections.Generic;
using torderel.ViewModel.Command;

namespace torderel.ViewModel
{
    /// <summary>
    /// Common base for the view models: translated strings, a close request, change notification
    /// and message boxes.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// çlass constructor
        /// </summary>
        public BaseViewModel()
        {
            Strings = AnchorSettings.Instance.Strings;
            CloseWindowCommand = new VoidCommand(CloseWindow);
        }

        #region properties
        /// <summary>
        /// Closing window event command
        /// </summary>
        public event EventHandler OnRequestClose;

        /// <summary>
        /// Command fo closing window
        /// </summary>
        [XmlIgnore]
        public ICommand CloseWindowCommand { get; private set; }

        /// <summary>
        /// Strings translation
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, string> Strings { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        /// <summary>
        /// Close divided wiindow
        /// </summary>
        protected void CloseWindow()
        {
            // Does nothing unless the view has subscribed to OnRequestClose.
            if (OnRequestClose != null) OnRequestClose(this, new EventArgs());
        }

        /// <summary>
        /// Invoke when data bindings cause changes
        /// </summary>
        protected void RaisePropertyChangedEvent(string propertyName)
        {
            // The handler is copied to a local, so an unsubscribe between the check and the call
            // cannot leave it null.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Open file using OS relative application
        /// </summary>
        protected void OpenFile(string fileName)
        {
            try
            {
                // Process.Start opens the file in the application the OS associates with its type.
                // Failures are shown here, not thrown, so callers' catch blocks never see them.
                Process.Start(fileName);
            }
            catch (Exception ex)
            {
                ShowErrorMsg(ex.Message);
            }
        }

        /// <summary>
        /// Show error message
        /// </summary>
        protected void ShowErrorMsg(string msg)
        {
            // The caption is fixed and does not come from Strings.
            MessageBox.Show(msg, "Chyba", MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        /// <summary>
        /// Show info message
        /// </summary>
        protected void ShowInfoMsg(string msg)
        {
            MessageBox.Show(msg, "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
    }
}
