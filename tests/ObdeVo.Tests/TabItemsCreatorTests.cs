using System.Linq;
using VelbeMex;
using Xunit;

namespace ObdeVo.Tests
{
    public class TabItemsCreatorTests
    {
        [Fact]
        public void KeyboardTabIsListedOnlyOnJapaneseSystems()
        {
            bool wasJapanese = ValroBexUtils.KEYBOARD_TYPE_JP;
            try
            {
                ValroBexUtils.KEYBOARD_TYPE_JP = false;
                var items = new TabItemsCreator().create();
                Assert.Equal(new[] { TabItemTypeValues.HS, TabItemTypeValues.SS }, items.Select(i => i.Type).ToArray());
                Assert.Equal(new[] { "Home", "Speaker" }, items.Select(i => i.Text));

                ValroBexUtils.KEYBOARD_TYPE_JP = true;
                items = new TabItemsCreator().create();
                Assert.Equal(new[] { TabItemTypeValues.HS, TabItemTypeValues.KS, TabItemTypeValues.SS }, items.Select(i => i.Type).ToArray());
                Assert.Equal(new[] { "Home", "Keyboard", "Speaker" }, items.Select(i => i.Text));
            }
            finally
            {
                ValroBexUtils.KEYBOARD_TYPE_JP = wasJapanese;
            }
        }
    }
}
