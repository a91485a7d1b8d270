/*
 * Wraps a delegate as a WPF command that hands it the binding's CommandParameter. CanExecute is
 * always true and CanExecuteChanged is never raised, so bound controls stay enabled.
 */
using System;
using System.Windows.Input;

namespace ChessFrontEnd.Models
{
    public class ParameterCommand : ICommand
    {
        public event EventHandler? CanExecuteChanged;

        public Action<object> Method { get; set; }
        public ParameterCommand(Action<object> method)
        {
            this.Method = method;
        }

        public bool CanExecute(object? parameter)
        {
            return true;
        }

        public void Execute(object? parameter)
        {
            Method?.Invoke(parameter);
        }
    }
}
