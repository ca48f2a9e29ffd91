using System;
using System.Windows.Input;

namespace Yandex.MVVM
{
	/// <summary>
	/// A command that runs an action with its parameter.
	/// </summary>
	public class RelayCommand<T> : ICommand
	{
		private readonly Action<T> _execute;
		private readonly Func<T, bool> _canExecute;

		public RelayCommand(Action<T> execute, Func<T, bool> canExecute = null)
		{
			_execute = execute;
			_canExecute = canExecute;
		}

		public event EventHandler CanExecuteChanged;

		public bool CanExecute(object parameter)
		{
			return _canExecute == null || _canExecute(parameter == null ? default(T) : (T)parameter);
		}

		public void Execute(object parameter)
		{
			if (CanExecute(parameter))
				_execute(parameter == null ? default(T) : (T)parameter);
		}

		public void OnCanExecuteChanged(EventArgs e)
		{
			var handler = CanExecuteChanged;
			if (handler != null)
				handler(this, e);
		}
	}
}
