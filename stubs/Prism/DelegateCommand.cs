// Stand-in for Prism.Commands.DelegateCommand of the Prism package, which no registry here serves.
// Only the members that ChromaAlerts calls; on Windows the real package replaces it.
using System;
using System.Windows.Input;

namespace Prism.Commands
{
    public class DelegateCommand : ICommand
    {
        private readonly Action executeMethod;

        public DelegateCommand(Action executeMethod)
        {
            this.executeMethod = executeMethod;
        }

        // The command can always run, so it never changes; the event exists for ICommand.
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => executeMethod();
    }
}
