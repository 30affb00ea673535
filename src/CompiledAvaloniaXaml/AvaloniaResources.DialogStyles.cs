/*
 * Builds the dialog look in code by adding Style objects one after another to the Styles
 * collection that PopulateDialogStyles receives. Each style is a selector chain, built from OfType
 * and Avalonia's selector extensions, plus setters from Set for fixed values or SetResource for
 * brushes looked up by key. When several styles match one control and set the same property,
 * Avalonia gives the later one precedence, so each control group lists its base style first and
 * its state styles (:pointerover, :pressed, :focus, :checked, :disabled) after it. Custom control
 * templates come from DialogTemplates function pointers, which are wrapped by DeferredTemplate
 * together with the caller's service provider.
 */
using System;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using IconPacks.Avalonia.MingCuteIcons;

namespace CompiledAvaloniaXaml {
    public partial class AvaloniaResources {
        /// <summary>
        /// Used only as the base URI for the FontFamily in the "mono" detail style, so any relative
        /// font source in that family string resolves against this resource location.
        /// </summary>
        private const string DialogStylesUri = "avares://stelliberty/Styles/DialogStyles.axaml";

        /// <summary>
        /// Fills styles in a fixed order that precedence depends on. The service provider is
        /// only handed to the deferred templates.
        /// </summary>
        public static unsafe void PopulateDialogStyles(IServiceProvider serviceProvider, Styles styles) {
            // Text
            AddStyle(styles, OfType<TextBlock>().Class("dialog-title"),
                Set(TextBlock.FontSizeProperty, 19d),
                Set(TextBlock.FontWeightProperty, FontWeight.SemiBold),
                SetResource(TextBlock.ForegroundProperty, "AppTextPrimaryBrush"));
            // Sets LineHeight as well as size, so a subtitle that wraps gets 18-unit lines instead
            // of spacing based on the font.
            AddStyle(styles, OfType<TextBlock>().Class("dialog-subtitle"),
                Set(TextBlock.FontSizeProperty, 12.5),
                SetResource(TextBlock.ForegroundProperty, "AppTextSecondaryBrush"),
                Set(TextBlock.LineHeightProperty, 18d));
            // The 2-unit left margin matches the one on dialog-error, so labels and error text
            // line up with each other.
            AddStyle(styles, OfType<TextBlock>().Class("dialog-label"),
                Set(TextBlock.FontSizeProperty, 12d),
                Set(TextBlock.FontWeightProperty, FontWeight.Medium),
                SetResource(TextBlock.ForegroundProperty, "AppTextSecondaryBrush"),
                Set(Layoutable.MarginProperty, new Thickness(2, 0, 0, 0)));
            // Only the size, colour and margin are set here, so the font weight stays at the
            // default or at whatever a local value sets.
            AddStyle(styles, OfType<TextBlock>().Class("dialog-error"),
                Set(TextBlock.FontSizeProperty, 12d),
                SetResource(TextBlock.ForegroundProperty, "AppDangerBrush"),
                Set(Layoutable.MarginProperty, new Thickness(2, 0, 0, 0)));

            // Input fields
            AddStyle(styles, OfType<TextBox>().Class("dialog-input"),
                SetResource(TemplatedControl.BackgroundProperty, "AppInputBrush"),
                SetResource(TemplatedControl.ForegroundProperty, "AppTextPrimaryBrush"),
                Set(TemplatedControl.BorderThicknessProperty, new Thickness(1)),
                SetResource(TemplatedControl.BorderBrushProperty, "AppBorderBrush"),
                Set(TemplatedControl.CornerRadiusProperty, new CornerRadius(10)),
                Set(TemplatedControl.PaddingProperty, new Thickness(12, 8, 12, 8)),
                Set(Layoutable.MinHeightProperty, 38d),
                Set(TemplatedControl.FontSizeProperty, 13d),
                Set(TextBox.TextWrappingProperty, TextWrapping.Wrap),
                Set(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Disabled),
                Set(TextBox.VerticalContentAlignmentProperty, VerticalAlignment.Center));
            // TextBox templates can name their border part either way, so each name gets its own
            // style with the same setters, and whichever border the template contains is styled.
            // The TextBox-level background and border set above do not replace these template-part
            // values.
            foreach (var part in new[] { "PART_BorderElement", "PART_ContentPresenterBorder" }) {
                // Template() moves the match into the TextBox's template, and Name(part) limits it
                // to one named Border. The 150 ms brush transitions attached here animate the
                // later hover and focus changes to these same borders.
                AddStyle(styles, OfType<TextBox>().Class("dialog-input").Template().OfType<Border>().Name(part),
                    SetResource(Border.BackgroundProperty, "AppInputBrush"),
                    Set(Border.BorderThicknessProperty, new Thickness(1)),
                    SetResource(Border.BorderBrushProperty, "AppBorderBrush"),
                    Set(Border.CornerRadiusProperty, new CornerRadius(10)),
                    Set(Animatable.TransitionsProperty, BrushTransitions(Border.BackgroundProperty, Border.BorderBrushProperty)));
            }
            // Added after the base border styles, so hover replaces their background while the
            // border brush stays AppBorderBrush.
            foreach (var part in new[] { "PART_BorderElement", "PART_ContentPresenterBorder" }) {
                // ":pointerover" with a leading colon is matched as a pseudo-class that the
                // control sets itself, not as a class in Classes.
                AddStyle(styles, OfType<TextBox>().Class("dialog-input").Class(":pointerover").Template().OfType<Border>().Name(part),
                    SetResource(Border.BackgroundProperty, "AppInputHoverBrush"),
                    SetResource(Border.BorderBrushProperty, "AppBorderBrush"));
            }
            // These come after the hover loop, so a field that is focused and hovered takes its
            // border brush from here. Traced: both styles set AppInputHoverBrush for the
            // background, and AppAccentBorderBrush from this later style wins over the hover
            // AppBorderBrush.
            foreach (var part in new[] { "PART_BorderElement", "PART_ContentPresenterBorder" }) {
                // Focus gives the same background as hover, so only the border colour tells a
                // focused field from a hovered one.
                AddStyle(styles, OfType<TextBox>().Class("dialog-input").Class(":focus").Template().OfType<Border>().Name(part),
                    SetResource(Border.BackgroundProperty, "AppInputHoverBrush"),
                    SetResource(Border.BorderBrushProperty, "AppAccentBorderBrush"));
            }
            // The opacity is set on the TextBox itself, so the template borders and the text fade
            // together.
            AddStyle(styles, OfType<TextBox>().Class("dialog-input").Class(":disabled"),
                Set(Visual.OpacityProperty, 0.45));

            // Icon button inside an input
            AddStyle(styles, OfType<Button>().Class("input-inline-icon"),
                Set(Layoutable.WidthProperty, 38d),
                Set(Layoutable.HeightProperty, 38d),
                Set(Layoutable.MinWidthProperty, 38d),
                Set(Layoutable.MinHeightProperty, 38d),
                Set(TemplatedControl.PaddingProperty, new Thickness(0)),
                Set(TemplatedControl.BackgroundProperty, TransparentBrush()),
                Set(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
                SetResource(TemplatedControl.ForegroundProperty, "AppTextTertiaryBrush"),
                Set(TemplatedControl.TemplateProperty, DeferredTemplate(&DialogTemplates.InputInlineIcon, serviceProvider)));
            // Only the foreground changes on hover. The background stays transparent from the base
            // style.
            AddStyle(styles, OfType<Button>().Class("input-inline-icon").Class(":pointerover"),
                SetResource(TemplatedControl.ForegroundProperty, "AppTextSecondaryBrush"));
            // Descendant() matches a url-paste-icon at any depth under the button. The icon kind
            // is set here through a style, not on the icon, so the hover style below can swap it.
            AddStyle(styles, OfType<Button>().Class("input-inline-icon").Descendant().OfType<PackIconMingCuteIcons>().Class("url-paste-icon"),
                Set(PackIconMingCuteIcons.KindProperty, (PackIconMingCuteIconsKind)2192));
            // Added after the plain icon style and matching the same icon, so while the button is
            // hovered this kind wins. It reverts when the pseudo-class clears.
            AddStyle(styles, OfType<Button>().Class("input-inline-icon").Class(":pointerover").Descendant().OfType<PackIconMingCuteIcons>().Class("url-paste-icon"),
                Set(PackIconMingCuteIcons.KindProperty, (PackIconMingCuteIconsKind)2191));
            // Added after the hover styles, but it sets opacity, which those styles do not touch,
            // so it combines with them and does not replace them.
            AddStyle(styles, OfType<Button>().Class("input-inline-icon").Class(":disabled"),
                Set(Visual.OpacityProperty, 0.45));

            // Multiline input
            AddStyle(styles, OfType<TextBox>().Class("dialog-input").Class("multiline"),
                Set(TextBox.VerticalContentAlignmentProperty, VerticalAlignment.Top),
                Set(Layoutable.MinHeightProperty, 0d),
                Set(Layoutable.MaxHeightProperty, 440d),
                Set(TemplatedControl.PaddingProperty, new Thickness(12, 10, 12, 10)),
                Set(TextBox.TextWrappingProperty, TextWrapping.NoWrap),
                Set(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Auto),
                Set(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Auto));

            // Code editor navigation buttons
            AddStyle(styles, OfType<Button>().Class("code-editor-nav"),
                Set(Layoutable.WidthProperty, 38d),
                Set(Layoutable.HeightProperty, 38d),
                Set(Layoutable.MinWidthProperty, 38d),
                Set(TemplatedControl.PaddingProperty, new Thickness(0)),
                SetResource(TemplatedControl.BackgroundProperty, "AppInputBrush"),
                Set(TemplatedControl.BorderThicknessProperty, new Thickness(1)),
                SetResource(TemplatedControl.BorderBrushProperty, "AppBorderBrush"),
                Set(TemplatedControl.CornerRadiusProperty, new CornerRadius(10)),
                SetResource(TemplatedControl.ForegroundProperty, "AppTextSecondaryBrush"),
                Set(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center),
                Set(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center),
                Set(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)));
            // The transitions are attached to the template's ContentPresenter, because the hover
            // and press styles below change that presenter's background and not the Button's own.
            AddStyle(styles, OfType<Button>().Class("code-editor-nav").Template().OfType<ContentPresenter>().Name("PART_ContentPresenter"),
                Set(Animatable.TransitionsProperty, BrushTransitions(ContentPresenter.BackgroundProperty, ContentPresenter.BorderBrushProperty)));
            // Hover lifts the glyph foreground to primary text. The matching background change is
            // on the presenter style that follows.
            AddStyle(styles, OfType<Button>().Class("code-editor-nav").Class(":pointerover"),
                SetResource(TemplatedControl.ForegroundProperty, "AppTextPrimaryBrush"));
            // A hovered nav button keeps the input look but uses the hover brush. The presenter
            // transition set above fades the change over 150 ms.
            AddStyle(styles, OfType<Button>().Class("code-editor-nav").Class(":pointerover").Template().OfType<ContentPresenter>().Name("PART_ContentPresenter"),
                SetResource(ContentPresenter.BackgroundProperty, "AppInputHoverBrush"));
            // Pressed uses the same brush as hover, so pressing a hovered button causes no further
            // colour change.
            AddStyle(styles, OfType<Button>().Class("code-editor-nav").Class(":pressed").Template().OfType<ContentPresenter>().Name("PART_ContentPresenter"),
                SetResource(ContentPresenter.BackgroundProperty, "AppInputHoverBrush"));

            // Combo box
            AddStyle(styles, OfType<ComboBox>().Class("dialog-input"),
                Set(Layoutable.MinHeightProperty, 38d),
                Set(TemplatedControl.CornerRadiusProperty, new CornerRadius(10)),
                Set(TemplatedControl.PaddingProperty, new Thickness(12, 8, 12, 8)),
                Set(TemplatedControl.BorderThicknessProperty, new Thickness(1)),
                SetResource(TemplatedControl.BorderBrushProperty, "AppBorderBrush"));
            // The template's PART_BorderElement gets the same thickness, brush and radius as the
            // ComboBox itself, so the drawn border matches dialog-input text boxes.
            AddStyle(styles, OfType<ComboBox>().Class("dialog-input").Template().OfType<Border>().Name("PART_BorderElement"),
                Set(Border.BorderThicknessProperty, new Thickness(1)),
                SetResource(Border.BorderBrushProperty, "AppBorderBrush"),
                Set(Border.CornerRadiusProperty, new CornerRadius(10)));

            // Segmented toggle
            AddStyle(styles, OfType<ToggleButton>().Class("segmented"),
                SetResource(TemplatedControl.BackgroundProperty, "AppInputBrush"),
                SetResource(TemplatedControl.BorderBrushProperty, "AppBorderBrush"),
                Set(TemplatedControl.BorderThicknessProperty, new Thickness(1)),
                Set(TemplatedControl.CornerRadiusProperty, new CornerRadius(10)),
                Set(TemplatedControl.PaddingProperty, new Thickness(12, 8, 12, 8)),
                Set(Layoutable.MinHeightProperty, 38d),
                Set(TemplatedControl.FontSizeProperty, 13d),
                Set(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch),
                Set(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center),
                Set(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center),
                SetResource(TemplatedControl.ForegroundProperty, "AppTextSecondaryBrush"),
                Set(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)),
                Set(TemplatedControl.TemplateProperty, DeferredTemplate(&DialogTemplates.Segmented, serviceProvider)));
            // SegRoot is the Border named in the Segmented template. The 150 ms brush transitions
            // let the hover and checked fills below fade instead of switching at once.
            AddStyle(styles, OfType<ToggleButton>().Class("segmented").Template().OfType<Border>().Name("SegRoot"),
                Set(Animatable.TransitionsProperty, BrushTransitions(Border.BackgroundProperty, Border.BorderBrushProperty)));
            // Hover changes only the text colour on the control. The fill change is on SegRoot in
            // the next style.
            AddStyle(styles, OfType<ToggleButton>().Class("segmented").Class(":pointerover"),
                SetResource(TemplatedControl.ForegroundProperty, "AppTextPrimaryBrush"));
            // Overlay fill on hover applies to segments that are not checked. For checked segments
            // the later SegRoot styles set the accent brush.
            AddStyle(styles, OfType<ToggleButton>().Class("segmented").Class(":pointerover").Template().OfType<Border>().Name("SegRoot"),
                SetResource(Border.BackgroundProperty, "AppOverlayBrush"));
            // The SemiBold weight together with the on-accent foreground marks the selected
            // segment. Both revert when it is unchecked.
            AddStyle(styles, OfType<ToggleButton>().Class("segmented").Class(":checked"),
                SetResource(TemplatedControl.ForegroundProperty, "AppOnAccentBrush"),
                Set(TemplatedControl.FontWeightProperty, FontWeight.SemiBold));
            // Added after the hover style, so a checked segment under the pointer still shows the
            // accent fill and not the overlay.
            AddStyle(styles, OfType<ToggleButton>().Class("segmented").Class(":checked").Template().OfType<Border>().Name("SegRoot"),
                SetResource(Border.BackgroundProperty, "AppAccentBrush"),
                SetResource(Border.BorderBrushProperty, "AppAccentBrush"));
            // Matches only when both pseudo-classes are present, and sets both brushes to the
            // accent brush for the checked-and-hovered state.
            AddStyle(styles, OfType<ToggleButton>().Class("segmented").Class(":checked").Class(":pointerover").Template().OfType<Border>().Name("SegRoot"),
                SetResource(Border.BackgroundProperty, "AppAccentBrush"),
                SetResource(Border.BorderBrushProperty, "AppAccentBrush"));

