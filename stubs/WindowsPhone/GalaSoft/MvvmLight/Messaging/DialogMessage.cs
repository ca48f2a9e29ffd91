// Stands in for the phone build of MVVM Light's GalaSoft.MvvmLight.Messaging.DialogMessage (not in the served netstandard package).
using System;
using System.Windows;

namespace GalaSoft.MvvmLight.Messaging
{
    public class DialogMessage
    {
        private readonly Action<MessageBoxResult> _callback;

        public DialogMessage(string content, Action<MessageBoxResult> callback)
        {
            Content = content;
            _callback = callback;
        }

        public string Content { get; private set; }

        public string Caption { get; set; }

        public MessageBoxButton Button { get; set; }

        public void ProcessCallback(MessageBoxResult result)
        {
            if (_callback != null)
                _callback(result);
        }
    }
}
