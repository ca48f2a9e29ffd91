using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;

namespace Yandex.Money.WP.View.Dialogs
{
    public class DialogControlBase : UserControl
    {
        // событие, сообщающее, что диалоговое окно закрылось и пора закрыть PopupDialog
        public event EventHandler ControlClosed;

        // событие, сообщающее, что результат диалогового окна изменился,
        // в диалоговом окне можно нажать OK (или вызвать его иным способом)
        public event EventHandler ResultChanged;

        // результат диалогового окна, по умолчанию - null
        // при возвращении true из OnPopupResult в PopupDialog.PopupResult будет значение Result 
        public virtual Object Result
        {
            // By default there is no result, so the dialog's OK step has nothing to return.
            get { return null; }
        }

        // показывает - был ли получен результат от пользователя
        // если Result == null, то HasResult не обязательно возвращает false
        public virtual bool HasResult
        {
            get { return false; }
        }

        // вызывает ControlClosed. должен вызываться наследниками вместо ControlClosed(this,e)
        protected void OnControlClosed(EventArgs e)
        {
            // The handler is checked first because raising an event with no subscribers would
            // throw NullReferenceException.
            if (ControlClosed != null)
                ControlClosed(this, e);
        }

        // вызывает ResultChanged. должен вызываться наследниками вместо ResultChanged(this,e)
        protected void OnResultChanged(EventArgs e)
        {
            if (ResultChanged != null)
                ResultChanged(this, e);
        }
    }
}
