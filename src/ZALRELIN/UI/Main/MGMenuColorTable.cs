/*
 * Overrides ProfessionalColorTable so that tool strips, menu strips and status strips drawn by a
 * ToolStripProfessionalRenderer using this table get a flat, three-color look. Every gradient's
 * begin, middle and end return the same color, so each gradient paints as a solid fill. Borders
 * and dark separators take the border color. Hover and selected states take the select color.
 * Pressed and checked states take the plain background color, so a pressed or checked item differs
 * from the idle strip only by its border.
 */
using System.Windows.Forms;
using System.Drawing;

namespace ZALRELIN.UI.Main {

    /// <summary>
    /// for those toolbarbutton, when move mouse on them always has a 1 pixel rectangle border.
    /// we want to remove this border. 
    /// <remarks> 
    /// http://connect.microsoft.com/VisualStudio/feedback/details/610768/toolstrip-items-checkbars-are-hilighted-on-mouse-move-but-remain-highlighted-rendering-bug#details
    /// </remarks>
    /// </summary>
    internal sealed class MGMenuColorTable : ProfessionalColorTable {
        /// <summary>
        /// Outline color for button, menu, menu item and strip borders and for the dark separator
        /// line; FromArgb with three arguments makes it fully opaque.
        /// </summary>
        private static readonly Color SVR_Border_Color = Color.FromArgb(207, 219, 228);
        /// <summary>
        /// White (255, 255, 255), the base fill for strips, panels, margins, drop-downs and pressed
        /// or checked states.
        /// </summary>
        private static readonly Color SVR_STYLE_COLOR  = Color.FromArgb(255, 255, 255);
        /// <summary>
        /// Fill shown while the mouse is over a button, check item or menu item.
        /// </summary>
        private static readonly Color SVR_SELECT_COLOR = Color.FromArgb(216, 237, 253);
        private static readonly Color MG_SELECT_COLOR = Color.FromArgb(234, 247, 216);