            // Primary button
            AddStyle(styles, OfType<Button>().Class("dialog-primary"),
                SetResource(TemplatedControl.BackgroundProperty, "AppAccentBrush"),
                SetResource(TemplatedControl.ForegroundProperty, "AppOnAccentBrush"),
                Set(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
                Set(TemplatedControl.CornerRadiusProperty, new CornerRadius(9)),
                Set(TemplatedControl.PaddingProperty, new Thickness(18, 0, 18, 0)),
                Set(Layoutable.MinWidthProperty, 88d),
                Set(Layoutable.HeightProperty, 36d),
                Set(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center),
                Set(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center),
                Set(TemplatedControl.FontSizeProperty, 13d),
                Set(TemplatedControl.FontWeightProperty, FontWeight.SemiBold));
            // Hover only dims the whole button to 0.88 opacity. Background and foreground stay as
            // in the base style.
            AddStyle(styles, OfType<Button>().Class("dialog-primary").Class(":pointerover"),
                Set(Visual.OpacityProperty, 0.88));
            // Added after the hover style, so it sets opacity back to 1 if both match. It gives
            // the disabled look through the overlay and secondary brushes instead of fading.
            AddStyle(styles, OfType<Button>().Class("dialog-primary").Class(":disabled"),
                SetResource(TemplatedControl.BackgroundProperty, "AppOverlayBrush"),
                SetResource(TemplatedControl.ForegroundProperty, "AppTextSecondaryBrush"),
                Set(Visual.OpacityProperty, 1d));
            // These presenter styles fix the template presenter's background to the accent brush
            // during hover and press, so the presenter keeps the accent fill in those states.
            AddStyle(styles, OfType<Button>().Class("dialog-primary").Class(":pointerover").Template().OfType<ContentPresenter>().Name("PART_ContentPresenter"),
                SetResource(ContentPresenter.BackgroundProperty, "AppAccentBrush"));
            // Pressed repeats the hover brush, so pressing produces no colour change beyond the
            // hover opacity.
            AddStyle(styles, OfType<Button>().Class("dialog-primary").Class(":pressed").Template().OfType<ContentPresenter>().Name("PART_ContentPresenter"),
                SetResource(ContentPresenter.BackgroundProperty, "AppAccentBrush"));
            // Listed last in this group, so when a disabled button also matches the hover or press
            // presenter styles, the presenter uses the overlay brush and not the accent brush.
            AddStyle(styles, OfType<Button>().Class("dialog-primary").Class(":disabled").Template().OfType<ContentPresenter>().Name("PART_ContentPresenter"),
                SetResource(ContentPresenter.BackgroundProperty, "AppOverlayBrush"));

            // Secondary button
            AddStyle(styles, OfType<Button>().Class("dialog-secondary"),
                SetResource(TemplatedControl.BackgroundProperty, "AppSurfaceBrush"),
                SetResource(TemplatedControl.BorderBrushProperty, "AppBorderBrush"),
                Set(TemplatedControl.BorderThicknessProperty, new Thickness(1)),
                Set(TemplatedControl.CornerRadiusProperty, new CornerRadius(9)),
                Set(TemplatedControl.PaddingProperty, new Thickness(18, 0, 18, 0)),
                Set(Layoutable.MinWidthProperty, 88d),
                Set(Layoutable.HeightProperty, 36d),
                Set(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center),
                Set(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center),
                Set(TemplatedControl.FontSizeProperty, 13d),
                SetResource(TemplatedControl.ForegroundProperty, "AppTextPrimaryBrush"),
                Set(TemplatedControl.FontWeightProperty, FontWeight.SemiBold));
            // The hover border brush is the same as the base one, so only the fill changes.
            AddStyle(styles, OfType<Button>().Class("dialog-secondary").Class(":pointerover"),
                SetResource(TemplatedControl.BackgroundProperty, "AppOverlayBrush"),
                SetResource(TemplatedControl.BorderBrushProperty, "AppBorderBrush"));
            // The disabled state fades the secondary button to 0.4, unlike the primary button,
            // which swaps its brushes.
            AddStyle(styles, OfType<Button>().Class("dialog-secondary").Class(":disabled"),
                Set(Visual.OpacityProperty, 0.4));
            // The presenter gets the same overlay fill as the control on hover, so the template's
            // own hover state does not show through.
            AddStyle(styles, OfType<Button>().Class("dialog-secondary").Class(":pointerover").Template().OfType<ContentPresenter>().Name("PART_ContentPresenter"),
                SetResource(ContentPresenter.BackgroundProperty, "AppOverlayBrush"));
            // Pressed keeps the overlay fill from hover, so there is no separate pressed colour.
            AddStyle(styles, OfType<Button>().Class("dialog-secondary").Class(":pressed").Template().OfType<ContentPresenter>().Name("PART_ContentPresenter"),
                SetResource(ContentPresenter.BackgroundProperty, "AppOverlayBrush"));

            // Close button
            AddStyle(styles, OfType<Button>().Class("dialog-close"),
                Set(Layoutable.WidthProperty, 32d),
                Set(Layoutable.HeightProperty, 32d),
                Set(TemplatedControl.PaddingProperty, new Thickness(0)),
                Set(TemplatedControl.BackgroundProperty, TransparentBrush()),
                Set(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
                Set(TemplatedControl.CornerRadiusProperty, new CornerRadius(8)),
                SetResource(TemplatedControl.ForegroundProperty, "AppTextSecondaryBrush"),
                Set(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center),
                Set(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center),
                Set(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)));
            // Hover replaces the transparent background with the overlay brush and brightens the
            // glyph. The 8-unit corner radius from the base style rounds that hover fill.
            AddStyle(styles, OfType<Button>().Class("dialog-close").Class(":pointerover"),
                SetResource(TemplatedControl.BackgroundProperty, "AppOverlayBrush"),
                SetResource(TemplatedControl.ForegroundProperty, "AppTextPrimaryBrush"));

            // Sections
            AddStyle(styles, OfType<Border>().Class("dialog-section"),
                SetResource(Border.BackgroundProperty, "AppCardBrush"),
                SetResource(Border.BorderBrushProperty, "AppBorderBrush"),
                Set(Border.BorderThicknessProperty, new Thickness(1)),
                Set(Border.CornerRadiusProperty, new CornerRadius(12)),
                Set(Decorator.PaddingProperty, new Thickness(14)));
            // Section titles take the accent brush and are centred vertically, for use beside
            // other content in a row.
            AddStyle(styles, OfType<TextBlock>().Class("dialog-section-title"),
                Set(TextBlock.FontSizeProperty, 13d),
                Set(TextBlock.FontWeightProperty, FontWeight.SemiBold),
                SetResource(TextBlock.ForegroundProperty, "AppAccentBrush"),
                Set(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center));

            // Version slots
            AddStyle(styles, OfType<Border>().Class("update-version-slot"),
                SetResource(Border.BackgroundProperty, "AppInputBrush"),
                SetResource(Border.BorderBrushProperty, "AppBorderBrush"),
                Set(Border.BorderThicknessProperty, new Thickness(1)),
                Set(Border.CornerRadiusProperty, new CornerRadius(10)),
                Set(Decorator.PaddingProperty, new Thickness(14, 10, 14, 10)));
            // Two-class selector, added after the plain slot, so a slot that also has "accent"
            // swaps both brushes and keeps the padding, radius and thickness.
            AddStyle(styles, OfType<Border>().Class("update-version-slot").Class("accent"),
                SetResource(Border.BackgroundProperty, "AppAccentSubtleBrush"),
                SetResource(Border.BorderBrushProperty, "AppAccentBorderBrush"));
            // The label and value styles match TextBlocks at any depth inside a slot, so the text
            // inside needs only the uv-label or uv-value class.
            AddStyle(styles, OfType<Border>().Class("update-version-slot").Descendant().OfType<TextBlock>().Class("uv-label"),
                Set(TextBlock.FontSizeProperty, 11d),
                SetResource(TextBlock.ForegroundProperty, "AppTextTertiaryBrush"));
            // CharacterEllipsis cuts a long version string with an ellipsis instead of letting it
            // overflow the slot.
            AddStyle(styles, OfType<Border>().Class("update-version-slot").Descendant().OfType<TextBlock>().Class("uv-value"),
                Set(TextBlock.FontSizeProperty, 15d),
                Set(TextBlock.FontWeightProperty, FontWeight.SemiBold),
                SetResource(TextBlock.ForegroundProperty, "AppTextPrimaryBrush"),
                Set(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis));
            // Added after the generic label style, so labels inside accent slots switch to the
            // accent colour and keep the 11-unit size.
            AddStyle(styles, OfType<Border>().Class("update-version-slot").Class("accent").Descendant().OfType<TextBlock>().Class("uv-label"),
                SetResource(TextBlock.ForegroundProperty, "AppAccentBrush"));
            // Same override for values: the colour changes, and the size, weight and trimming stay
            // from the generic value style.
            AddStyle(styles, OfType<Border>().Class("update-version-slot").Class("accent").Descendant().OfType<TextBlock>().Class("uv-value"),
                SetResource(TextBlock.ForegroundProperty, "AppAccentBrush"));

            // Radio cards
            AddStyle(styles, OfType<ToggleButton>().Class("radio-card"),
                Set(TemplatedControl.BackgroundProperty, TransparentBrush()),
                SetResource(TemplatedControl.BorderBrushProperty, "AppBorderBrush"),
                Set(TemplatedControl.BorderThicknessProperty, new Thickness(1)),
                Set(TemplatedControl.CornerRadiusProperty, new CornerRadius(10)),
                Set(TemplatedControl.PaddingProperty, new Thickness(11, 9, 11, 9)),
                Set(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch),
                Set(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Left),
                Set(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)),
                Set(TemplatedControl.TemplateProperty, DeferredTemplate(&DialogTemplates.RadioCard, serviceProvider)));
            // CardRoot is the Border named in the RadioCard template. The transitions fade its
            // background and border brush between the plain, hover and checked states.
            AddStyle(styles, OfType<ToggleButton>().Class("radio-card").Template().OfType<Border>().Name("CardRoot"),
                Set(Animatable.TransitionsProperty, BrushTransitions(Border.BackgroundProperty, Border.BorderBrushProperty)));
            // The overlay fill on hover is overridden by the checked style below when the card is
            // both hovered and checked, because that style is added later.
            AddStyle(styles, OfType<ToggleButton>().Class("radio-card").Class(":pointerover").Template().OfType<Border>().Name("CardRoot"),
                SetResource(Border.BackgroundProperty, "AppOverlayBrush"));
            // A checked card is filled and outlined with the accent brush, which is why the ring,
            // dot and text styles that follow switch to the on-accent brush.
            AddStyle(styles, OfType<ToggleButton>().Class("radio-card").Class(":checked").Template().OfType<Border>().Name("CardRoot"),
                SetResource(Border.BackgroundProperty, "AppAccentBrush"),
                SetResource(Border.BorderBrushProperty, "AppAccentBrush"));
            // RadioRing and RadioDot are Ellipses named in the card template. Only the checked
            // state changes them here.
            AddStyle(styles, OfType<ToggleButton>().Class("radio-card").Class(":checked").Template().OfType<Ellipse>().Name("RadioRing"),
                SetResource(Shape.StrokeProperty, "AppOnAccentBrush"));
            // Sets IsVisible true while checked. No style here sets it false, so the dot's
            // unchecked visibility comes from the template.
            AddStyle(styles, OfType<ToggleButton>().Class("radio-card").Class(":checked").Template().OfType<Ellipse>().Name("RadioDot"),
                Set(Visual.IsVisibleProperty, true),
                SetResource(Shape.FillProperty, "AppOnAccentBrush"));
            // Card title and subtitle are styled through Descendant(), so any TextBlock with these
            // classes inside the card's content is matched.
            AddStyle(styles, OfType<ToggleButton>().Class("radio-card").Descendant().OfType<TextBlock>().Class("rc-title"),
                Set(TextBlock.FontSizeProperty, 13d),
                Set(TextBlock.FontWeightProperty, FontWeight.Medium),
                SetResource(TextBlock.ForegroundProperty, "AppTextPrimaryBrush"));
            // Subtitles are trimmed with an ellipsis, so long text stays on the card's width.
            AddStyle(styles, OfType<ToggleButton>().Class("radio-card").Descendant().OfType<TextBlock>().Class("rc-subtitle"),
                Set(TextBlock.FontSizeProperty, 11d),
                SetResource(TextBlock.ForegroundProperty, "AppTextTertiaryBrush"),
                Set(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis));
            // Added after the generic title style, so a checked card's title uses the on-accent
            // colour and SemiBold in place of Medium, and keeps the 13-unit size.
            AddStyle(styles, OfType<ToggleButton>().Class("radio-card").Class(":checked").Descendant().OfType<TextBlock>().Class("rc-title"),
                SetResource(TextBlock.ForegroundProperty, "AppOnAccentBrush"),
                Set(TextBlock.FontWeightProperty, FontWeight.SemiBold));
            // The 0.82 opacity keeps the subtitle visibly weaker than the title, since both use
            // the same on-accent brush when checked.
            AddStyle(styles, OfType<ToggleButton>().Class("radio-card").Class(":checked").Descendant().OfType<TextBlock>().Class("rc-subtitle"),
                SetResource(TextBlock.ForegroundProperty, "AppOnAccentBrush"),
                Set(Visual.OpacityProperty, 0.82));

