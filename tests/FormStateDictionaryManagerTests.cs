/*
 * Checks that FormStateDictionaryManager saves only the settings whose items were registered. Also
 * checks that saved settings reach a new form both before registration, through InitValue, and
 * after it, through the registered action.
 */
using System.Collections.Generic;
using Sage.PL.Common.Metadata.ApplicationLayer.Server.Managers;
using Xunit;

namespace Renderer.Tests
{
    public class FormStateDictionaryManagerTests
    {
        [Fact]
        public void OnlyRegisteredSettingItemsAreSavedAndRestoredOnesReachTheirToggles()
        {
            var form = new FormStateDictionaryManager(null);
            form.RegisterSettingItem("ShowClosed", _ => { });
            form.StoreValues(new Dictionary<string, object> { { "ShowClosed", true }, { "Filter", "x" } }, true, false);
            var settings = form.GetUserSettings();
            // Filter was never registered, so GetUserSettings leaves it out.
            Assert.Equal(new Dictionary<string, object> { { "ShowClosed", true } }, settings);

            // RestoreUserSettings asks the subscribers that use settings, before
            // AddFormCommandItems registers the toggles and reads their state through InitValue.
            var next = new FormStateDictionaryManager(null);
            Assert.True(next.UseUserSettings);
            next.SetUserSettings(settings);
            Assert.True(next.InitValue("ShowClosed", false));

            var applied = new List<object>();
            next.RegisterSettingItem("ShowClosed", applied.Add);
            next.SetUserSettings(new Dictionary<string, object> { { "ShowClosed", false } });
            // After registration, a later SetUserSettings passes ShowClosed's value to the action
            // given to RegisterSettingItem.
            Assert.Equal(new object[] { false }, applied);
        }
    }
}