        /// <summary>
        /// Begin and end match, so the strip background paints as one color instead of a blend.
        /// </summary>
        public override Color ToolStripGradientBegin {
            get { return SVR_STYLE_COLOR; }
        }
        public override Color ToolStripGradientEnd {
            get { return SVR_STYLE_COLOR; }
        }
        /// <summary>
        /// Checked buttons share the idle fill; only ButtonCheckedHighlightBorder sets them apart.
        /// </summary>
        public override Color ButtonCheckedGradientBegin {
            get { return SVR_STYLE_COLOR; }
        }
        public override Color ButtonCheckedGradientEnd {
            get { return SVR_STYLE_COLOR; }
        }
        public override Color ButtonCheckedGradientMiddle {
            get { return SVR_STYLE_COLOR; }
        }
        public override Color ButtonCheckedHighlight {
            get { return SVR_STYLE_COLOR; }
        }
        public override Color ButtonCheckedHighlightBorder {
            get { return SVR_Border_Color; }
        }
        /// <summary>
        /// Pressed items keep the white fill and show only the border color, so a click gives no
        /// color flash.
        /// </summary>
        public override Color ButtonPressedBorder {
            get { return SVR_Border_Color; }
        }
        public override Color ButtonPressedGradientBegin {
            get { return SVR_STYLE_COLOR; }
        }
        public override Color ButtonPressedGradientEnd {
            get { return SVR_STYLE_COLOR; }
        }
        public override Color ButtonPressedGradientMiddle {
            get { return SVR_STYLE_COLOR; }
        }
        public override Color ButtonPressedHighlight {
            get { return SVR_STYLE_COLOR; }
        }
        public override Color ButtonPressedHighlightBorder {
            get { return SVR_Border_Color; }
        }
        /// <summary>
        /// The selected (hover) state is the one state whose fill differs from the idle background.
        /// </summary>
        public override Color ButtonSelectedBorder {
            get { return SVR_Border_Color; }
        }
        public override Color ButtonSelectedGradientBegin {
            get { return SVR_SELECT_COLOR; }
        }
        public override Color ButtonSelectedGradientEnd {
            get { return SVR_SELECT_COLOR; }
        }
        public override Color ButtonSelectedGradientMiddle {
            get { return SVR_SELECT_COLOR; }
        }
        public override Color ButtonSelectedHighlight {
            get { return SVR_SELECT_COLOR; }
        }
        public override Color ButtonSelectedHighlightBorder {
            get { return SVR_Border_Color; }
        }
        /// <summary>
        /// A checked item at rest stays white; under the mouse it switches to the select color
        /// below.
        /// </summary>
        public override Color CheckBackground {
            get { return SVR_STYLE_COLOR; }
        }
        public override Color CheckPressedBackground {
            get { return SVR_STYLE_COLOR; }
        }
        public override Color CheckSelectedBackground {
            get { return SVR_SELECT_COLOR; }
        }
        /// <summary>
        /// Both grip colors equal the strip background, so the grip dots do not show.
        /// </summary>
        public override Color GripDark {
            get { return SVR_STYLE_COLOR; }
        }
        public override Color GripLight {
            get { return SVR_STYLE_COLOR; }
        }
        /// <summary>
        /// The drop-down frame and the hovered item's outline both use the border color.
        /// </summary>
        public override Color MenuBorder {
            get { return SVR_Border_Color; }
        }
        public override Color MenuItemBorder {
            get { return SVR_Border_Color; }
        }
        public override Color MenuItemPressedGradientBegin {
            get { return SVR_STYLE_COLOR; }
        }
        public override Color MenuItemPressedGradientEnd {
            get { return SVR_STYLE_COLOR; }
        }
        public override Color MenuItemPressedGradientMiddle {
            get { return SVR_STYLE_COLOR; }
        }
        /// <summary>
        /// Hovered menu items get a solid select fill, since all three of their gradient values
        /// match.
        /// </summary>
        public override Color MenuItemSelected {
            get { return SVR_SELECT_COLOR; }
        }
        public override Color MenuItemSelectedGradientBegin {
            get { return SVR_SELECT_COLOR; }
        }
        public override Color MenuItemSelectedGradientEnd {
            get { return SVR_SELECT_COLOR; }
        }
        public override Color MenuStripGradientBegin {
            get { return SVR_STYLE_COLOR; }
        }
        public override Color MenuStripGradientEnd {
            get { return SVR_STYLE_COLOR; }
        }
        public override Color ToolStripPanelGradientBegin {
            get { return SVR_STYLE_COLOR; }
        }
        public override Color ToolStripPanelGradientEnd {
            get { return SVR_STYLE_COLOR; }
        }
        public override Color ToolStripContentPanelGradientBegin {
            get { return SVR_STYLE_COLOR; }
        }
        public override Color ToolStripContentPanelGradientEnd {
            get { return SVR_STYLE_COLOR; }
        }
        /// <summary>
        /// The middle stop also matches begin and end, keeping the strip gradient a single color.
        /// </summary>
        public override Color ToolStripGradientMiddle {
            get { return SVR_STYLE_COLOR; }
        }
        /// <summary>
        /// The image margin of drop-down menus matches the drop-down background, so no separate
        /// margin band shows.
        /// </summary>
        public override Color ImageMarginGradientBegin {
            get { return SVR_STYLE_COLOR; }
        }
        public override Color ImageMarginGradientEnd {
            get { return SVR_STYLE_COLOR; }
        }
        public override Color ImageMarginGradientMiddle {
            get { return SVR_STYLE_COLOR; }
        }
        /// <summary>
        /// The revealed margin variant is set to the same white for the same reason.
        /// </summary>
        public override Color ImageMarginRevealedGradientBegin {
            get { return SVR_STYLE_COLOR; }
        }
        public override Color ImageMarginRevealedGradientEnd {
            get { return SVR_STYLE_COLOR; }
        }
        public override Color ImageMarginRevealedGradientMiddle {
            get { return SVR_STYLE_COLOR; }
        }
        /// <summary>
        /// The overflow chevron button blends into the strip.
        /// </summary>
        public override Color OverflowButtonGradientBegin {
            get { return SVR_STYLE_COLOR; }
        }
        public override Color OverflowButtonGradientEnd {
            get { return SVR_STYLE_COLOR; }
        }
        public override Color OverflowButtonGradientMiddle {
            get { return SVR_STYLE_COLOR; }
        }
        public override Color RaftingContainerGradientBegin {
            get { return SVR_STYLE_COLOR; }
        }
        public override Color RaftingContainerGradientEnd {
            get { return SVR_STYLE_COLOR; }
        }
        /// <summary>
        /// Dark and light separator lines differ, so a separator shows as a border-colored line
        /// next to a white one.
        /// </summary>
        public override Color SeparatorDark {
            get { return SVR_Border_Color; }
        }
        public override Color SeparatorLight {
            get { return SVR_STYLE_COLOR; }
        }
        public override Color StatusStripGradientBegin {
            get { return SVR_STYLE_COLOR; }
        }
        public override Color StatusStripGradientEnd {
            get { return SVR_STYLE_COLOR; }
        }
        /// <summary>
        /// The strip's outer edge is the only part of an idle strip drawn in a color other than
        /// white.
        /// </summary>
        public override Color ToolStripBorder {
            get { return SVR_Border_Color; }
        }
        /// <summary>
        /// Drop-down menus keep the same white fill as the strips they open from.
        /// </summary>
        public override Color ToolStripDropDownBackground {
            get { return SVR_STYLE_COLOR; }
        }
    }

}
