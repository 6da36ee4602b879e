using System;
using System.Diagnostics;
using System.Windows.Input;

namespace TalveTor
{
	/// <summary>
	/// Implementor for the ICommand Interface
	/// </summary>
	public class LanreLixRelayCommand : ICommand
	{
		readonly Action<Object> execute;
		readonly Predicate<Object> canExecute;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="execute"></param>
		public LanreLixRelayCommand(Action<Object> execute) : this(execute, null) { }

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="execute"></param>
		/// <param name="canExecute"></param>
		public LanreLixRelayCommand(Action<Object> execute, Predicate<Object> canExecute)
		{
			if (execute == null)
			{
				throw new ArgumentNullException("execute");
			}
			this.execute = execute;
			this.canExecute = canExecute;
		}

		/// <summary>
		/// Delegate to execute
		/// </summary>
		/// <param name="parameter"></param>
		public void Execute(Object parameter)
		{
			execute(parameter);
		}

		/// <summary>
		/// Delegate to determine if a command can be executed
		/// </summary>
		/// <param name="parameter"></param>
		/// <returns></returns>
		[DebuggerStepThrough]
		public Boolean CanExecute(Object parameter)
		{
			// A command built without a predicate is always executable, and the parameter is
			// handed to the predicate unchanged, null included.
			return canExecute == null ? true : canExecute(parameter);
		}

		public event EventHandler CanExecuteChanged
		{
			// Handlers go to CommandManager.RequerySuggested, so WPF re-queries CanExecute on its
			// own input and focus changes; this class never raises the event itself.
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}
	}
}
