namespace Lanlavik.PV.Core
{
    using System;
    using System.Windows;

    /// <summary>
    /// A message a module asks its form to show (a resource key and the arguments of its text); the form gives back the
    /// user's answer in <see cref="Result"/>.
    /// </summary>
    public class DialogBoxEventArgs : EventArgs
    {
        public string Resource { get; set; }

        public string[] Parameters { get; set; }

        public MessageBoxResult Result { get; set; }
    }
}
