/*
 * Renders InsDropdown with bUnit. A click on an item passes that item's key to OnSelectionChanged,
 * and the space measured by JavaScript below and above the list sets its height and direction.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Bunit;
using Nexus.Components;

namespace Nexus.Components.Tests
{
    public class InsDropdownTests : BunitContext
    {
        private static readonly Dictionary<string, string> Items = new() { ["dm"] = "DigitalMicrograph", ["emd"] = "Velox" };

        [Fact]
        public void Item_click_reports_its_key_to_the_callback()
        {
            JSInterop.Mode = JSRuntimeMode.Loose;
            string? selected = null;
            var cut = Render<InsDropdown>(p => p
                .Add(d => d.Id, "dd")
                .Add(d => d.DropDownList, Items)
                .Add(d => d.OnSelectionChanged, key => selected = key));

            // The second item's key is emd, and the key is what gets reported, not the display
            // text.
            cut.FindAll("li")[1].Click();

            Assert.Equal("emd", selected);
        }

        [Theory]
        [InlineData(200, 0, "max-height: 180px;", false)]
        [InlineData(45, 300, "max-height: 300px;", true)]
        public void Measured_space_sets_the_list_height_and_too_little_opens_upwards(int below, int above, string maxHeight, bool upwards)
        {
            // This test does not use loose mode, so only these two set-up calls may run, and both
            // expect the id dd as their argument.
            JSInterop.Setup<int>("getBottomDropdownDimension", "dd").SetResult(below);
            JSInterop.Setup<int>("getTopDropdownDimension", "dd").SetResult(above);

            var cut = Render<InsDropdown>(p => p
                .Add(d => d.Id, "dd")
                .Add(d => d.DropDownList, Items));

            // With 200 px below, the list gets 180 px. With only 45 px below, it takes the 300 px
            // above and is moved by a translateY of that same amount.
            var style = cut.Find("ul").GetAttribute("style");
            Assert.Contains(maxHeight, style);
            Assert.Equal(upwards, style.Contains($"transform: translateY({above}px)"));
        }
    }
}
