/*
 * Checks that nested UpdateManagerScope instances defer command requerying until the outermost
 * scope ends, and that changes made outside any scope requery at once.
 */
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Helpers;
using Xunit;

namespace Renderer.Tests
{
    public class UpdateManagerScopeTests
    {
        [Fact]
        public void ChangesInsideNestedScopesAreRecalculatedOnceWhenTheOutermostEnds()
        {
            var managers = new CalculatingConditionsManagers();
            var commands = new CommandsManager();
            // The commands manager is set up with nulls and an operation delegate returning null,
            // which is enough to create one command whose CanExecuteChanged is counted.
            commands.Initialize(null, null, (item, operation) => null);
            managers.Initialize(commands, null, null);
            int requeried = 0;
            commands.CreateCommand(null, new UIDataOperation()).CanExecuteChanged += (s, e) => requeried++;

            using (new UpdateManagerScope(managers))
            {
                using (new UpdateManagerScope(managers))
                {
                    managers.SetEditStatus(true);
                }
                managers.SetNewStatus(true);
                // Neither the edit change from the finished inner scope nor the new change has
                // requeried while the outer scope is open.
                Assert.Equal(0, requeried);
            }
            // Both changes give a single requery when the outer scope ends.
            Assert.Equal(1, requeried);

            managers.SetEditStatus(false);
            // Outside any scope the change requeries immediately.
            Assert.Equal(2, requeried);
        }
    }
}
