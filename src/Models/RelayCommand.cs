/*
 * Runs a parameterless action and ignores any CommandParameter. CanExecute always returns true, so
 * bound controls never disable.
 */
using System;
using System.Windows.Input;

namespace ChessFrontEnd.Models
{
    public class RelayCommand : ICommand
    {
        public event EventHandler? CanExecuteChanged;

        public Action Method { get; set; }
        public RelayCommand(Action method)
        {
            this.Method = method;
        }

        public bool CanExecute(object? parameter)
        {
            return true;
        }

        public void Execute(object? parameter)
        {
            Method?.Invoke();
        }
    }
}
