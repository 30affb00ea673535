/*
 * Fills a Styles collection with shared primitive styles: icons, text labels, toolbar and
 * card-menu icon buttons, soft-action, hit-area and danger buttons, status dots, tag pills, list
 * colour bars and a rotating busy spinner. One XamlIl context is created per call, and its parent
 * stack tracks the object being built so that styles, setters and markup extensions resolve
 * against the right owner. Local helper functions compose selectors and build setters. The helpers
 * that produce dynamic-resource or compiled-binding values must run while their style is pushed on
 * that stack. Styles are appended in order, with each base rule first and its state or tag
 * variants after it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using IconPacks.Avalonia.MingCuteIcons;
using Stelliberty.Desktop.Controls;

namespace CompiledAvaloniaXaml
{
    public partial class AvaloniaResources
    {
        /// <summary>
        /// The caller supplies the Styles instance to fill, and it becomes the root, intermediate
        /// root and first parent of the context. The method is marked unsafe because template
        /// builders are passed as function pointers.
        /// </summary>
        public static unsafe void PopulatePrimitivesStyles(IServiceProvider serviceProvider, Styles styles)
        {
            // The context carries the service provider, the namespace information object and the
            // resource location, which becomes its base URI.
            var context = new XamlIlContext.Context<Styles>(serviceProvider, new object[] { PrimitivesStylesNamespaces.Singleton }, "avares://stelliberty/Styles/PrimitivesStyles.axaml");
            context.RootObject = styles;
            context.IntermediateRoot = styles;
            // This is the bottom of the parent stack, and the final PopParent removes it. Every
            // push made by the helpers below must therefore be matched by a pop before that point.
            context.PushParent(styles);

            // With no previous selector, OfType starts a chain at a control type and compares
            // against the control's style key rather than walking its base types. Example:
            // ClassOf(typeof(Button), "danger") matches a Button that carries the class "danger".
            Selector ClassOf(Type type, string className) => Selectors.Class(Selectors.OfType(null, type), className);
            // Matches a list-pill Border whose Tag equals the given string. A Border with no Tag,
            // or with an unlisted one, keeps only the base list-pill look. Example: a Tag of "udp"
            // picks up the TagUdp brushes below.
            Selector ListPill(string tag) => Selectors.PropertyEquals(ClassOf(typeof(Border), "list-pill"), Control.TagProperty, tag);
            Selector ColorBar(string tag) => Selectors.PropertyEquals(ClassOf(typeof(Border), "list-color-bar"), Control.TagProperty, tag);
            // Child is the direct-child combinator, so only a TextBlock that sits straight inside
            // the parent matches. A TextBlock wrapped in a panel inside the pill is not restyled.
            Selector TextIn(Selector parent) => Selectors.OfType(Selectors.Child(parent), typeof(TextBlock));
            // Template crosses into the button's control template and selects the ContentPresenter
            // named PART_ContentPresenter. Rules built on this selector colour that inner part
            // rather than the Button itself.
            Selector ContentPresenterOf(Selector button) => Selectors.Name(Selectors.OfType(Selectors.Template(button), typeof(ContentPresenter)), "PART_ContentPresenter");
            // Descendant matches at any depth, so a spinner icon nested inside panels within the
            // button still matches, as long as it carries the button-spinner class.
            Selector SpinnerIn(Selector ancestor) => Selectors.Class(Selectors.OfType(Selectors.Descendant(ancestor), typeof(PackIconMingCuteIcons)), "button-spinner");
            // An Or selector matches when either branch matches. This lets two Tag spellings, such
            // as "danger" and "log-level-error", share one set of setters.
            Selector EitherOf(Selector first, Selector second) => Selectors.Or(new List<Selector> { first, second });

            // Pushes the style before returning it, so every setter added until CloseStyle is
            // built with this style as the current parent. Styles that hold only plain values are
            // created with new Style instead and are never pushed.
            Style OpenStyle(Selector selector)
            {
                var style = new Style();
                context.PushParent(style);
                style.Selector = selector;
                return style;
            }

            // Pops the parent that OpenStyle pushed, then appends the style. Each OpenStyle needs
            // exactly one matching CloseStyle to keep the stack balanced.
            void CloseStyle(Style style)
            {
                context.PopParent();
                styles.Add(style);
            }

            // Plain value setters need nothing from the context, so they can be added to styles
            // that were never pushed.
            Setter ValueSetter(AvaloniaProperty property, object value) => new Setter { Property = property, Value = value };

            // Builds a setter whose value is a dynamic resource reference, so the brush
            // re-resolves whenever the resource changes. The setter is pushed so the extension
            // sees it above its style. ProvideTargetProperty names Setter.Value as the target only
            // for the duration of ProvideValue, and it is cleared afterwards so the next extension
            // does not see a stale target.
            Setter ResourceSetter(AvaloniaProperty property, string resourceKey)
            {
                var setter = new Setter();
                context.PushParent(setter);
                setter.Property = property;
                var resource = new DynamicResourceExtension(resourceKey);
                context.ProvideTargetProperty = XamlIlHelpers.SetterValueProperty();
                var value = resource.ProvideValue(context);
                context.ProvideTargetProperty = null;
                setter.Value = value;
                context.PopParent();
                return setter;
            }

            // Binds the given property to the Foreground of the nearest Button ancestor; level 0
            // is the first Button found walking up the visual tree. Example: a toolbar-icon
            // button's Foreground moves from AppTextSecondaryBrush to AppTextPrimaryBrush on
            // hover, and an icon inside follows without needing a rule of its own. An icon with no
            // Button above it has no source for this binding.
            Setter ButtonForegroundSetter(AvaloniaProperty property)
            {
                var setter = new Setter();
                context.PushParent(setter);
                setter.Property = property;
                var binding = new CompiledBindingExtension();
                binding.Path = new CompiledBindingPathBuilder()
                    .VisualAncestor(typeof(Button), 0)
                    .Property(TemplatedControl.ForegroundProperty, PropertyInfoAccessorFactory.CreateAvaloniaPropertyAccessor)
                    .Build();
                context.ProvideTargetProperty = XamlIlHelpers.SetterValueProperty();
                var value = binding.ProvideValue(context);
                context.ProvideTargetProperty = null;
                setter.Value = value;
                context.PopParent();
                return setter;
            }

            // Opens one style, adds a dynamic-resource setter for each property and key pair in
            // the order given, and closes the style. When no pairs are passed it still appends an
            // empty style.
            void AddResourceStyle(Selector selector, params (AvaloniaProperty Property, string ResourceKey)[] setters)
            {
                var style = OpenStyle(selector);
                foreach (var (property, resourceKey) in setters)
                {
                    style.Add(ResourceSetter(property, resourceKey));
                }
                CloseStyle(style);
            }

            // The builder function pointer is carried as an IntPtr.
            // DeferredTransformationFactoryV3 wraps it together with the current context, so the
            // template's controls are created by calling the builder when the template is applied
            // rather than while these styles are populated.
            ControlTemplate DeferredTemplate(IntPtr build) => new ControlTemplate
            {
                Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<Control>(build, context)
            };

            // Cue.Parse reads the percentage text with the invariant culture, so "100%" always
            // means the end of the animation whatever the user's locale. The frame sets
            // RotateTransform.Angle to the given value.
            KeyFrame AngleKeyFrame(string cue, double angle)
            {
                var frame = new KeyFrame { Cue = Cue.Parse(cue, CultureInfo.InvariantCulture) };
                frame.Setters.Add(ValueSetter(RotateTransform.AngleProperty, angle));
                return frame;
            }

            // Icons
            var iconStyle = OpenStyle(ClassOf(typeof(PackIconMingCuteIcons), "icon"));
            // Centres the icon in its slot. The icon's Foreground comes from the enclosing Button
            // through ButtonForegroundSetter, which needs iconStyle on the parent stack.
            iconStyle.Add(ValueSetter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center));
            iconStyle.Add(ValueSetter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center));
            iconStyle.Add(ButtonForegroundSetter(TemplatedControl.ForegroundProperty));
            CloseStyle(iconStyle);

            // This style holds only plain values, so it is never pushed. The "paused" variant
            // below requires a second class and is appended later, so an icon with both classes
            // shows PlayLine while one with only pause-toggle-icon shows PauseLine.
            var pauseToggleStyle = new Style { Selector = ClassOf(typeof(PackIconMingCuteIcons), "pause-toggle-icon") };
            pauseToggleStyle.Add(ValueSetter(PackIconMingCuteIcons.KindProperty, PackIconMingCuteIconsKind.PauseLine));
            styles.Add(pauseToggleStyle);

            var pausedToggleStyle = new Style { Selector = Selectors.Class(ClassOf(typeof(PackIconMingCuteIcons), "pause-toggle-icon"), "paused") };
            pausedToggleStyle.Add(ValueSetter(PackIconMingCuteIcons.KindProperty, PackIconMingCuteIconsKind.PlayLine));
            styles.Add(pausedToggleStyle);

            var pathIconStyle = OpenStyle(ClassOf(typeof(Path), "icon"));
            pathIconStyle.Add(ValueSetter(Shape.StretchProperty, Stretch.Uniform));
            // For a Path the colour is Fill rather than Foreground, so the same ancestor-button
            // binding targets Shape.FillProperty. Stretch.Uniform scales the geometry to fit
            // without distorting it.
            pathIconStyle.Add(ButtonForegroundSetter(Shape.FillProperty));
            CloseStyle(pathIconStyle);

            // Text
            var cardTitleStyle = OpenStyle(ClassOf(typeof(TextBlock), "card-title"));
            // At 16 units this is the largest of the three text sizes here; field labels use 12
            // and metric labels use 11.
            cardTitleStyle.Add(ValueSetter(TextBlock.FontSizeProperty, 16d));
            cardTitleStyle.Add(ValueSetter(TextBlock.FontWeightProperty, FontWeight.SemiBold));
            cardTitleStyle.Add(ResourceSetter(TextBlock.ForegroundProperty, "AppTextPrimaryBrush"));
            cardTitleStyle.Add(ValueSetter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center));
            CloseStyle(cardTitleStyle);

            var fieldLabelStyle = OpenStyle(ClassOf(typeof(TextBlock), "field-label"));
            fieldLabelStyle.Add(ValueSetter(TextBlock.FontSizeProperty, 12d));
            fieldLabelStyle.Add(ResourceSetter(TextBlock.ForegroundProperty, "AppTextTertiaryBrush"));
            CloseStyle(fieldLabelStyle);

            var metricLabelStyle = OpenStyle(ClassOf(typeof(TextBlock), "metric-label"));
            metricLabelStyle.Add(ValueSetter(TextBlock.FontSizeProperty, 11d));
            metricLabelStyle.Add(ResourceSetter(TextBlock.ForegroundProperty, "AppTextTertiaryBrush"));
            CloseStyle(metricLabelStyle);

            // Toolbar icon buttons
            var toolbarIconStyle = OpenStyle(ClassOf(typeof(Button), "toolbar-icon"));
            // Width, Height and both minimums are all 34, so the button keeps a fixed size. With a
            // corner radius of 17, half of 34, it renders as a circle.
            toolbarIconStyle.Add(ValueSetter(Layoutable.WidthProperty, 34d));
            toolbarIconStyle.Add(ValueSetter(Layoutable.HeightProperty, 34d));
            toolbarIconStyle.Add(ValueSetter(Layoutable.MinWidthProperty, 34d));
            toolbarIconStyle.Add(ValueSetter(Layoutable.MinHeightProperty, 34d));
            toolbarIconStyle.Add(ValueSetter(TemplatedControl.PaddingProperty, new Thickness(0d, 0d, 0d, 0d)));
            // The colour's alpha byte is zero, so this background draws nothing while still being
            // a brush rather than null.
            toolbarIconStyle.Add(ValueSetter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu)));
            toolbarIconStyle.Add(ValueSetter(TemplatedControl.BorderThicknessProperty, new Thickness(0d, 0d, 0d, 0d)));
            toolbarIconStyle.Add(ValueSetter(TemplatedControl.CornerRadiusProperty, new CornerRadius(17d, 17d, 17d, 17d)));
            toolbarIconStyle.Add(ResourceSetter(TemplatedControl.ForegroundProperty, "AppTextSecondaryBrush"));
            // The template builder is taken by address using delegate* syntax, which is why the
            // enclosing method is unsafe.
            toolbarIconStyle.Add(ValueSetter(TemplatedControl.TemplateProperty, DeferredTemplate((IntPtr)(delegate*<IServiceProvider, object>)&PrimitivesTemplates.ToolbarIcon)));
            CloseStyle(toolbarIconStyle);

            // Class names that start with ':' are pseudo-classes, so this rule applies only while
            // the pointer is over a toolbar-icon button. It is appended after the base rule.
            AddResourceStyle(Selectors.Class(ClassOf(typeof(Button), "toolbar-icon"), ":pointerover"),
                (TemplatedControl.BackgroundProperty, "AppOverlayBrush"),
                (TemplatedControl.ForegroundProperty, "AppTextPrimaryBrush"));

            // A button with the sort-active class shows the accent brush, and any icons inside
            // follow it through their Foreground binding.
            AddResourceStyle(Selectors.Class(ClassOf(typeof(Button), "toolbar-icon"), "sort-active"),
                (TemplatedControl.ForegroundProperty, "AppAccentBrush"));

            // Matches buttons that carry both toolbar-icon and card-toolbar-icon. It overrides
            // only the size and radius (26 with a radius of 13, still a circle) and takes the
            // template, colours and padding from the toolbar-icon rule.
            var cardToolbarIconStyle = new Style { Selector = Selectors.Class(ClassOf(typeof(Button), "toolbar-icon"), "card-toolbar-icon") };
            cardToolbarIconStyle.Add(ValueSetter(Layoutable.WidthProperty, 26d));
            cardToolbarIconStyle.Add(ValueSetter(Layoutable.HeightProperty, 26d));
            cardToolbarIconStyle.Add(ValueSetter(Layoutable.MinWidthProperty, 26d));
            cardToolbarIconStyle.Add(ValueSetter(Layoutable.MinHeightProperty, 26d));
            cardToolbarIconStyle.Add(ValueSetter(TemplatedControl.CornerRadiusProperty, new CornerRadius(13d, 13d, 13d, 13d)));
            styles.Add(cardToolbarIconStyle);

            // Card menu buttons
            var menuToolbarIconStyle = OpenStyle(ClassOf(typeof(CardMenuButton), "toolbar-icon"));
            menuToolbarIconStyle.Add(ValueSetter(Layoutable.WidthProperty, 34d));
            menuToolbarIconStyle.Add(ValueSetter(Layoutable.HeightProperty, 34d));
            menuToolbarIconStyle.Add(ValueSetter(Layoutable.MinWidthProperty, 34d));
            menuToolbarIconStyle.Add(ValueSetter(Layoutable.MinHeightProperty, 34d));
            menuToolbarIconStyle.Add(ValueSetter(TemplatedControl.PaddingProperty, new Thickness(0d, 0d, 0d, 0d)));
            menuToolbarIconStyle.Add(ValueSetter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu)));
            menuToolbarIconStyle.Add(ValueSetter(TemplatedControl.BorderThicknessProperty, new Thickness(0d, 0d, 0d, 0d)));
            menuToolbarIconStyle.Add(ValueSetter(TemplatedControl.CornerRadiusProperty, new CornerRadius(17d, 17d, 17d, 17d)));
            menuToolbarIconStyle.Add(ResourceSetter(TemplatedControl.ForegroundProperty, "AppTextSecondaryBrush"));
            menuToolbarIconStyle.Add(ValueSetter(TemplatedControl.TemplateProperty, DeferredTemplate((IntPtr)(delegate*<IServiceProvider, object>)&PrimitivesTemplates.MenuToolbarIcon)));
            CloseStyle(menuToolbarIconStyle);

            AddResourceStyle(Selectors.Class(ClassOf(typeof(CardMenuButton), "toolbar-icon"), ":pointerover"),
                (TemplatedControl.BackgroundProperty, "AppOverlayBrush"),
                (TemplatedControl.ForegroundProperty, "AppTextPrimaryBrush"));

            // Applies the same 26 by 26 card sizing as the Button variant, here for
            // CardMenuButton.
            var menuCardToolbarIconStyle = new Style { Selector = Selectors.Class(ClassOf(typeof(CardMenuButton), "toolbar-icon"), "card-toolbar-icon") };
            menuCardToolbarIconStyle.Add(ValueSetter(Layoutable.WidthProperty, 26d));
            menuCardToolbarIconStyle.Add(ValueSetter(Layoutable.HeightProperty, 26d));
            menuCardToolbarIconStyle.Add(ValueSetter(Layoutable.MinWidthProperty, 26d));
            menuCardToolbarIconStyle.Add(ValueSetter(Layoutable.MinHeightProperty, 26d));
            menuCardToolbarIconStyle.Add(ValueSetter(TemplatedControl.CornerRadiusProperty, new CornerRadius(13d, 13d, 13d, 13d)));
            styles.Add(menuCardToolbarIconStyle);

            // Soft action buttons
            var softActionStyle = OpenStyle(ClassOf(typeof(Button), "soft-action"));
            // Gives soft-action buttons a subtle overlay fill, a 1-unit border and 8-unit corners.
            // Padding is 12 horizontally and 8 vertically, because Thickness takes left, top,
            // right, bottom.
            softActionStyle.Add(ResourceSetter(TemplatedControl.BackgroundProperty, "AppOverlaySubtleBrush"));
            softActionStyle.Add(ResourceSetter(TemplatedControl.BorderBrushProperty, "AppBorderBrush"));
            softActionStyle.Add(ValueSetter(TemplatedControl.BorderThicknessProperty, new Thickness(1d, 1d, 1d, 1d)));
            softActionStyle.Add(ValueSetter(TemplatedControl.CornerRadiusProperty, new CornerRadius(8d, 8d, 8d, 8d)));
            softActionStyle.Add(ValueSetter(TemplatedControl.PaddingProperty, new Thickness(12d, 8d, 12d, 8d)));
            softActionStyle.Add(ResourceSetter(TemplatedControl.ForegroundProperty, "AppTextPrimaryBrush"));
            CloseStyle(softActionStyle);

            AddResourceStyle(Selectors.Class(ClassOf(typeof(Button), "soft-action"), ":pointerover"),
                (TemplatedControl.BackgroundProperty, "AppOverlayBrush"),
                (TemplatedControl.BorderBrushProperty, "AppBorderBrush"));

            // Adding the primary class swaps in an accent fill and border, on-accent text and
            // semi-bold weight. It is appended after the soft-action base rule.
            var primaryStyle = OpenStyle(Selectors.Class(ClassOf(typeof(Button), "soft-action"), "primary"));
            primaryStyle.Add(ResourceSetter(TemplatedControl.BackgroundProperty, "AppAccentBrush"));
            primaryStyle.Add(ResourceSetter(TemplatedControl.BorderBrushProperty, "AppAccentBrush"));
            primaryStyle.Add(ResourceSetter(TemplatedControl.ForegroundProperty, "AppOnAccentBrush"));
            primaryStyle.Add(ValueSetter(TemplatedControl.FontWeightProperty, FontWeight.SemiBold));
            CloseStyle(primaryStyle);

            // Restates the accent brushes for a hovered primary button, because the plain
            // soft-action hover rule above also matches it and sets overlay brushes; this rule
            // comes later. An opacity of 0.88 dims the button slightly instead.
            var primaryHoverStyle = OpenStyle(Selectors.Class(Selectors.Class(ClassOf(typeof(Button), "soft-action"), "primary"), ":pointerover"));
            primaryHoverStyle.Add(ResourceSetter(TemplatedControl.BackgroundProperty, "AppAccentBrush"));
            primaryHoverStyle.Add(ResourceSetter(TemplatedControl.BorderBrushProperty, "AppAccentBrush"));
            primaryHoverStyle.Add(ResourceSetter(TemplatedControl.ForegroundProperty, "AppOnAccentBrush"));
            primaryHoverStyle.Add(ValueSetter(Visual.OpacityProperty, 0.88));
            CloseStyle(primaryHoverStyle);

            // Pressing lowers the opacity further to 0.76. Only opacity changes here, so the
            // brushes from the rules above stay in place.
            var primaryPressedStyle = new Style { Selector = Selectors.Class(Selectors.Class(ClassOf(typeof(Button), "soft-action"), "primary"), ":pressed") };
            primaryPressedStyle.Add(ValueSetter(Visual.OpacityProperty, 0.76));
            styles.Add(primaryPressedStyle);

            // Colours the template's content presenter on hover and press. The primary variants
            // further down set the accent brush and are appended after the plain ones that also
            // match primary buttons.
            AddResourceStyle(ContentPresenterOf(Selectors.Class(ClassOf(typeof(Button), "soft-action"), ":pointerover")),
                (ContentPresenter.BackgroundProperty, "AppOverlayBrush"));
            AddResourceStyle(ContentPresenterOf(Selectors.Class(ClassOf(typeof(Button), "soft-action"), ":pressed")),
                (ContentPresenter.BackgroundProperty, "AppOverlayBrush"));
            AddResourceStyle(ContentPresenterOf(Selectors.Class(Selectors.Class(ClassOf(typeof(Button), "soft-action"), "primary"), ":pointerover")),
                (ContentPresenter.BackgroundProperty, "AppAccentBrush"));
            AddResourceStyle(ContentPresenterOf(Selectors.Class(Selectors.Class(ClassOf(typeof(Button), "soft-action"), "primary"), ":pressed")),
                (ContentPresenter.BackgroundProperty, "AppAccentBrush"));

            // A spinner inside a soft-action button uses the primary text brush, while one inside
            // a primary button uses the on-accent brush.
            AddResourceStyle(SpinnerIn(ClassOf(typeof(Button), "soft-action")),
                (TemplatedControl.ForegroundProperty, "AppTextPrimaryBrush"));
            AddResourceStyle(SpinnerIn(Selectors.Class(ClassOf(typeof(Button), "soft-action"), "primary")),
                (TemplatedControl.ForegroundProperty, "AppOnAccentBrush"));

            // Card hit areas
            var cardHitAreaStyle = new Style { Selector = ClassOf(typeof(Button), "card-hit-area") };
            cardHitAreaStyle.Add(ValueSetter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch));
            cardHitAreaStyle.Add(ValueSetter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Stretch));
            cardHitAreaStyle.Add(ValueSetter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch));
            cardHitAreaStyle.Add(ValueSetter(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Stretch));
            cardHitAreaStyle.Add(ValueSetter(TemplatedControl.PaddingProperty, new Thickness(0d, 0d, 0d, 0d)));
            cardHitAreaStyle.Add(ValueSetter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu)));
            cardHitAreaStyle.Add(ValueSetter(TemplatedControl.BorderThicknessProperty, new Thickness(0d, 0d, 0d, 0d)));
            cardHitAreaStyle.Add(ValueSetter(TemplatedControl.CornerRadiusProperty, new CornerRadius(8d, 8d, 8d, 8d)));
            cardHitAreaStyle.Add(ValueSetter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)));
            cardHitAreaStyle.Add(ValueSetter(InputElement.FocusableProperty, false));
            cardHitAreaStyle.Add(ValueSetter(TemplatedControl.TemplateProperty, DeferredTemplate((IntPtr)(delegate*<IServiceProvider, object>)&PrimitivesTemplates.CardHitArea)));
            styles.Add(cardHitAreaStyle);

            // Restates the transparent background while hovered and pressed, and an opacity of 1
            // while pressed, so the hit area shows no visible change in either state.
            var cardHitAreaHoverStyle = new Style { Selector = Selectors.Class(ClassOf(typeof(Button), "card-hit-area"), ":pointerover") };
            cardHitAreaHoverStyle.Add(ValueSetter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu)));
            styles.Add(cardHitAreaHoverStyle);

            var cardHitAreaPressedStyle = new Style { Selector = Selectors.Class(ClassOf(typeof(Button), "card-hit-area"), ":pressed") };
            cardHitAreaPressedStyle.Add(ValueSetter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu)));
            cardHitAreaPressedStyle.Add(ValueSetter(Visual.OpacityProperty, 1d));
            styles.Add(cardHitAreaPressedStyle);

            // Danger buttons
            var dangerStyle = OpenStyle(ClassOf(typeof(Button), "danger"));
            dangerStyle.Add(ResourceSetter(TemplatedControl.BackgroundProperty, "AppDangerBrush"));
            dangerStyle.Add(ResourceSetter(TemplatedControl.ForegroundProperty, "AppOnDangerBrush"));
            dangerStyle.Add(ValueSetter(TemplatedControl.BorderThicknessProperty, new Thickness(0d, 0d, 0d, 0d)));
            dangerStyle.Add(ValueSetter(TemplatedControl.CornerRadiusProperty, new CornerRadius(12d, 12d, 12d, 12d)));
            dangerStyle.Add(ValueSetter(TemplatedControl.PaddingProperty, new Thickness(20d, 14d, 20d, 14d)));
            dangerStyle.Add(ValueSetter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch));
            dangerStyle.Add(ValueSetter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center));
            dangerStyle.Add(ValueSetter(TemplatedControl.FontSizeProperty, 15d));
            dangerStyle.Add(ValueSetter(TemplatedControl.FontWeightProperty, FontWeight.SemiBold));
            CloseStyle(dangerStyle);

            // Hover changes only the background, to the danger hover brush; the foreground and
            // shape stay as the base rule set them.
            AddResourceStyle(Selectors.Class(ClassOf(typeof(Button), "danger"), ":pointerover"),
                (TemplatedControl.BackgroundProperty, "AppDangerHoverBrush"));

            // Signal dots
            var signalDotStyle = OpenStyle(ClassOf(typeof(Border), "signal-dot"));
            signalDotStyle.Add(ValueSetter(Layoutable.WidthProperty, 8d));
            signalDotStyle.Add(ValueSetter(Layoutable.HeightProperty, 8d));
            signalDotStyle.Add(ValueSetter(Border.CornerRadiusProperty, new CornerRadius(4d, 4d, 4d, 4d)));
            signalDotStyle.Add(ResourceSetter(Border.BackgroundProperty, "AppSuccessBrush"));
            signalDotStyle.Add(ValueSetter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center));
            CloseStyle(signalDotStyle);

            AddResourceStyle(Selectors.PropertyEquals(ClassOf(typeof(Border), "signal-dot"), Control.TagProperty, "warning"),
                (Border.BackgroundProperty, "AppWarningBrush"));
            AddResourceStyle(Selectors.PropertyEquals(ClassOf(typeof(Border), "signal-dot"), Control.TagProperty, "danger"),
                (Border.BackgroundProperty, "AppDangerBrush"));

            // List pills
            var listPillStyle = OpenStyle(ClassOf(typeof(Border), "list-pill"));
            listPillStyle.Add(ValueSetter(Border.CornerRadiusProperty, new CornerRadius(6d, 6d, 6d, 6d)));
            listPillStyle.Add(ValueSetter(Border.BorderThicknessProperty, new Thickness(1d, 1d, 1d, 1d)));
            listPillStyle.Add(ValueSetter(Decorator.PaddingProperty, new Thickness(6d, 1d, 6d, 1d)));
            listPillStyle.Add(ResourceSetter(Border.BackgroundProperty, "AppAccentSubtleBrush"));
            listPillStyle.Add(ResourceSetter(Border.BorderBrushProperty, "AppAccentBorderBrush"));
            listPillStyle.Add(ValueSetter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center));
            CloseStyle(listPillStyle);

            AddResourceStyle(ListPill("neutral"),
                (Border.BackgroundProperty, "AppNeutralPillBrush"),
                (Border.BorderBrushProperty, "AppNeutralPillBorderBrush"));
            AddResourceStyle(TextIn(ListPill("neutral")),
                (TextBlock.ForegroundProperty, "AppNeutralPillTextBrush"));

            // Log-level pills accept two tag spellings that map to the same brushes. Example: a
            // Tag of "log-level-warning" and a Tag of "warning" both get TagWarningBrush and
            // TagWarningBorderBrush.
            AddResourceStyle(EitherOf(ListPill("debug"), ListPill("log-level-debug")),
                (Border.BackgroundProperty, "TagDebugBrush"),
                (Border.BorderBrushProperty, "TagDebugBorderBrush"));
            AddResourceStyle(EitherOf(ListPill("info"), ListPill("log-level-info")),
                (Border.BackgroundProperty, "TagInfoBrush"),
                (Border.BorderBrushProperty, "TagInfoBorderBrush"));
            AddResourceStyle(ListPill("success"),
                (Border.BackgroundProperty, "TagSuccessBrush"),
                (Border.BorderBrushProperty, "TagSuccessBorderBrush"));
            AddResourceStyle(EitherOf(ListPill("warning"), ListPill("log-level-warning")),
                (Border.BackgroundProperty, "TagWarningBrush"),
                (Border.BorderBrushProperty, "TagWarningBorderBrush"));
            AddResourceStyle(EitherOf(ListPill("danger"), ListPill("log-level-error")),
                (Border.BackgroundProperty, "TagDangerBrush"),
                (Border.BorderBrushProperty, "TagDangerBorderBrush"));

            // Gives any TextBlock directly inside a pill 11-unit semi-bold text; the per-tag rules
            // below change only its foreground.
            var listPillTextStyle = new Style { Selector = TextIn(ClassOf(typeof(Border), "list-pill")) };
            listPillTextStyle.Add(ValueSetter(TextBlock.FontSizeProperty, 11d));
            listPillTextStyle.Add(ValueSetter(TextBlock.FontWeightProperty, FontWeight.SemiBold));
            styles.Add(listPillTextStyle);

            AddResourceStyle(EitherOf(TextIn(ListPill("debug")), TextIn(ListPill("log-level-debug"))),
                (TextBlock.ForegroundProperty, "TagDebugForegroundBrush"));
            AddResourceStyle(EitherOf(TextIn(ListPill("info")), TextIn(ListPill("log-level-info"))),
                (TextBlock.ForegroundProperty, "TagInfoForegroundBrush"));
            // Success pill text uses AppSuccessBrush rather than a Tag foreground key, and the
            // warning and danger pills likewise use the App status brushes.
            AddResourceStyle(TextIn(ListPill("success")),
                (TextBlock.ForegroundProperty, "AppSuccessBrush"));
            AddResourceStyle(EitherOf(TextIn(ListPill("warning")), TextIn(ListPill("log-level-warning"))),
                (TextBlock.ForegroundProperty, "AppWarningBrush"));
            AddResourceStyle(EitherOf(TextIn(ListPill("danger")), TextIn(ListPill("log-level-error"))),
                (TextBlock.ForegroundProperty, "AppDangerBrush"));

            // log-level-silent has no tag-specific brushes and reuses the subtle fill, the border
            // brush and tertiary text. "other" and "local" below do the same but with secondary
            // text.
            AddResourceStyle(ListPill("log-level-silent"),
                (Border.BackgroundProperty, "AppSubtleFillBrush"),
                (Border.BorderBrushProperty, "AppBorderBrush"));
            AddResourceStyle(TextIn(ListPill("log-level-silent")),
                (TextBlock.ForegroundProperty, "AppTextTertiaryBrush"));

            AddResourceStyle(ListPill("domain"),
                (Border.BackgroundProperty, "TagDomainBrush"),
                (Border.BorderBrushProperty, "TagDomainBorderBrush"));
            AddResourceStyle(TextIn(ListPill("domain")),
                (TextBlock.ForegroundProperty, "TagDomainForegroundBrush"));

            AddResourceStyle(ListPill("ip"),
                (Border.BackgroundProperty, "TagIpBrush"),
                (Border.BorderBrushProperty, "TagIpBorderBrush"));
            AddResourceStyle(TextIn(ListPill("ip")),
                (TextBlock.ForegroundProperty, "TagIpForegroundBrush"));

            AddResourceStyle(ListPill("ruleset"),
                (Border.BackgroundProperty, "TagRulesetBrush"),
                (Border.BorderBrushProperty, "TagRulesetBorderBrush"));
            AddResourceStyle(TextIn(ListPill("ruleset")),
                (TextBlock.ForegroundProperty, "TagRulesetForegroundBrush"));

            AddResourceStyle(ListPill("other"),
                (Border.BackgroundProperty, "AppSubtleFillBrush"),
                (Border.BorderBrushProperty, "AppBorderBrush"));
            AddResourceStyle(TextIn(ListPill("other")),
                (TextBlock.ForegroundProperty, "AppTextSecondaryBrush"));

            AddResourceStyle(ListPill("tcp"),
                (Border.BackgroundProperty, "TagTcpBrush"),
                (Border.BorderBrushProperty, "TagTcpBorderBrush"));
            AddResourceStyle(TextIn(ListPill("tcp")),
                (TextBlock.ForegroundProperty, "TagTcpForegroundBrush"));

            AddResourceStyle(ListPill("udp"),
                (Border.BackgroundProperty, "TagUdpBrush"),
                (Border.BorderBrushProperty, "TagUdpBorderBrush"));
            AddResourceStyle(TextIn(ListPill("udp")),
                (TextBlock.ForegroundProperty, "TagUdpForegroundBrush"));

            // "remote" reuses the success pill brushes and the success text colour.
            AddResourceStyle(ListPill("remote"),
                (Border.BackgroundProperty, "TagSuccessBrush"),
                (Border.BorderBrushProperty, "TagSuccessBorderBrush"));
            AddResourceStyle(TextIn(ListPill("remote")),
                (TextBlock.ForegroundProperty, "AppSuccessBrush"));

            AddResourceStyle(ListPill("local"),
                (Border.BackgroundProperty, "AppSubtleFillBrush"),
                (Border.BorderBrushProperty, "AppBorderBrush"));
            AddResourceStyle(TextIn(ListPill("local")),
                (TextBlock.ForegroundProperty, "AppTextSecondaryBrush"));

            // List colour bars
            var colorBarStyle = OpenStyle(ClassOf(typeof(Border), "list-color-bar"));
            // The bar is 4 units wide, stretched to full height and pinned left. CornerRadius
            // takes top-left, top-right, bottom-right, bottom-left, so only the left corners are
            // rounded, by 2. Untagged bars use the border brush.
            colorBarStyle.Add(ValueSetter(Layoutable.WidthProperty, 4d));
            colorBarStyle.Add(ValueSetter(Border.CornerRadiusProperty, new CornerRadius(2d, 0d, 0d, 2d)));
            colorBarStyle.Add(ValueSetter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Stretch));
            colorBarStyle.Add(ValueSetter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Left));
            colorBarStyle.Add(ResourceSetter(Border.BackgroundProperty, "AppBorderBrush"));
            CloseStyle(colorBarStyle);

            AddResourceStyle(EitherOf(ColorBar("debug"), ColorBar("log-level-debug")),
                (Border.BackgroundProperty, "TagDebugBarBrush"));
            AddResourceStyle(EitherOf(ColorBar("info"), ColorBar("log-level-info")),
                (Border.BackgroundProperty, "TagInfoBarBrush"));
            AddResourceStyle(EitherOf(ColorBar("warning"), ColorBar("log-level-warning")),
                (Border.BackgroundProperty, "AppWarningBrush"));
            // For bars the error spelling is "error", whereas pills use "danger", so a bar tagged
            // "danger" keeps the default border brush.
            AddResourceStyle(EitherOf(ColorBar("error"), ColorBar("log-level-error")),
                (Border.BackgroundProperty, "AppDangerBrush"));

            // Busy spinners
            var spinnerStyle = OpenStyle(ClassOf(typeof(PackIconMingCuteIcons), "button-spinner"));
            // Makes one full turn every 800 ms, repeated forever with linear easing, so the speed
            // stays constant at 450 degrees per second.
            var spin = new Avalonia.Animation.Animation
            {
                Duration = TimeSpan.FromMilliseconds(800),
                IterationCount = IterationCount.Parse("Infinite"),
                Easing = Easing.Parse("LinearEasing"),
            };
            // Keyframes at 0% and 100% set the angle to 0 and 360. Both angles give the same
            // orientation, so each loop wraps without a visible jump.
            spin.Children.Add(AngleKeyFrame("0%", 0d));
            spin.Children.Add(AngleKeyFrame("100%", 360d));
            spinnerStyle.Animations.Add(spin);
            spinnerStyle.Add(ValueSetter(Layoutable.WidthProperty, 14d));
            spinnerStyle.Add(ValueSetter(Layoutable.HeightProperty, 14d));
            spinnerStyle.Add(ResourceSetter(TemplatedControl.ForegroundProperty, "AppSpinnerForegroundBrush"));
            // Rotation pivots on the icon's centre, which for a 14 by 14 icon is the point 7, 7.
            spinnerStyle.Add(ValueSetter(Visual.RenderTransformOriginProperty, new RelativePoint(0.5, 0.5, RelativeUnit.Relative)));
            CloseStyle(spinnerStyle);

            // Sets the spinner colour by the enclosing button: accent in dialog-secondary buttons,
            // secondary text in toolbar-icon buttons, and primary text while a toolbar button is
            // hovered, matching its icon.
            AddResourceStyle(SpinnerIn(ClassOf(typeof(Button), "dialog-secondary")),
                (TemplatedControl.ForegroundProperty, "AppAccentBrush"));
            AddResourceStyle(SpinnerIn(ClassOf(typeof(Button), "toolbar-icon")),
                (TemplatedControl.ForegroundProperty, "AppTextSecondaryBrush"));
            AddResourceStyle(SpinnerIn(Selectors.Class(ClassOf(typeof(Button), "toolbar-icon"), ":pointerover")),
                (TemplatedControl.ForegroundProperty, "AppTextPrimaryBrush"));

            // Pops the Styles pushed at the start so the parent stack ends empty, then completes
            // the name scope.
            context.PopParent();
            context.AvaloniaNameScope.Complete();
        }
    }
}