            // Chain chips
            AddStyle(styles, OfType<ToggleButton>().Class("chain-chip"),
                SetResource(TemplatedControl.BackgroundProperty, "AppInputBrush"),
                SetResource(TemplatedControl.BorderBrushProperty, "AppBorderBrush"),
                Set(TemplatedControl.BorderThicknessProperty, new Thickness(1)),
                Set(TemplatedControl.CornerRadiusProperty, new CornerRadius(9)),
                Set(TemplatedControl.PaddingProperty, new Thickness(12, 7, 12, 7)),
                Set(TemplatedControl.FontSizeProperty, 12.5),
                SetResource(TemplatedControl.ForegroundProperty, "AppTextPrimaryBrush"),
                Set(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)),
                Set(TemplatedControl.TemplateProperty, DeferredTemplate(&DialogTemplates.ChainChip, serviceProvider)));
            // ChipRoot is the Border named in the ChainChip template. The brush transitions
            // animate the hover and checked fills below.
            AddStyle(styles, OfType<ToggleButton>().Class("chain-chip").Template().OfType<Border>().Name("ChipRoot"),
                Set(Animatable.TransitionsProperty, BrushTransitions(Border.BackgroundProperty, Border.BorderBrushProperty)));
            // The overlay fill on hover is overridden for checked chips by the checked ChipRoot
            // style, which is added later.
            AddStyle(styles, OfType<ToggleButton>().Class("chain-chip").Class(":pointerover").Template().OfType<Border>().Name("ChipRoot"),
                SetResource(Border.BackgroundProperty, "AppOverlayBrush"));
            // The checked foreground and weight are set on the ToggleButton itself, and the
            // template presumably passes them to the chip's content.
            AddStyle(styles, OfType<ToggleButton>().Class("chain-chip").Class(":checked"),
                SetResource(TemplatedControl.ForegroundProperty, "AppOnAccentBrush"),
                Set(TemplatedControl.FontWeightProperty, FontWeight.SemiBold));
            // A checked chip gets the accent brush for both fill and border, the same as checked
            // segments and radio cards.
            AddStyle(styles, OfType<ToggleButton>().Class("chain-chip").Class(":checked").Template().OfType<Border>().Name("ChipRoot"),
                SetResource(Border.BackgroundProperty, "AppAccentBrush"),
                SetResource(Border.BorderBrushProperty, "AppAccentBrush"));
            // Disabled chips fade to 0.4 opacity. The fill and border are not changed here, so a
            // disabled checked chip keeps the accent fill.
            AddStyle(styles, OfType<ToggleButton>().Class("chain-chip").Class(":disabled"),
                Set(Visual.OpacityProperty, 0.4));
            // Unlike the templated controls, the slot's transitions sit on the Border itself, so
            // any later brush change set on a chain-slot Border animates over 150 ms.
            AddStyle(styles, OfType<Border>().Class("chain-slot"),
                SetResource(Border.BackgroundProperty, "AppInputBrush"),
                SetResource(Border.BorderBrushProperty, "AppBorderBrush"),
                Set(Border.BorderThicknessProperty, new Thickness(1)),
                Set(Border.CornerRadiusProperty, new CornerRadius(10)),
                Set(Decorator.PaddingProperty, new Thickness(12, 8, 12, 8)),
                Set(Layoutable.MinWidthProperty, 150d),
                Set(Animatable.TransitionsProperty, BrushTransitions(Border.BackgroundProperty, Border.BorderBrushProperty)));

