/*
 * Checks that a CommandsManager command's CanExecute follows the OperationResult that its
 * Initialize callback returns. Also checks that a command with no related path gets
 * CanExecuteChanged after every data change reported to CalculatingConditionsManagers.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Helpers;
using Xunit;

namespace Renderer.Tests
{
    public class CommandsManagerTests
    {
        [Fact]
        public void CanExecuteIsReadFromTheResultOfTheCanExecuteCallback()
        {
            var results = new Dictionary<string, OperationResult>
            {
                { "Data", new OperationResult { ResultData = new CanExecuteOperationResultData { Result = true } } },
                { "Bool", new OperationResult { ResultData = true } },
                { "Error", new OperationResult { ResultData = true, IsError = true } },
                { "Null", null },
            };
            var commands = new CommandsManager();
            commands.Initialize(null, null, (item, operation) => results[operation.OperationName]);

            bool CanExecute(string name) => ((ICommand)commands.CreateCommand(null, new UIDataOperation { OperationName = name })).CanExecute(null);
            // Data wraps true in CanExecuteOperationResultData and Bool is a bare true, and both
            // give true; Error gives false despite its true result because IsError is set, and a
            // null result gives false.
            Assert.Equal((true, true, false, false), (CanExecute("Data"), CanExecute("Bool"), CanExecute("Error"), CanExecute("Null")));
        }

        [Fact]
        public void ACommandWithoutARelatedPathIsRequeriedAfterADataChange()
        {
            var commands = new CommandsManager();
            commands.Initialize(null, null, (item, operation) => null);
            var managers = new CalculatingConditionsManagers();
            managers.Initialize(commands, null, null);
            int requeried = 0;
            commands.CreateCommand(null, new UIDataOperation { OperationName = "Print" }).CanExecuteChanged += (s, e) => requeried++;

            managers.SetBusinessData("/Doc/Name", "Ann");
            managers.MarkChangedBusinessData(new[] { "/Doc/City" });
            // Two reports on two different paths, one through SetBusinessData and one through
            // MarkChangedBusinessData, are each expected to raise CanExecuteChanged once for the
            // pathless Print command.
            Assert.Equal(2, requeried);
        }
    }
}
