/*
 * Renders InsButton with bUnit and checks the CSS classes each ButtonType produces. It also checks
 * that a description whose type is not exactly the one the button type needs is refused, and how
 * an icon button writes its tooltip attributes and badge and asks JavaScript to attach the
 * tooltip. JS interop runs in loose mode, so JavaScript calls the tests have not set up still
 * complete.
 */
using System;
using System.Linq;
using Bunit;
using Nexus.Components;
using Nexus.Dtos;
using Nexus.Enums;
using Nexus.UiModels;

namespace Nexus.Components.Tests
{
    public class InsButtonTests : BunitContext
    {
        public InsButtonTests() => JSInterop.Mode = JSRuntimeMode.Loose;

        /// <summary>
        /// Each row gives a type, a description of the matching class, and the classes expected
        /// after the shared ones.
        /// </summary>
        public static TheoryData<ButtonType, IButtonDescription, string> EachType => new()
        {
            { ButtonType.Menu, new MenuButtonDescription(), "btn-menu text-start px-3 py-2" },
            { ButtonType.Gray, new GrayButtonDescription(), "btn-gray text-center px-3 py-1" },
            { ButtonType.DarkGray, new DarkGrayButtonDescription(), "btn-dark-gray text-center px-3 py-1" },
            { ButtonType.Green, new GreenButtonDescription(), "btn-green text-center px-3 py-1" },
            { ButtonType.Icon, new IconButtonDescription(), "btn-icon lh-1 w-auto p-1 m-2" },
        };

        [Theory]
        [MemberData(nameof(EachType))]
        public void Button_of_each_type_renders_its_css_set(ButtonType type, IButtonDescription description, string css)
        {
            var cut = Render<InsButton>(p => p
                .Add(b => b.InternalId, "b1")
                .Add(b => b.Text, "Save")
                .Add(b => b.Type, type)
                .Add(b => b.Description, description));

            var button = cut.Find("button");
            // The class must start with the shared classes, then the type's own set and a space,
            // so further classes may follow.
            Assert.StartsWith("button rounded border-0 " + css + " ", button.GetAttribute("class"));
            Assert.Equal("b1", button.Id);
            Assert.Equal("Save", button.TextContent);
        }

        [Fact]
        public void Description_of_another_type_or_a_subclass_is_refused()
        {
            var wrong = Assert.Throws<InvalidOperationException>(() => Render<InsButton>(p => p
                .Add(b => b.Type, ButtonType.Gray)
                .Add(b => b.Description, new MenuButtonDescription())));
            // The message names the description class expected and the button type it was checked
            // against.
            Assert.Equal("ButtonDescription must be of type GrayButtonDescription for Gray", wrong.Message);

            // The type check is exact: a subclass of MenuButtonDescription is refused for Menu as
            // well.
            Assert.Throws<InvalidOperationException>(() => Render<InsButton>(p => p
                .Add(b => b.Type, ButtonType.Menu)
                .Add(b => b.Description, new DerivedMenuDescription())));
        }

        [Fact]
        public void Icon_button_writes_its_tooltip_and_badge_and_attaches_the_tooltip()
        {
            var tooltip = new TooltipDescription(true) { Text = "Messages", Position = TooltipPosition.Bottom };
            var cut = Render<InsButton>(p => p
                .Add(b => b.InternalId, "bell")
                .Add(b => b.Type, ButtonType.Icon)
                .Add(b => b.Description, new IconButtonDescription(ButtonStatus.Active, tooltip, badges: 150)));

            var button = cut.Find("button");
            // Active status adds btn-active to the classes.
            Assert.Contains("btn-active", button.GetAttribute("class"));
            Assert.Equal("tooltip", button.GetAttribute("data-bs-toggle"));
            Assert.Equal("bottom", button.GetAttribute("data-bs-placement"));
            Assert.Equal("Messages", button.GetAttribute("data-bs-title"));
            // A badge count of 150 is shown capped as 99+; StartsWith allows more text in the span
            // after it.
            Assert.StartsWith("99+", cut.Find("span.badge").TextContent);

            // VerifyInvoke fails unless updateTooltips was called; its one argument lists the ids
            // of the buttons to attach tooltips to, here just bell.
            var call = JSInterop.VerifyInvoke("updateTooltips");
            Assert.Equal(["bell"], ((TooltipsSettings)call.Arguments.Single()!).Ids);
        }

        [Fact]
        public void Icon_button_without_a_description_renders_and_is_disposed()
        {
            var cut = Render<InsButton>(p => p
                .Add(b => b.InternalId, "plain")
                .Add(b => b.Type, ButtonType.Icon));

            // Without a description the toggle attribute is still written, empty, rather than left
            // out, since a missing attribute would give null.
            Assert.Equal("", cut.Find("button").GetAttribute("data-bs-toggle"));
            // Dispose must complete for a button that had no description and so no tooltip.
            cut.Instance.Dispose();
        }

        private class DerivedMenuDescription : MenuButtonDescription
        {
        }
    }
}
