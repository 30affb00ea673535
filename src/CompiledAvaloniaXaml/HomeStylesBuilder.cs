/*
 * Builds the home page's Avalonia styles in code. Populate creates a few shared selectors once,
 * then appends one Style per rule to the given collection, each made by CreateStyle from a
 * selector and its setters. Small helpers compose the selectors: Classed chains a type with
 * classes, TemplatePresenter reaches the ContentPresenter inside a control's template, and
 * DescendantOf matches nested controls of a type. Colours and shadows are DynamicResourceExtension
 * objects looked up by key, so they follow the current resources. Rules for a more specific state,
 * such as selected, are added after the general ones they refine, so keep that order when
 * inserting styles.
 */
namespace CompiledAvaloniaXaml {
    using System;
    using System.ComponentModel;
    using Avalonia;
    using Avalonia.Controls;
    using Avalonia.Controls.Presenters;
    using Avalonia.Controls.Primitives;
    using Avalonia.Layout;
    using Avalonia.Markup.Xaml.MarkupExtensions;
    using Avalonia.Media;
    using Avalonia.Media.Immutable;
    using Avalonia.Styling;
    using IconPacks.Avalonia.MingCuteIcons;

    /// <summary>
    /// Builds the styles of Styles/HomeStyles.axaml.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static class HomeStylesBuilder {

