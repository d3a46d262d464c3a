using Ralsanex.Mvvm;

namespace Ralsanex.Fip.ViewModels.Commands
{
    /// <summary>
    /// Hands out the commands bound in the FIP container, so every view shares one instance of a
    /// singleton command.
    /// </summary>
    public class CommandFactory : Factory
    {
        public CommandFactory(IIoc kernel) : base(kernel)
        {
        }

        public T GetCommand<T>()
        {
            return Get<T>();
        }
    }
}