            // Connection details
            AddStyle(styles, OfType<TextBlock>().Class("connection-detail-value"),
                Set(TextBlock.FontSizeProperty, 12.5),
                SetResource(TextBlock.ForegroundProperty, "AppTextPrimaryBrush"),
                Set(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
            // PropertyEquals matches only when Tag equals the string "mono". The comma-separated
            // family list is tried in order, and the slightly smaller 12-unit size replaces the
            // base 12.5.
            AddStyle(styles, OfType<TextBlock>().Class("connection-detail-value").PropertyEquals(Control.TagProperty, "mono"),
                Set(TextBlock.FontFamilyProperty, new FontFamily(new Uri(DialogStylesUri), "Consolas, Cascadia Mono, monospace")),
                Set(TextBlock.FontSizeProperty, 12d));
            // The Tag variants come after the base detail style, so each one replaces only the
            // properties it sets and keeps the base wrapping.
            AddStyle(styles, OfType<TextBlock>().Class("connection-detail-value").PropertyEquals(Control.TagProperty, "accent"),
                SetResource(TextBlock.ForegroundProperty, "AppAccentBrush"),
                Set(TextBlock.FontWeightProperty, FontWeight.SemiBold));
            // The muted variant changes only the colour. Size and wrapping come from the base
            // detail style.
            AddStyle(styles, OfType<TextBlock>().Class("connection-detail-value").PropertyEquals(Control.TagProperty, "muted"),
                SetResource(TextBlock.ForegroundProperty, "AppTextTertiaryBrush"));
            // Gives each detail row 5 units of padding above and below.
            AddStyle(styles, OfType<Border>().Class("connection-detail-row"),
                Set(Decorator.PaddingProperty, new Thickness(0, 5, 0, 5)));
            // Added after the plain row style, so a row with "dense" uses 3 units of vertical
            // padding instead of 5.
            AddStyle(styles, OfType<Border>().Class("connection-detail-row").Class("dense"),
                Set(Decorator.PaddingProperty, new Thickness(0, 3, 0, 3)));
        }

        /// <summary>
        /// Passing null as the previous selector starts a new chain. Class, Name, Template and
        /// Descendant calls then extend it left to right.
        /// </summary>
        private static Selector OfType<T>() => Selectors.OfType(null, typeof(T));

        /// <summary>
        /// Each call creates a new Style and appends it to the end of the collection, so the order
        /// of calls sets precedence among matching styles.
        /// </summary>
        private static void AddStyle(Styles styles, Selector selector, params SetterBase[] setters) {
            // The selector is assigned before any setter is added, so the style is complete with
            // both before it goes into the collection.
            var style = new Style { Selector = selector };
            // Setters are added in the order given. No call here passes the same property twice to
            // one style.
            foreach (var setter in setters) {
                style.Add(setter);
            }
            // Appending, not inserting, is what makes each style added later override earlier ones
            // that match the same control.
            styles.Add(style);
        }

        /// <summary>
        /// Holds a fixed value. Values such as a Thickness or a double are passed through
        /// unchanged.
        /// </summary>
        private static Setter Set(AvaloniaProperty property, object value) => new Setter(property, value);

        /// <summary>
        /// Wraps the key in a DynamicResourceExtension, so the brush is looked up from resources in
        /// scope and follows changes to that resource, for example a theme switch, without
        /// rebuilding the styles.
        /// </summary>
        private static Setter SetResource(AvaloniaProperty property, string resourceKey) =>
            new Setter(property, new DynamicResourceExtension(resourceKey));

        /// <summary>
        /// Creates a new immutable brush on each call, so every style that uses it gets its own
        /// instance.
        /// </summary>
        private static ImmutableSolidColorBrush TransparentBrush() => new ImmutableSolidColorBrush(0x00FFFFFFu);

        /// <summary>
        /// Builds a new collection for each style, so no two styles share a Transitions instance.
        /// Both brush properties use the same 150 ms duration, so fill and border fade together.
        /// </summary>
        private static Transitions BrushTransitions(AvaloniaProperty background, AvaloniaProperty borderBrush) =>
            new Transitions {
                new BrushTransition { Property = background, Duration = TimeSpan.FromMilliseconds(150) },
                new BrushTransition { Property = borderBrush, Duration = TimeSpan.FromMilliseconds(150) },
            };

        /// <summary>
        /// The unmanaged function pointer is cast to nint and handed to the XamlIl runtime helper
        /// together with the service provider. The template content is then built by calling that
        /// function only when the template is applied, not while the styles are being filled.
        /// </summary>
        private static unsafe ControlTemplate DeferredTemplate(delegate*<IServiceProvider, object> build, IServiceProvider serviceProvider) =>
            new ControlTemplate {
                Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<Control>((nint)build, serviceProvider),
            };
    }
}
