using System.Collections.Generic;
using Sage.PL.Common.Metadata.ApplicationLayer.Server.Managers;
using Xunit;

namespace Renderer.Tests
{
    public class FormStateDictionaryManagerTests
    {
        [Fact]
        public void OnlyRegisteredSettingItemsGoToTheUserSettingsAndComeBack()
        {
            var form = new FormStateDictionaryManager(null);
            form.RegisterSettingItem("ShowClosed", _ => { });
            form.StoreValues(new Dictionary<string, object> { { "ShowClosed", true }, { "Filter", "x" } }, true, false);
            var settings = form.GetUserSettings();
            Assert.Equal(new Dictionary<string, object> { { "ShowClosed", true } }, settings);

            var applied = new List<object>();
            var next = new FormStateDictionaryManager(null);
            next.RegisterSettingItem("ShowClosed", applied.Add);
            next.SetUserSettings(new Dictionary<string, object>(settings) { { "Filter", "y" } });
            Assert.Equal(new object[] { true }, applied);
            Assert.True(next.TryGetValue("ShowClosed", out var showClosed) && true.Equals(showClosed));
            Assert.False(next.TryGetValue("Filter", out _));
        }
    }
}
