using System;
using System.Windows.Input;

namespace ObvoTor.ViewModels
{
	/// <summary>
	/// A command that runs an action; without canExecute it can always run. WPF asks CanExecute
	/// again whenever the CommandManager suggests it.
	/// </summary>
	public class RelayCommand : ICommand
	{
		private readonly Action _execute;
		private readonly Func<Boolean> _canExecute;

		public RelayCommand (Action execute, Func<Boolean> canExecute = null)
		{
			_execute = execute;
			_canExecute = canExecute;
		}

		public event EventHandler CanExecuteChanged
		{
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}

		public Boolean CanExecute (Object parameter)
		{
			return _canExecute == null || _canExecute ();
		}

		public void Execute (Object parameter)
		{
			_execute ();
		}
	}
}
