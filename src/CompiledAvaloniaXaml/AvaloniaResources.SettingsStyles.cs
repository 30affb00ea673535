/*
 * Fills a Styles collection with class-keyed styles for rows, inputs, icons, panels and links.
 * Each block builds one Style from a selector, adds setters and appends it to root, so later
 * styles win over earlier ones where selectors overlap. A XamlIl context carries a parent stack.
 * OpenStyle/CloseStyle, SetResource and the template block push and pop that stack so
 * dynamic-resource lookups and the template factory see the right ancestors. Every push has a
 * matching pop, ending with root's pop before the name scope is completed.
 */
using System;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using IconPacks.Avalonia.MingCuteIcons;

namespace CompiledAvaloniaXaml
{
    public partial class AvaloniaResources
    {
        /// <summary>
        /// Marked unsafe only because the swatch template is passed as a function pointer;
        /// everything else here just builds Style and Setter objects and appends them to root.
        /// </summary>
        public static unsafe void PopulateSettingsStyles(IServiceProvider serviceProvider, Styles root)
        {
            // The context gets the namespace table and the stylesheet's resource URI.
            // DynamicResourceExtension.ProvideValue and the template factory take their service
            // provider, parent stack and target property from this object.
            var context = new XamlIlContext.Context<Styles>(serviceProvider, new object[] { SettingsStylesNamespaces.Singleton }, "avares://stelliberty/Styles/SettingsStyles.axaml");
            context.RootObject = root;
            context.IntermediateRoot = root;
            // Root stays at the bottom of the parent stack for the whole method and is popped at
            // the end, so every push below must be balanced by a pop before the next style starts.
            context.PushParent(root);

            Style style;

            // Styles whose setters read the context (a dynamic resource or, here, a template) are
            // opened with OpenStyle so the style sits on the parent stack while they are built.
            // Styles of plain values use NewStyle and are added straight to root.
            style = OpenStyle(WithClass(typeof(Button), "accent-swatch"));
            Set(style, Layoutable.WidthProperty, 32d);
            Set(style, Layoutable.HeightProperty, 32d);
            Set(style, TemplatedControl.PaddingProperty, new Thickness(0d));
            Set(style, TemplatedControl.BorderThicknessProperty, new Thickness(0d));
            // The setter and then the template are pushed in turn, so the parents are root, style,
            // setter and template when the factory captures the context. Both are popped before
            // the setter joins the style.
            var templateSetter = new Setter();
            context.PushParent(templateSetter);
            templateSetter.Property = TemplatedControl.TemplateProperty;
            var template = new ControlTemplate();
            context.PushParent(template);
            // SettingsTemplates.AccentSwatch supplies the swatch's visual tree. Its address is
            // passed as nint together with the context, and the returned factory becomes the
            // template content, so that function, not this method, builds the tree.
            delegate*<IServiceProvider, object> buildTemplate = &SettingsTemplates.AccentSwatch;
            template.Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<Control>((nint)buildTemplate, context);
            context.PopParent();
            templateSetter.Value = template;
            context.PopParent();
            style.Add(templateSetter);
            CloseStyle(style);

            // Pseudo-classes are passed as class names with a leading colon, giving
            // Button.accent-swatch:pointerover; hovering a swatch draws it at 85 percent opacity.
            style = NewStyle(Selectors.Class(WithClass(typeof(Button), "accent-swatch"), ":pointerover"));
            Set(style, Visual.OpacityProperty, 0.85);
            root.Add(style);

            style = OpenStyle(WithClass(typeof(Border), "surface-group"));
            // Brushes and the shadow are bound by resource key, so changing those resources
            // reaches existing groups without rebuilding these styles.
            SetResource(style, Border.BackgroundProperty, "AppSettingsGroupBrush");
            SetResource(style, Border.BorderBrushProperty, "AppBorderBrush");
            Set(style, Border.BorderThicknessProperty, new Thickness(1d));
            Set(style, Border.CornerRadiusProperty, new CornerRadius(15d));
            Set(style, Decorator.PaddingProperty, new Thickness(0d));
            SetResource(style, Border.BoxShadowProperty, "AppSurfaceRaisedShadow");
            CloseStyle(style);

            style = OpenStyle(WithClass(typeof(TextBlock), "surface-group-title"));
            Set(style, TextBlock.FontSizeProperty, 12d);
            Set(style, TextBlock.FontWeightProperty, FontWeight.SemiBold);
            Set(style, TextBlock.LetterSpacingProperty, 1d);
            SetResource(style, TextBlock.ForegroundProperty, "AppTextTertiaryBrush");
            // Thickness arguments run left, top, right, bottom: 8 left, 8 top, 0 right and 10
            // below the title.
            Set(style, Layoutable.MarginProperty, new Thickness(8d, 8d, 0d, 10d));
            CloseStyle(style);

            // Base row look: radius 0, with padding of 20 left and right and 16 top and bottom.
            // The first, last and only styles further down replace the radius because they come
            // later and carry an extra class.
            style = NewStyle(WithClass(typeof(Button), "settings-row"));
            Set(style, TemplatedControl.BackgroundProperty, Transparent());
            Set(style, TemplatedControl.BorderThicknessProperty, new Thickness(0d));
            Set(style, TemplatedControl.CornerRadiusProperty, new CornerRadius(0d));
            Set(style, TemplatedControl.PaddingProperty, new Thickness(20d, 16d, 20d, 16d));
            Set(style, Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
            Set(style, ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch);
            root.Add(style);

            style = OpenStyle(Selectors.Class(WithClass(typeof(Button), "settings-row"), ":pointerover"));
            SetResource(style, TemplatedControl.BackgroundProperty, "AppOverlayBrush");
            CloseStyle(style);

            // Comes after the plain hover style, so a row that also has suppress-pointerover keeps
            // a transparent background instead of AppOverlayBrush while hovered.
            style = NewStyle(Selectors.Class(Selectors.Class(WithClass(typeof(Button), "settings-row"), "suppress-pointerover"), ":pointerover"));
            Set(style, TemplatedControl.BackgroundProperty, Transparent());
            root.Add(style);

            // The same suppression reaches into the row's template:
            // Button.settings-row.suppress-pointerover:pointerover /template/
            // ContentPresenter#PART_ContentPresenter. This makes the presenter's own background
            // and border brush transparent on hover too.
            style = NewStyle(InTemplate(Selectors.Class(Selectors.Class(WithClass(typeof(Button), "settings-row"), "suppress-pointerover"), ":pointerover"), typeof(ContentPresenter), "PART_ContentPresenter"));
            Set(style, ContentPresenter.BackgroundProperty, Transparent());
            Set(style, ContentPresenter.BorderBrushProperty, Transparent());
            root.Add(style);

            // A disabled row draws at 45 percent opacity.
            style = NewStyle(Selectors.Class(WithClass(typeof(Button), "settings-row"), ":disabled"));
            Set(style, Visual.OpacityProperty, 0.45);
            root.Add(style);

            // CornerRadius arguments run top-left, top-right, bottom-right, bottom-left. A first
            // row rounds only its top corners by 14, a last row only its bottom ones, and an only
            // row all four.
            style = NewStyle(Selectors.Class(WithClass(typeof(Button), "settings-row"), "first"));
            Set(style, TemplatedControl.CornerRadiusProperty, new CornerRadius(14d, 14d, 0d, 0d));
            root.Add(style);

            style = NewStyle(Selectors.Class(WithClass(typeof(Button), "settings-row"), "last"));
            Set(style, TemplatedControl.CornerRadiusProperty, new CornerRadius(0d, 0d, 14d, 14d));
            root.Add(style);

            style = NewStyle(Selectors.Class(WithClass(typeof(Button), "settings-row"), "only"));
            Set(style, TemplatedControl.CornerRadiusProperty, new CornerRadius(14d));
            root.Add(style);

            style = OpenStyle(WithClass(typeof(Border), "settings-row-divider"));
            Set(style, Layoutable.HeightProperty, 1d);
            // Insets the one-unit divider by 20 on both sides, the same 20 as the rows' horizontal
            // padding.
            Set(style, Layoutable.MarginProperty, new Thickness(20d, 0d, 20d, 0d));
            SetResource(style, Border.BackgroundProperty, "AppBorderBrush");
            Set(style, Visual.OpacityProperty, 0.6);
            CloseStyle(style);

            style = OpenStyle(WithClass(typeof(Border), "settings-icon-badge"));
            Set(style, Layoutable.WidthProperty, 36d);
            Set(style, Layoutable.HeightProperty, 36d);
            // Radius 18 is half of the 36 side, so the badge draws as a circle.
            Set(style, Border.CornerRadiusProperty, new CornerRadius(18d));
            SetResource(style, Border.BackgroundProperty, "AppAccentSubtleBrush");
            Set(style, Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            Set(style, Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center);
            CloseStyle(style);

            // The selector names the MingCute icon control type, so only that icon type with the
            // class is styled.
            style = OpenStyle(WithClass(typeof(PackIconMingCuteIcons), "settings-entry-icon"));
            Set(style, Layoutable.WidthProperty, 18d);
            Set(style, Layoutable.HeightProperty, 18d);
            SetResource(style, TemplatedControl.ForegroundProperty, "AppAccentBrush");
            Set(style, Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            Set(style, Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center);
            CloseStyle(style);

            style = NewStyle(WithClass(typeof(PackIconMingCuteIcons), "settings-theme-icon"));
            // A render transform moves the drawn icon 1.5 units to the right without changing its
            // layout size or position. NewStyle suffices because no setter here reads the context.
            var themeIconShift = new TranslateTransform();
            themeIconShift.X = 1.5;
            Set(style, Visual.RenderTransformProperty, themeIconShift);
            root.Add(style);

            style = OpenStyle(WithClass(typeof(PackIconMingCuteIcons), "settings-chevron"));
            Set(style, Layoutable.WidthProperty, 14d);
            Set(style, Layoutable.HeightProperty, 14d);
            Set(style, Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            Set(style, Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center);
            SetResource(style, TemplatedControl.ForegroundProperty, "AppTextTertiaryBrush");
            CloseStyle(style);

            style = OpenStyle(WithClass(typeof(PackIconMingCuteIcons), "settings-back-icon"));
            Set(style, Layoutable.WidthProperty, 18d);
            Set(style, Layoutable.HeightProperty, 18d);
            SetResource(style, TemplatedControl.ForegroundProperty, "AppTextPrimaryBrush");
            CloseStyle(style);

            style = NewStyle(WithClass(typeof(Border), "settings-inline-row"));
            Set(style, Decorator.PaddingProperty, new Thickness(20d, 14d, 20d, 14d));
            Set(style, Border.BackgroundProperty, Transparent());
            root.Add(style);

            // Zero padding and zero minimum sizes let the button shrink to its content, and
            // transparent brushes with no border leave only the content visible, shown with a hand
            // cursor.
            style = NewStyle(WithClass(typeof(Button), "settings-toggle-command"));
            Set(style, TemplatedControl.PaddingProperty, new Thickness(0d));
            Set(style, Layoutable.MinWidthProperty, 0d);
            Set(style, Layoutable.MinHeightProperty, 0d);
            Set(style, TemplatedControl.BackgroundProperty, Transparent());
            Set(style, TemplatedControl.BorderBrushProperty, Transparent());
            Set(style, TemplatedControl.BorderThicknessProperty, new Thickness(0d));
            Set(style, InputElement.CursorProperty, new Cursor(StandardCursorType.Hand));
            root.Add(style);

            // On hover the template's PART_ContentPresenter gets transparent background and border
            // brushes, so the button shows no hover fill.
            style = NewStyle(InTemplate(Selectors.Class(WithClass(typeof(Button), "settings-toggle-command"), ":pointerover"), typeof(ContentPresenter), "PART_ContentPresenter"));
            Set(style, ContentPresenter.BackgroundProperty, Transparent());
            Set(style, ContentPresenter.BorderBrushProperty, Transparent());
            root.Add(style);

            // While pressed, the presenter stays transparent and is pinned to full opacity.
            style = NewStyle(InTemplate(Selectors.Class(WithClass(typeof(Button), "settings-toggle-command"), ":pressed"), typeof(ContentPresenter), "PART_ContentPresenter"));
            Set(style, ContentPresenter.BackgroundProperty, Transparent());
            Set(style, Visual.OpacityProperty, 1d);
            root.Add(style);

            style = OpenStyle(WithClass(typeof(TextBlock), "settings-row-title"));
            Set(style, TextBlock.FontSizeProperty, 14d);
            Set(style, TextBlock.FontWeightProperty, FontWeight.SemiBold);
            SetResource(style, TextBlock.ForegroundProperty, "AppTextPrimaryBrush");
            Set(style, Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center);
            CloseStyle(style);

            style = OpenStyle(WithClass(typeof(TextBlock), "settings-row-subtitle"));
            Set(style, TextBlock.FontSizeProperty, 12d);
            SetResource(style, TextBlock.ForegroundProperty, "AppTextTertiaryBrush");
            CloseStyle(style);

            style = OpenStyle(WithClass(typeof(TextBox), "settings-input"));
            SetResource(style, TemplatedControl.BackgroundProperty, "AppInputBrush");
            Set(style, TemplatedControl.BorderThicknessProperty, new Thickness(1d));
            SetResource(style, TemplatedControl.BorderBrushProperty, "AppBorderBrush");
            Set(style, TemplatedControl.CornerRadiusProperty, new CornerRadius(12d));
            // Padding is 12 horizontal and 8 vertical, and MinHeight 38 keeps single-line inputs
            // at a common height with centered text.
            Set(style, TemplatedControl.PaddingProperty, new Thickness(12d, 8d, 12d, 8d));
            Set(style, Layoutable.MinHeightProperty, 38d);
            Set(style, TextBox.VerticalContentAlignmentProperty, VerticalAlignment.Center);
            CloseStyle(style);

            // At 10,000 ticks per millisecond, 1,500,000 ticks is 150 ms. The transitions sit on
            // the template's border so its background and border brush fade when the hover and
            // focus styles below change them.
            style = NewStyle(InTemplate(WithClass(typeof(TextBox), "settings-input"), typeof(Border), "PART_ContentPresenterBorder"));
            SetBrushTransitions(style, Border.BackgroundProperty, Border.BorderBrushProperty, 1500000L);
            root.Add(style);

            style = OpenStyle(InTemplate(Selectors.Class(WithClass(typeof(TextBox), "settings-input"), ":pointerover"), typeof(Border), "PART_ContentPresenterBorder"));
            SetResource(style, Border.BackgroundProperty, "AppInputHoverBrush");
            SetResource(style, Border.BorderBrushProperty, "AppBorderBrush");
            CloseStyle(style);

            // Declared after the hover style, so an input that is both hovered and focused shows
            // AppAccentBorderBrush as its border.
            style = OpenStyle(InTemplate(Selectors.Class(WithClass(typeof(TextBox), "settings-input"), ":focus"), typeof(Border), "PART_ContentPresenterBorder"));
            SetResource(style, Border.BorderBrushProperty, "AppAccentBorderBrush");
            CloseStyle(style);

            // Being later than the base input style, this replaces MinHeight 38 with 84 and
            // centered content with top-aligned, wrapping text.
            style = NewStyle(Selectors.Class(WithClass(typeof(TextBox), "settings-input"), "multiline"));
            Set(style, Layoutable.MinHeightProperty, 84d);
            Set(style, TextBox.VerticalContentAlignmentProperty, VerticalAlignment.Top);
            Set(style, TextBox.TextWrappingProperty, TextWrapping.Wrap);
            root.Add(style);

            style = OpenStyle(WithClass(typeof(Button), "settings-reset"));
            SetResource(style, TemplatedControl.BackgroundProperty, "AppInputBrush");
            SetResource(style, TemplatedControl.BorderBrushProperty, "AppBorderBrush");
            Set(style, TemplatedControl.BorderThicknessProperty, new Thickness(1d));
            Set(style, TemplatedControl.CornerRadiusProperty, new CornerRadius(10d));
            Set(style, TemplatedControl.PaddingProperty, new Thickness(13d, 7d, 13d, 7d));
            Set(style, Layoutable.MinHeightProperty, 34d);
            Set(style, TemplatedControl.FontSizeProperty, 13d);
            SetResource(style, TemplatedControl.ForegroundProperty, "AppTextSecondaryBrush");
            CloseStyle(style);

            // Same 150 ms fades, here on the reset button's content presenter, which the hover and
            // pressed styles below recolor.
            style = NewStyle(InTemplate(WithClass(typeof(Button), "settings-reset"), typeof(ContentPresenter), "PART_ContentPresenter"));
            SetBrushTransitions(style, ContentPresenter.BackgroundProperty, ContentPresenter.BorderBrushProperty, 1500000L);
            root.Add(style);

            // Hover changes the button's foreground, while the next style changes background and
            // border on the presenter inside its template.
            style = OpenStyle(Selectors.Class(WithClass(typeof(Button), "settings-reset"), ":pointerover"));
            SetResource(style, TemplatedControl.ForegroundProperty, "AppTextPrimaryBrush");
            CloseStyle(style);

            style = OpenStyle(InTemplate(Selectors.Class(WithClass(typeof(Button), "settings-reset"), ":pointerover"), typeof(ContentPresenter), "PART_ContentPresenter"));
            SetResource(style, ContentPresenter.BackgroundProperty, "AppInputHoverBrush");
            SetResource(style, ContentPresenter.BorderBrushProperty, "AppAccentBorderBrush");
            CloseStyle(style);

            // Comes after the hover style, so when a reset button is both hovered and pressed the
            // presenter background is AppOverlayBrush while its border stays AppAccentBorderBrush.
            style = OpenStyle(InTemplate(Selectors.Class(WithClass(typeof(Button), "settings-reset"), ":pressed"), typeof(ContentPresenter), "PART_ContentPresenter"));
            SetResource(style, ContentPresenter.BackgroundProperty, "AppOverlayBrush");
            CloseStyle(style);

            style = OpenStyle(WithClass(typeof(Button), "settings-icon-entry"));
            Set(style, Layoutable.WidthProperty, 34d);
            Set(style, Layoutable.HeightProperty, 34d);
            Set(style, TemplatedControl.PaddingProperty, new Thickness(0d));
            // Radius 17 is half of the 34 side, making the entry button circular.
            Set(style, TemplatedControl.CornerRadiusProperty, new CornerRadius(17d));
            Set(style, TemplatedControl.BackgroundProperty, Transparent());
            Set(style, TemplatedControl.BorderBrushProperty, Transparent());
            Set(style, TemplatedControl.BorderThicknessProperty, new Thickness(0d));
            SetResource(style, TemplatedControl.ForegroundProperty, "AppTextSecondaryBrush");
            Set(style, ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center);
            Set(style, ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center);
            CloseStyle(style);

            style = NewStyle(InTemplate(WithClass(typeof(Button), "settings-icon-entry"), typeof(ContentPresenter), "PART_ContentPresenter"));
            SetBrushTransitions(style, ContentPresenter.BackgroundProperty, ContentPresenter.BorderBrushProperty, 1500000L);
            root.Add(style);

            // Hover sets the overlay background on the button itself and again on its template's
            // presenter below, with the presenter's border kept transparent.
            style = OpenStyle(Selectors.Class(WithClass(typeof(Button), "settings-icon-entry"), ":pointerover"));
            SetResource(style, TemplatedControl.BackgroundProperty, "AppOverlayBrush");
            SetResource(style, TemplatedControl.ForegroundProperty, "AppTextPrimaryBrush");
            CloseStyle(style);

            style = OpenStyle(InTemplate(Selectors.Class(WithClass(typeof(Button), "settings-icon-entry"), ":pointerover"), typeof(ContentPresenter), "PART_ContentPresenter"));
            SetResource(style, ContentPresenter.BackgroundProperty, "AppOverlayBrush");
            Set(style, ContentPresenter.BorderBrushProperty, Transparent());
            CloseStyle(style);

            style = OpenStyle(WithClass(typeof(Border), "surface-panel"));
            SetResource(style, Border.BackgroundProperty, "AppCardBrush");
            SetResource(style, Border.BorderBrushProperty, "AppBorderBrush");
            Set(style, Border.BorderThicknessProperty, new Thickness(1d));
            Set(style, Border.CornerRadiusProperty, new CornerRadius(15d));
            Set(style, Decorator.PaddingProperty, new Thickness(20d, 14d, 20d, 14d));
            SetResource(style, Border.BoxShadowProperty, "AppSurfaceRaisedShadow");
            CloseStyle(style);

            // A panel that also has the list class keeps every other panel setter and swaps only
            // the shadow resource.
            style = OpenStyle(Selectors.Class(WithClass(typeof(Border), "surface-panel"), "list"));
            SetResource(style, Border.BoxShadowProperty, "AppSurfaceListShadow");
            CloseStyle(style);

            style = OpenStyle(WithClass(typeof(Button), "about-link"));
            Set(style, TemplatedControl.PaddingProperty, new Thickness(16d, 15d, 16d, 15d));
            // MinHeight 104 with stretched content lets the link card fill its width and its
            // content use the full card.
            Set(style, Layoutable.MinHeightProperty, 104d);
            Set(style, Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
            Set(style, ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch);
            Set(style, ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Stretch);
            SetResource(style, TemplatedControl.BackgroundProperty, "AppCardBrush");
            SetResource(style, TemplatedControl.BorderBrushProperty, "AppBorderBrush");
            Set(style, TemplatedControl.BorderThicknessProperty, new Thickness(1d));
            Set(style, TemplatedControl.CornerRadiusProperty, new CornerRadius(18d));
            CloseStyle(style);

            style = NewStyle(InTemplate(WithClass(typeof(Button), "about-link"), typeof(ContentPresenter), "PART_ContentPresenter"));
            // 1,600,000 ticks is 160 ms, slightly longer than the 150 ms used for the settings
            // buttons.
            SetBrushTransitions(style, ContentPresenter.BackgroundProperty, ContentPresenter.BorderBrushProperty, 1600000L);
            root.Add(style);

            style = OpenStyle(Selectors.Class(WithClass(typeof(Button), "about-link"), ":pointerover"));
            SetResource(style, TemplatedControl.BackgroundProperty, "AppOverlaySubtleBrush");
            SetResource(style, TemplatedControl.BorderBrushProperty, "AppAccentBorderBrush");
            CloseStyle(style);

            // Declared after hover, so while pressed the background is AppOverlayBrush and the
            // hover border brush stays.
            style = OpenStyle(Selectors.Class(WithClass(typeof(Button), "about-link"), ":pressed"));
            SetResource(style, TemplatedControl.BackgroundProperty, "AppOverlayBrush");
            CloseStyle(style);

            style = OpenStyle(WithClass(typeof(Border), "about-link-icon-badge"));
            Set(style, Layoutable.WidthProperty, 42d);
            Set(style, Layoutable.HeightProperty, 42d);
            // Radius 15 on a 42 side leaves straight edges, so this badge is a rounded square
            // rather than a circle.
            Set(style, Border.CornerRadiusProperty, new CornerRadius(15d));
            SetResource(style, Border.BackgroundProperty, "AppAccentSubtleBrush");
            SetResource(style, Border.BorderBrushProperty, "AppAccentBorderBrush");
            Set(style, Border.BorderThicknessProperty, new Thickness(1d));
            Set(style, Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center);
            CloseStyle(style);

            style = OpenStyle(WithClass(typeof(PackIconMingCuteIcons), "about-link-icon"));
            Set(style, Layoutable.WidthProperty, 19d);
            Set(style, Layoutable.HeightProperty, 19d);
            Set(style, Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            Set(style, Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center);
            SetResource(style, TemplatedControl.ForegroundProperty, "AppAccentBrush");
            CloseStyle(style);

            style = NewStyle(WithClass(typeof(StackPanel), "about-link-content"));
            Set(style, StackPanel.SpacingProperty, 5d);
            Set(style, Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center);
            root.Add(style);

            style = OpenStyle(WithClass(typeof(TextBlock), "about-link-title"));
            Set(style, TextBlock.FontSizeProperty, 14d);
            Set(style, TextBlock.FontWeightProperty, FontWeight.SemiBold);
            SetResource(style, TextBlock.ForegroundProperty, "AppTextPrimaryBrush");
            CloseStyle(style);

            style = OpenStyle(WithClass(typeof(TextBlock), "about-link-subtitle"));
            Set(style, TextBlock.FontSizeProperty, 12d);
            SetResource(style, TextBlock.ForegroundProperty, "AppTextTertiaryBrush");
            Set(style, TextBlock.TextWrappingProperty, TextWrapping.Wrap);
            CloseStyle(style);

            style = OpenStyle(WithClass(typeof(PackIconMingCuteIcons), "about-link-arrow"));
            Set(style, Layoutable.WidthProperty, 14d);
            Set(style, Layoutable.HeightProperty, 14d);
            Set(style, Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            Set(style, Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center);
            SetResource(style, TemplatedControl.ForegroundProperty, "AppTextTertiaryBrush");
            // The arrow rests at 62 percent opacity in the tertiary text color.
            Set(style, Visual.OpacityProperty, 0.62);
            CloseStyle(style);

            // Matches any about-link-arrow icon anywhere inside a hovered about-link button.
            // Coming later and being more specific, it overrides the resting 0.62 opacity and
            // tertiary color with 0.9 and the accent brush.
            style = OpenStyle(Selectors.Class(Selectors.OfType(Selectors.Descendant(Selectors.Class(WithClass(typeof(Button), "about-link"), ":pointerover")), typeof(PackIconMingCuteIcons)), "about-link-arrow"));
            SetResource(style, TemplatedControl.ForegroundProperty, "AppAccentBrush");
            Set(style, Visual.OpacityProperty, 0.9);
            CloseStyle(style);

            style = NewStyle(WithClass(typeof(Button), "settings-back"));
            Set(style, TemplatedControl.BackgroundProperty, Transparent());
            Set(style, TemplatedControl.BorderThicknessProperty, new Thickness(0d));
            Set(style, TemplatedControl.PaddingProperty, new Thickness(0d));
            Set(style, Layoutable.WidthProperty, 36d);
            Set(style, Layoutable.HeightProperty, 36d);
            // 36 by 36 with radius 10 gives a rounded square; its hover background comes from the
            // next style.
            Set(style, TemplatedControl.CornerRadiusProperty, new CornerRadius(10d));
            Set(style, ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center);
            Set(style, ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center);
            root.Add(style);

            style = OpenStyle(Selectors.Class(WithClass(typeof(Button), "settings-back"), ":pointerover"));
            SetResource(style, TemplatedControl.BackgroundProperty, "AppOverlayBrush");
            CloseStyle(style);

            // Pops root, pushed when the context was set up, leaving the parent stack empty.
            context.PopParent();
            // A name scope is attached only when the root is a StyledElement. The scope is
            // completed either way, so no names can be registered afterwards.
            if ((object)root is StyledElement element)
            {
                NameScope.SetNameScope(element, context.AvaloniaNameScope);
            }
            context.AvaloniaNameScope.Complete();

            // Local functions capture context and root and may be called above their declaration.
            // This one yields Type.class, e.g. Button.settings-row; OfType with a null previous
            // selector starts a new chain.
            Selector WithClass(Type type, string className)
                => Selectors.Class(Selectors.OfType(null, type), className);

            // Yields owner /template/ PartType#name, e.g. Button.settings-reset:pointerover
            // /template/ ContentPresenter#PART_ContentPresenter. This targets the named part
            // inside the control's template rather than the control itself.
            Selector InTemplate(Selector owner, Type partType, string partName)
                => Selectors.Name(Selectors.OfType(Selectors.Template(owner), partType), partName);

            // Leaves the context untouched; the caller must add the style to root itself. Every
            // use here holds only setters built by Set.
            Style NewStyle(Selector selector)
            {
                var created = new Style();
                created.Selector = selector;
                return created;
            }

            // Pushes the style as the current parent; each call is paired with CloseStyle before
            // the next style starts.
            Style OpenStyle(Selector selector)
            {
                var opened = new Style();
                context.PushParent(opened);
                opened.Selector = selector;
                return opened;
            }

            // Pops before adding, so the parent stack is back to root alone when the next style
            // begins.
            void CloseStyle(Style closed)
            {
                context.PopParent();
                root.Add(closed);
            }

            // Stores the given object as the setter's fixed value; nothing is resolved through the
            // context.
            void Set(Style owner, AvaloniaProperty property, object value)
            {
                var setter = new Setter();
                setter.Property = property;
                setter.Value = value;
                owner.Add(setter);
            }

            // The setter is pushed so the dynamic resource sees it as its parent, and the target
            // property is set to Setter.Value while ProvideValue runs. The result stored is a
            // binding that resolves resourceKey when applied and follows later changes to that
            // resource.
            void SetResource(Style owner, AvaloniaProperty property, string resourceKey)
            {
                var setter = new Setter();
                context.PushParent(setter);
                setter.Property = property;
                var extension = new DynamicResourceExtension(resourceKey);
                context.ProvideTargetProperty = XamlIlHelpers.SetterValueProperty();
                var binding = extension.ProvideValue(context);
                // Cleared right after use so no later provider call inherits a stale target
                // property.
                context.ProvideTargetProperty = null;
                setter.Value = binding;
                context.PopParent();
                owner.Add(setter);
            }

            // Builds two BrushTransitions with the same duration, one per property, and stores the
            // collection as the style's Transitions value through Set.
            void SetBrushTransitions(Style owner, AvaloniaProperty backgroundProperty, AvaloniaProperty borderBrushProperty, long durationTicks)
            {
                var transitions = new Transitions();
                var backgroundTransition = new BrushTransition();
                backgroundTransition.Property = backgroundProperty;
                backgroundTransition.Duration = TimeSpan.FromTicks(durationTicks);
                transitions.Add(backgroundTransition);
                var borderBrushTransition = new BrushTransition();
                borderBrushTransition.Property = borderBrushProperty;
                borderBrushTransition.Duration = TimeSpan.FromTicks(durationTicks);
                transitions.Add(borderBrushTransition);
                Set(owner, Animatable.TransitionsProperty, transitions);
            }

            // The top byte of the ARGB value is alpha, and 0x00 makes the brush fully transparent.
            // Each call returns a new brush instance.
            object Transparent() => new ImmutableSolidColorBrush(0x00FFFFFFu);
        }
    }
}