        /// <summary>
        /// Adds the home page styles to <paramref name="styles"/>.
        /// </summary>
        public static void Populate(IServiceProvider serviceProvider, Styles styles) {
            // Built once and reused below; segmentSelected matches only a Button carrying both the
            // segment and selected classes.
            Selector segment = Classed(typeof(Button), "segment");
            Selector segmentSelected = Classed(typeof(Button), "segment", "selected");
            Selector timeRow = Classed(typeof(Grid), "subscription-time-row");
            Selector tileIcon = Classed(typeof(Border), "tile-icon");

            // The 4-unit padding leaves a rim of track colour around the segment buttons inside
            // it.
            styles.Add(CreateStyle(Classed(typeof(Border), "segment-track"),
                new Setter(Border.BackgroundProperty, DynamicResource("AppOverlaySubtleBrush")),
                new Setter(Border.CornerRadiusProperty, new CornerRadius(12D, 12D, 12D, 12D)),
                new Setter(Decorator.PaddingProperty, new Thickness(4D, 4D, 4D, 4D))));

            // The ARGB value has alpha 0, so the button's own fill is transparent and the visible
            // fill comes from the presenter rules below. Stretch with centred content lets each
            // segment fill its cell while keeping its label centred.
            styles.Add(CreateStyle(segment,
                new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu)),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0D, 0D, 0D, 0D)),
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(9D, 9D, 9D, 9D)),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(0D, 11D, 0D, 11D)),
                new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch),
                new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center),
                new Setter(TemplatedControl.ForegroundProperty, DynamicResource("AppTextSecondaryBrush")),
                new Setter(TemplatedControl.FontSizeProperty, 14D)));

            // Matches the ContentPresenter inside the segment's template, so the fill is set on
            // that presenter rather than on the Button.
            styles.Add(CreateStyle(TemplatePresenter(segment),
                new Setter(ContentPresenter.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu))));

            // A class name starting with ':' is treated by Selectors.Class as a pseudoclass, so
            // this matches while the pointer is over the segment; the pressed rule below uses the
            // same overlay brush.
            styles.Add(CreateStyle(TemplatePresenter(Selectors.Class(segment, ":pointerover")),
                new Setter(ContentPresenter.BackgroundProperty, DynamicResource("AppOverlayBrush"))));

            styles.Add(CreateStyle(TemplatePresenter(Selectors.Class(segment, ":pressed")),
                new Setter(ContentPresenter.BackgroundProperty, DynamicResource("AppOverlayBrush"))));

            // Brightens the text to primary on hover, while the hover fill itself goes on the
            // presenter.
            styles.Add(CreateStyle(Selectors.Class(segment, ":pointerover"),
                new Setter(TemplatedControl.ForegroundProperty, DynamicResource("AppTextPrimaryBrush"))));

            // Comes after the plain segment rules so its foreground and weight take precedence for
            // a selected segment.
            styles.Add(CreateStyle(segmentSelected,
                new Setter(TemplatedControl.ForegroundProperty, DynamicResource("AppOnAccentBrush")),
                new Setter(TemplatedControl.FontWeightProperty, FontWeight.SemiBold)));

            // The selected segment's presenter gets the accent fill in place of the transparent
            // one.
            styles.Add(CreateStyle(TemplatePresenter(segmentSelected),
                new Setter(ContentPresenter.BackgroundProperty, DynamicResource("AppAccentBrush"))));

            // Repeats the accent fill for the hovered and pressed states, so a selected segment
            // does not take the overlay brush from the general hover and press rules.
            styles.Add(CreateStyle(TemplatePresenter(Selectors.Class(segmentSelected, ":pointerover")),
                new Setter(ContentPresenter.BackgroundProperty, DynamicResource("AppAccentBrush"))));

            styles.Add(CreateStyle(TemplatePresenter(Selectors.Class(segmentSelected, ":pressed")),
                new Setter(ContentPresenter.BackgroundProperty, DynamicResource("AppAccentBrush"))));

            // Keeps the on-accent text colour on a hovered selected segment rather than the
            // primary text colour set for hovered segments.
            styles.Add(CreateStyle(Selectors.Class(segmentSelected, ":pointerover"),
                new Setter(TemplatedControl.ForegroundProperty, DynamicResource("AppOnAccentBrush"))));

            styles.Add(CreateStyle(Classed(typeof(TextBlock), "home-metric-value"),
                new Setter(TextBlock.FontSizeProperty, 15D),
                new Setter(TextBlock.FontWeightProperty, FontWeight.SemiBold),
                new Setter(TextBlock.ForegroundProperty, DynamicResource("AppTextPrimaryBrush")),
                new Setter(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis)));

            styles.Add(CreateStyle(Classed(typeof(Border), "metric-cell"),
                new Setter(Border.BackgroundProperty, DynamicResource("AppOverlaySubtleBrush")),
                new Setter(Border.CornerRadiusProperty, new CornerRadius(12D, 12D, 12D, 12D)),
                new Setter(Decorator.PaddingProperty, new Thickness(12D, 10D, 12D, 10D))));

            styles.Add(CreateStyle(Classed(typeof(TextBlock), "home-subscription-name"),
                new Setter(TextBlock.FontSizeProperty, 16D),
                new Setter(TextBlock.FontWeightProperty, FontWeight.SemiBold),
                new Setter(TextBlock.ForegroundProperty, DynamicResource("AppTextPrimaryBrush")),
                new Setter(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis)));

            // Needs both classes; it raises the size from 16 to 18 and the weight to Bold, and the
            // brush and trimming still come from the rule above.
            styles.Add(CreateStyle(Classed(typeof(TextBlock), "home-subscription-name", "large"),
                new Setter(TextBlock.FontSizeProperty, 18D),
                new Setter(TextBlock.FontWeightProperty, FontWeight.Bold)));

            styles.Add(CreateStyle(Classed(typeof(TextBlock), "subscription-stat-value"),
                new Setter(TextBlock.FontSizeProperty, 21D),
                new Setter(TextBlock.FontWeightProperty, FontWeight.Bold),
                new Setter(TextBlock.ForegroundProperty, DynamicResource("AppTextPrimaryBrush"))));

            // A compact stat value drops from 21 to 16 while keeping the bold weight and brush set
            // above.
            styles.Add(CreateStyle(Classed(typeof(TextBlock), "subscription-stat-value", "compact"),
                new Setter(TextBlock.FontSizeProperty, 16D)));

            styles.Add(CreateStyle(Classed(typeof(StackPanel), "subscription-traffic"),
                new Setter(StackPanel.SpacingProperty, 5D)));

            // Descendant matching reaches icons nested at any depth in the time row, not only its
            // direct children.
            styles.Add(CreateStyle(DescendantOf(timeRow, typeof(PackIconMingCuteIcons)),
                new Setter(Layoutable.WidthProperty, 13D),
                new Setter(Layoutable.HeightProperty, 13D),
                new Setter(TemplatedControl.ForegroundProperty, DynamicResource("AppTextTertiaryBrush")),
                new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center)));

            styles.Add(CreateStyle(DescendantOf(timeRow, typeof(TextBlock)),
                new Setter(TextBlock.FontSizeProperty, 12D)));

            styles.Add(CreateStyle(Classed(typeof(Border), "surface-tile"),
                new Setter(Border.BackgroundProperty, DynamicResource("AppSurfaceBrush")),
                new Setter(Border.BorderBrushProperty, DynamicResource("AppBorderBrush")),
                new Setter(Border.BorderThicknessProperty, new Thickness(1D, 1D, 1D, 1D)),
                new Setter(Border.CornerRadiusProperty, new CornerRadius(16D, 16D, 16D, 16D)),
                new Setter(Decorator.PaddingProperty, new Thickness(16D, 16D, 16D, 16D)),
                new Setter(Border.BoxShadowProperty, DynamicResource("AppSurfaceRaisedShadow"))));

            // A corner radius far above half of the 38-unit size rounds the tile into a circle.
            styles.Add(CreateStyle(tileIcon,
                new Setter(Layoutable.WidthProperty, 38D),
                new Setter(Layoutable.HeightProperty, 38D),
                new Setter(Border.CornerRadiusProperty, new CornerRadius(999D, 999D, 999D, 999D)),
                new Setter(Border.BackgroundProperty, DynamicResource("AppAccentTintBrush"))));

            // Gives the default accent colour to the icon, which is centred inside the circle.
            styles.Add(CreateStyle(DescendantOf(tileIcon, typeof(PackIconMingCuteIcons)),
                new Setter(TemplatedControl.ForegroundProperty, DynamicResource("AppAccentBrush")),
                new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center),
                new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center)));

            // Only the size changes; the 999 radius carries over, so the smaller tile stays
            // circular.
            styles.Add(CreateStyle(Selectors.Class(tileIcon, "sm"),
                new Setter(Layoutable.WidthProperty, 30D),
                new Setter(Layoutable.HeightProperty, 30D)));

            // Each call adds a colour variant after the defaults above, so a tile with, for
            // example, the "success" class swaps both its tint and its icon colour.
            AddTileIconVariant(styles, tileIcon, "success", "AppSuccessTintBrush", "AppSuccessBrush");
            AddTileIconVariant(styles, tileIcon, "violet", "AppVioletTintBrush", "AppVioletBrush");
            AddTileIconVariant(styles, tileIcon, "cyan", "AppCyanTintBrush", "AppCyanBrush");
            AddTileIconVariant(styles, tileIcon, "warning", "AppWarningTintBrush", "AppWarningBrush");
            AddTileIconVariant(styles, tileIcon, "danger", "AppDangerTintBrush", "AppDangerBrush");
            AddTileIconVariant(styles, tileIcon, "download", "AppDownloadTintBrush", "AppDownloadBrush");
            AddTileIconVariant(styles, tileIcon, "memory", "AppMemoryTintBrush", "AppMemoryBrush");
        }

        /// <summary>
        /// Adds two styles: one for the variant's background tint and one for the icon foreground.
        /// For example, "cyan" gives Border.tile-icon.cyan the AppCyanTintBrush and any icon inside
        /// it the AppCyanBrush.
        /// </summary>
        private static void AddTileIconVariant(Styles styles, Selector tileIcon, string variant, string tintBrushKey, string iconBrushKey) {
            Selector variantSelector = Selectors.Class(tileIcon, variant);
            styles.Add(CreateStyle(variantSelector,
                new Setter(Border.BackgroundProperty, DynamicResource(tintBrushKey))));
            styles.Add(CreateStyle(DescendantOf(variantSelector, typeof(PackIconMingCuteIcons)),
                new Setter(TemplatedControl.ForegroundProperty, DynamicResource(iconBrushKey))));
        }

        /// <summary>
        /// Setters are added in the order given; with no setters the style still carries its
        /// selector but sets nothing.
        /// </summary>
        private static Style CreateStyle(Selector selector, params SetterBase[] setters) {
            Style style = new Style() { Selector = selector };
            foreach (SetterBase setter in setters) {
                style.Add(setter);
            }
            return style;
        }

        /// <summary>
        /// Starts from a bare type match and appends each class, so every class must be present.
        /// Classed(Button, "segment", "selected") yields Button.segment.selected, and with no
        /// classes the selector matches the type alone.
        /// </summary>
        private static Selector Classed(Type type, params string[] classes) {
            Selector selector = Selectors.OfType(null, type);
            foreach (string className in classes) {
                selector = Selectors.Class(selector, className);
            }
            return selector;
        }

        /// <summary>
        /// Produces the equivalent of "owner /template/ ContentPresenter", so the match happens
        /// inside the owner's control template.
        /// </summary>
        private static Selector TemplatePresenter(Selector owner) {
            return Selectors.OfType(Selectors.Template(owner), typeof(ContentPresenter));
        }

        /// <summary>
        /// Produces "owner Type", which matches a control of that type at any depth under the
        /// owner.
        /// </summary>
        private static Selector DescendantOf(Selector owner, Type type) {
            return Selectors.OfType(Selectors.Descendant(owner), type);
        }

        /// <summary>
        /// Returns the markup extension rather than a resolved value, so the setter looks the key
        /// up when the style applies and follows later changes to that resource.
        /// </summary>
        private static object DynamicResource(string key) {
            return new DynamicResourceExtension(key);
        }
    }
}
