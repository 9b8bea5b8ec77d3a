// Stand-in for Xamarin.CommunityToolkit's AsyncCommand: runs the task when executed, without awaiting it,
// so that an exception it throws reaches the main loop.
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.CommunityToolkit.ObjectModel
{
    public class AsyncCommand : ICommand
    {
        readonly Func<Task> execute;

        public AsyncCommand(Func<Task> execute) { this.execute = execute; }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public Task ExecuteAsync() => execute();

        public async void Execute(object parameter) => await ExecuteAsync();
    }
}
