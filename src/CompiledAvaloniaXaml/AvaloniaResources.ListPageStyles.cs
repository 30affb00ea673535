/*
 * Builds the list-page look by adding styles, in a fixed order, to a caller-supplied Styles
 * collection; when two matching styles set the same property, the one added later wins. Colours
 * come from named resources looked up dynamically, so they follow the resource that is in effect
 * wherever a control sits. Class names (often combined with states such as :pointerover, :focus or
 * selected, or a Tag value) pick the look, and selectors with Template() reach named parts inside
 * a control template. Brush, shadow and rotation transitions make those state changes animate
 * instead of jumping.
 */
using System;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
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
using Avalonia.Media.Transformation;
using Avalonia.Styling;
using IconPacks.Avalonia.MingCuteIcons;

namespace CompiledAvaloniaXaml
{
    public partial class AvaloniaResources
    {
        /// <summary>
        /// Appends every style in turn and never clears or reads styles first, so calling it twice
        /// adds duplicates. The order is part of the behaviour: refinements such as
        /// list-stat-value.small or the Tag variants of surface-card-badge come after their base
        /// style so that their setters win. The method is unsafe only because the list-chip
        /// template passes a function pointer; services is captured for resource lookup and for
        /// building that template.
        /// </summary>
        public static unsafe void PopulateListPageStyles(IServiceProvider services, Styles styles)
        {
            // Each call makes a new DynamicResourceExtension, and ProvideValue turns it into a
            // dynamic value for the setter rather than a fixed brush. The key is looked up from
            // the styled element's position in the tree, so the same style can show different
            // brushes under different resource scopes and updates when the resource changes.
            object Resource(string key) => new DynamicResourceExtension(key).ProvideValue(services);

            // The header panel: a card brush with a 1 px border, 18 px corner radius, 20 px
            // horizontal and 18 px vertical padding, and a raised shadow resource.
            styles.Add(new Style(x => x.OfType<Border>().Class("surface-header"))
            {
                Setters =
                {
                    new Setter(Border.BackgroundProperty, Resource("AppCardBrush")),
                    new Setter(Border.BorderBrushProperty, Resource("AppBorderBrush")),
                    new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                    new Setter(Border.CornerRadiusProperty, new CornerRadius(18)),
                    new Setter(Decorator.PaddingProperty, new Thickness(20, 18, 20, 18)),
                    new Setter(Border.BoxShadowProperty, Resource("AppSurfaceRaisedShadow")),
                }
            });

            // The large number in a count readout. It and list-count-unit below are both
            // bottom-aligned, so a 25 px number and a 15 px unit placed side by side line up along
            // their lower edges.
            styles.Add(new Style(x => x.OfType<TextBlock>().Class("list-count"))
            {
                Setters =
                {
                    new Setter(TextBlock.FontSizeProperty, 25d),
                    new Setter(TextBlock.FontWeightProperty, FontWeight.SemiBold),
                    new Setter(TextBlock.ForegroundProperty, Resource("AppTextPrimaryBrush")),
                    new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Bottom),
                }
            });

            // The bottom margin of 4 lifts the 15 px unit by 4 px from the shared bottom edge it
            // gets with the 25 px list-count text.
            styles.Add(new Style(x => x.OfType<TextBlock>().Class("list-count-unit"))
            {
                Setters =
                {
                    new Setter(TextBlock.FontSizeProperty, 15d),
                    new Setter(TextBlock.ForegroundProperty, Resource("AppTextSecondaryBrush")),
                    new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Bottom),
                    new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 0, 4)),
                }
            });

            // A small 12 px secondary-coloured caption, vertically centred in its row.
            styles.Add(new Style(x => x.OfType<TextBlock>().Class("list-eyebrow"))
            {
                Setters =
                {
                    new Setter(TextBlock.FontSizeProperty, 12d),
                    new Setter(TextBlock.ForegroundProperty, Resource("AppTextSecondaryBrush")),
                    new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center),
                }
            });

            // A rounded stat tile. MinWidth 78 keeps tiles with short values from shrinking below
            // that width, and 14/9 padding surrounds the label and value.
            styles.Add(new Style(x => x.OfType<Border>().Class("list-stat"))
            {
                Setters =
                {
                    new Setter(Border.BackgroundProperty, Resource("AppOverlaySubtleBrush")),
                    new Setter(Border.CornerRadiusProperty, new CornerRadius(13)),
                    new Setter(Decorator.PaddingProperty, new Thickness(14, 9, 14, 9)),
                    new Setter(Layoutable.MinWidthProperty, 78d),
                    new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center),
                }
            });

            // The small 11 px tertiary-coloured caption inside a stat tile.
            styles.Add(new Style(x => x.OfType<TextBlock>().Class("list-stat-label"))
            {
                Setters =
                {
                    new Setter(TextBlock.FontSizeProperty, 11d),
                    new Setter(TextBlock.ForegroundProperty, Resource("AppTextTertiaryBrush")),
                }
            });

            // The stat value's base look: 17 px semibold in the primary text brush.
            styles.Add(new Style(x => x.OfType<TextBlock>().Class("list-stat-value"))
            {
                Setters =
                {
                    new Setter(TextBlock.FontSizeProperty, 17d),
                    new Setter(TextBlock.FontWeightProperty, FontWeight.SemiBold),
                    new Setter(TextBlock.ForegroundProperty, Resource("AppTextPrimaryBrush")),
                }
            });

            // Must stay after the plain list-stat-value style: both match a TextBlock carrying
            // list-stat-value and small, and being added later is what makes 13.5 replace 17 while
            // the weight and foreground still come from the base style.
            styles.Add(new Style(x => x.OfType<TextBlock>().Class("list-stat-value").Class("small"))
            {
                Setters =
                {
                    new Setter(TextBlock.FontSizeProperty, 13.5d),
                }
            });

            // A filter chip button. Its own Background is transparent (alpha byte 0) and its
            // border is zeroed; the visible hover and selected fills are set on the ChipRoot
            // border inside the template by the styles that follow, not on the Button itself.
            styles.Add(new Style(x => x.OfType<Button>().Class("list-chip"))
            {
                Setters =
                {
                    new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu)),
                    new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
                    new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(11)),
                    new Setter(TemplatedControl.PaddingProperty, new Thickness(15, 7, 15, 7)),
                    new Setter(Layoutable.MinHeightProperty, 33d),
                    new Setter(TemplatedControl.FontSizeProperty, 13d),
                    new Setter(TemplatedControl.ForegroundProperty, Resource("AppTextSecondaryBrush")),
                    new Setter(TemplatedControl.TemplateProperty, new ControlTemplate
                    {
                        Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<Control>(
                            (nint)(delegate*<IServiceProvider, object>)(&ListPageTemplates.ListChip), services)
                    }),
                }
            });

            // Puts the 150 ms background transition on ChipRoot, the element whose background the
            // hover and selected styles change, so those changes fade instead of switching
            // instantly. A transition on the Button would not animate a property set on ChipRoot.
            styles.Add(new Style(x => x.OfType<Button>().Class("list-chip").Template().OfType<Border>().Name("ChipRoot"))
            {
                Setters =
                {
                    new Setter(Animatable.TransitionsProperty, new Transitions
                    {
                        new BrushTransition { Property = Border.BackgroundProperty, Duration = TimeSpan.FromMilliseconds(150) },
                    }),
                }
            });

            // Hover on an unselected chip only brightens the text to the primary brush; the fill
            // change is the separate ChipRoot rule that follows.
            styles.Add(new Style(x => x.OfType<Button>().Class("list-chip").Class(":pointerover"))
            {
                Setters =
                {
                    new Setter(TemplatedControl.ForegroundProperty, Resource("AppTextPrimaryBrush")),
                }
            });

            // The hover fill. It targets ChipRoot through Template(), so it applies only inside
            // the chip template that ListChip produces, and it animates over the 150 ms transition
            // declared above.
            styles.Add(new Style(x => x.OfType<Button>().Class("list-chip").Class(":pointerover").Template().OfType<Border>().Name("ChipRoot"))
            {
                Setters =
                {
                    new Setter(Border.BackgroundProperty, Resource("AppOverlayBrush")),
                }
            });

            // The selected chip switches to the on-accent text brush and semibold weight. Added
            // after the :pointerover foreground rule, it wins when a selected chip is also
            // hovered.
            styles.Add(new Style(x => x.OfType<Button>().Class("list-chip").Class("selected"))
            {
                Setters =
                {
                    new Setter(TemplatedControl.ForegroundProperty, Resource("AppOnAccentBrush")),
                    new Setter(TemplatedControl.FontWeightProperty, FontWeight.SemiBold),
                }
            });

            // The selected chip's accent fill on ChipRoot. Being later than the hover fill rule,
            // it already outranks the overlay brush when both match.
            styles.Add(new Style(x => x.OfType<Button>().Class("list-chip").Class("selected").Template().OfType<Border>().Name("ChipRoot"))
            {
                Setters =
                {
                    new Setter(Border.BackgroundProperty, Resource("AppAccentBrush")),
                }
            });

            // Repeats the accent fill for a selected chip under the pointer, pinning the selected
            // look explicitly for the hovered case as well.
            styles.Add(new Style(x => x.OfType<Button>().Class("list-chip").Class("selected").Class(":pointerover").Template().OfType<Border>().Name("ChipRoot"))
            {
                Setters =
                {
                    new Setter(Border.BackgroundProperty, Resource("AppAccentBrush")),
                }
            });

            // The search box itself: a 38 px fixed height, 12 px corners, and content centred
            // vertically. The left padding is 4 and the right is 12.
            styles.Add(new Style(x => x.OfType<TextBox>().Class("list-search"))
            {
                Setters =
                {
                    new Setter(TemplatedControl.BackgroundProperty, Resource("AppInputBrush")),
                    new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(1)),
                    new Setter(TemplatedControl.BorderBrushProperty, Resource("AppBorderBrush")),
                    new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(12)),
                    new Setter(TemplatedControl.PaddingProperty, new Thickness(4, 7, 12, 7)),
                    new Setter(Layoutable.HeightProperty, 38d),
                    new Setter(TextBox.VerticalContentAlignmentProperty, VerticalAlignment.Center),
                }
            });

            // Gives the template border named PART_BorderElement the same input brush, 1 px border
            // and 12 px corners as the TextBox, plus 150 ms background and border brush
            // transitions so the hover and focus changes below fade in.
            styles.Add(new Style(x => x.OfType<TextBox>().Class("list-search").Template().OfType<Border>().Name("PART_BorderElement"))
            {
                Setters =
                {
                    new Setter(Border.BackgroundProperty, Resource("AppInputBrush")),
                    new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                    new Setter(Border.BorderBrushProperty, Resource("AppBorderBrush")),
                    new Setter(Border.CornerRadiusProperty, new CornerRadius(12)),
                    new Setter(Animatable.TransitionsProperty, new Transitions
                    {
                        new BrushTransition { Property = Border.BackgroundProperty, Duration = TimeSpan.FromMilliseconds(150) },
                        new BrushTransition { Property = Border.BorderBrushProperty, Duration = TimeSpan.FromMilliseconds(150) },
                    }),
                }
            });

            // Identical setters for a template border named PART_ContentPresenterBorder. Styling
            // both names the same way means whichever of the two the TextBox template contains
            // gets the same appearance and transitions.
            styles.Add(new Style(x => x.OfType<TextBox>().Class("list-search").Template().OfType<Border>().Name("PART_ContentPresenterBorder"))
            {
                Setters =
                {
                    new Setter(Border.BackgroundProperty, Resource("AppInputBrush")),
                    new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                    new Setter(Border.BorderBrushProperty, Resource("AppBorderBrush")),
                    new Setter(Border.CornerRadiusProperty, new CornerRadius(12)),
                    new Setter(Animatable.TransitionsProperty, new Transitions
                    {
                        new BrushTransition { Property = Border.BackgroundProperty, Duration = TimeSpan.FromMilliseconds(150) },
                        new BrushTransition { Property = Border.BorderBrushProperty, Duration = TimeSpan.FromMilliseconds(150) },
                    }),
                }
            });

            // Hover lightens the background of PART_BorderElement to the hover input brush and
            // keeps the normal border brush and 1 px thickness.
            styles.Add(new Style(x => x.OfType<TextBox>().Class("list-search").Class(":pointerover").Template().OfType<Border>().Name("PART_BorderElement"))
            {
                Setters =
                {
                    new Setter(Border.BackgroundProperty, Resource("AppInputHoverBrush")),
                    new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                    new Setter(Border.BorderBrushProperty, Resource("AppBorderBrush")),
                }
            });

            // The same hover change for PART_ContentPresenterBorder, so both named borders stay in
            // step.
            styles.Add(new Style(x => x.OfType<TextBox>().Class("list-search").Class(":pointerover").Template().OfType<Border>().Name("PART_ContentPresenterBorder"))
            {
                Setters =
                {
                    new Setter(Border.BackgroundProperty, Resource("AppInputHoverBrush")),
                    new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                    new Setter(Border.BorderBrushProperty, Resource("AppBorderBrush")),
                }
            });

            // Focus keeps the hover background and swaps the border to the accent border brush.
            // Because it is added after the :pointerover rules, a box that is focused and hovered
            // shows the accent border.
            styles.Add(new Style(x => x.OfType<TextBox>().Class("list-search").Class(":focus").Template().OfType<Border>().Name("PART_BorderElement"))
            {
                Setters =
                {
                    new Setter(Border.BackgroundProperty, Resource("AppInputHoverBrush")),
                    new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                    new Setter(Border.BorderBrushProperty, Resource("AppAccentBorderBrush")),
                }
            });

            // The focus look for PART_ContentPresenterBorder, mirroring the PART_BorderElement
            // rule so the two names never differ.
            styles.Add(new Style(x => x.OfType<TextBox>().Class("list-search").Class(":focus").Template().OfType<Border>().Name("PART_ContentPresenterBorder"))
            {
                Setters =
                {
                    new Setter(Border.BackgroundProperty, Resource("AppInputHoverBrush")),
                    new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                    new Setter(Border.BorderBrushProperty, Resource("AppAccentBorderBrush")),
                }
            });

            // The base list card, with 16 px corners and a list shadow. The 160 ms transitions
            // cover background, border brush and box shadow, so the selected and expanded variants
            // below animate their border colour change; thickness and corner radius changes are
            // not transitioned.
            styles.Add(new Style(x => x.OfType<Border>().Class("surface-card"))
            {
                Setters =
                {
                    new Setter(Border.BackgroundProperty, Resource("AppCardBrush")),
                    new Setter(Border.BorderBrushProperty, Resource("AppBorderBrush")),
                    new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                    new Setter(Border.CornerRadiusProperty, new CornerRadius(16)),
                    new Setter(Border.BoxShadowProperty, Resource("AppSurfaceListShadow")),
                    new Setter(Animatable.TransitionsProperty, new Transitions
                    {
                        new BrushTransition { Property = Border.BackgroundProperty, Duration = TimeSpan.FromMilliseconds(160) },
                        new BrushTransition { Property = Border.BorderBrushProperty, Duration = TimeSpan.FromMilliseconds(160) },
                        new BoxShadowsTransition { Property = Border.BoxShadowProperty, Duration = TimeSpan.FromMilliseconds(160) },
                    }),
                }
            });

            // A selected card keeps everything from surface-card and only swaps the border brush
            // to accent, fading over the 160 ms transition.
            styles.Add(new Style(x => x.OfType<Border>().Class("surface-card").Class("selected"))
            {
                Setters =
                {
                    new Setter(Border.BorderBrushProperty, Resource("AppAccentBrush")),
                }
            });

            // Rule cards stretch in both directions to fill the space their parent gives them.
            styles.Add(new Style(x => x.OfType<Border>().Class("surface-card").Class("rule"))
            {
                Setters =
                {
                    new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch),
                    new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Stretch),
                }
            });

            // Node cards use a 2 px border and tighter 12 px corners, which override the base 1 px
            // and 16 px because this style comes later.
            styles.Add(new Style(x => x.OfType<Border>().Class("surface-card").Class("node"))
            {
                Setters =
                {
                    new Setter(Border.BorderThicknessProperty, new Thickness(2)),
                    new Setter(Border.CornerRadiusProperty, new CornerRadius(12)),
                }
            });

            // Group cards use 14 px corners instead of 16.
            styles.Add(new Style(x => x.OfType<Border>().Class("surface-card").Class("group"))
            {
                Setters =
                {
                    new Setter(Border.CornerRadiusProperty, new CornerRadius(14)),
                }
            });

            // Vertical groups drop their border to zero thickness, so the accent brush set by
            // group.expanded cannot be seen on a vertical group.
            styles.Add(new Style(x => x.OfType<Border>().Class("surface-card").Class("group").Class("vertical"))
            {
                Setters =
                {
                    new Setter(Border.BorderThicknessProperty, new Thickness(0)),
                }
            });

            // An expanded group shows an accent border, animated by the base card's 160 ms border
            // brush transition.
            styles.Add(new Style(x => x.OfType<Border>().Class("surface-card").Class("group").Class("expanded"))
            {
                Setters =
                {
                    new Setter(Border.BorderBrushProperty, Resource("AppAccentBrush")),
                }
            });

            // A chevron that turns when its group expands. The transform origin of (0.5, 0.5)
            // relative means the centre of the border, so it rotates in place. The explicit
            // rotate(0deg) gives the transition a starting value of the same operation type to
            // interpolate from toward rotate(90deg).
            styles.Add(new Style(x => x.OfType<Border>().Class("group-expand-chevron"))
            {
                Setters =
                {
                    new Setter(Visual.RenderTransformOriginProperty, new RelativePoint(0.5, 0.5, RelativeUnit.Relative)),
                    new Setter(Visual.RenderTransformProperty, TransformOperations.Parse("rotate(0deg)")),
                    new Setter(Animatable.TransitionsProperty, new Transitions
                    {
                        new TransformOperationsTransition
                        {
                            // The transition is tied to RenderTransform, so changing between
                            // rotate(0deg) and rotate(90deg) takes 180 ms in either direction,
                            // slowing toward the end because of the cubic ease-out.
                            Property = Visual.RenderTransformProperty,
                            Duration = TimeSpan.FromMilliseconds(180),
                            Easing = new CubicEaseOut(),
                        },
                    }),
                }
            });

            // Adding the expanded class rotates the chevron a quarter turn clockwise; removing it
            // rotates back to 0deg over the same transition.
            styles.Add(new Style(x => x.OfType<Border>().Class("group-expand-chevron").Class("expanded"))
            {
                Setters =
                {
                    new Setter(Visual.RenderTransformProperty, TransformOperations.Parse("rotate(90deg)")),
                }
            });

            // A compact strip with a subtle overlay background, 10 px corners and 10/7 padding.
            styles.Add(new Style(x => x.OfType<Border>().Class("list-info-strip"))
            {
                Setters =
                {
                    new Setter(Border.BackgroundProperty, Resource("AppOverlaySubtleBrush")),
                    new Setter(Border.CornerRadiusProperty, new CornerRadius(10)),
                    new Setter(Decorator.PaddingProperty, new Thickness(10, 7, 10, 7)),
                }
            });

            // A 40 by 40 icon badge with 12 px corners and an accent-tinted background, vertically
            // centred in its row.
            styles.Add(new Style(x => x.OfType<Border>().Class("surface-card-badge"))
            {
                Setters =
                {
                    new Setter(Layoutable.WidthProperty, 40d),
                    new Setter(Layoutable.HeightProperty, 40d),
                    new Setter(Border.CornerRadiusProperty, new CornerRadius(12)),
                    new Setter(Border.BackgroundProperty, Resource("AppAccentSubtleBrush")),
                    new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center),
                }
            });

            // Descendant() reaches an icon anywhere inside the badge, not only a direct child, and
            // colours it with the accent brush.
            styles.Add(new Style(x => x.OfType<Border>().Class("surface-card-badge").Descendant().OfType<PackIconMingCuteIcons>())
            {
                Setters =
                {
                    new Setter(TemplatedControl.ForegroundProperty, Resource("AppAccentBrush")),
                }
            });

            // Matches only when the badge's Tag equals the string local. Being added after the
            // base badge style, it replaces the accent-tinted background with the neutral overlay.
            styles.Add(new Style(x => x.OfType<Border>().Class("surface-card-badge").PropertyEquals(Control.TagProperty, "local"))
            {
                Setters =
                {
                    new Setter(Border.BackgroundProperty, Resource("AppOverlaySubtleBrush")),
                }
            });

            // Pairs with the local background: the icon inside a local badge becomes secondary
            // text colour instead of accent, overriding the earlier icon rule because it comes
            // later.
            styles.Add(new Style(x => x.OfType<Border>().Class("surface-card-badge").PropertyEquals(Control.TagProperty, "local").Descendant().OfType<PackIconMingCuteIcons>())
            {
                Setters =
                {
                    new Setter(TemplatedControl.ForegroundProperty, Resource("AppTextSecondaryBrush")),
                }
            });

            // Error badges use one fixed red hue at three alpha levels, from the ARGB values: 0x24
            // for the background, 0x66 for the added 1 px border, and fully opaque for the icon
            // below. These are fixed brushes, not resource lookups.
            styles.Add(new Style(x => x.OfType<Border>().Class("surface-card-badge").PropertyEquals(Control.TagProperty, "error"))
            {
                Setters =
                {
                    new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(0x24FF1F1Fu)),
                    new Setter(Border.BorderBrushProperty, new ImmutableSolidColorBrush(0x66FF1F1Fu)),
                    new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                }
            });

            // The fully opaque form of the error hue for the icon. It is added last among the
            // badge icon rules, so it overrides both the accent and the local icon colours.
            styles.Add(new Style(x => x.OfType<Border>().Class("surface-card-badge").PropertyEquals(Control.TagProperty, "error").Descendant().OfType<PackIconMingCuteIcons>())
            {
                Setters =
                {
                    new Setter(TemplatedControl.ForegroundProperty, new ImmutableSolidColorBrush(0xFFFF1F1Fu)),
                }
            });

            // A whole row that acts as a button. Zero padding and stretched content let the row's
            // content fill the button edge to edge, and the hand cursor marks it as clickable.
            // FontWeight Normal is set explicitly rather than left to any inherited value.
            styles.Add(new Style(x => x.OfType<Button>().Class("surface-row"))
            {
                Setters =
                {
                    new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch),
                    new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch),
                    new Setter(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Stretch),
                    new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
                    new Setter(TemplatedControl.BackgroundProperty, Resource("AppCardBrush")),
                    new Setter(TemplatedControl.BorderBrushProperty, Resource("AppBorderBrush")),
                    new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(1)),
                    new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(14)),
                    new Setter(TemplatedControl.ForegroundProperty, Resource("AppTextPrimaryBrush")),
                    new Setter(TemplatedControl.FontWeightProperty, FontWeight.Normal),
                    new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)),
                }
            });

            // The row's hover change is made on the ContentPresenter inside the template, so the
            // 160 ms background transition is declared on that presenter rather than on the
            // Button.
            styles.Add(new Style(x => x.OfType<Button>().Class("surface-row").Template().OfType<ContentPresenter>())
            {
                Setters =
                {
                    new Setter(Animatable.TransitionsProperty, new Transitions
                    {
                        new BrushTransition { Property = ContentPresenter.BackgroundProperty, Duration = TimeSpan.FromMilliseconds(160) },
                    }),
                }
            });

            // While hovered, the template's ContentPresenter gets the overlay brush as its own
            // background. Any Background the row button has underneath is not changed by this
            // rule.
            styles.Add(new Style(x => x.OfType<Button>().Class("surface-row").Class(":pointerover").Template().OfType<ContentPresenter>())
            {
                Setters =
                {
                    new Setter(ContentPresenter.BackgroundProperty, Resource("AppOverlayBrush")),
                }
            });

            // A non-interactive row with the same card look as the button row. The Border type in
            // the selector keeps it separate from Button.surface-row, and it has no hover rule.
            styles.Add(new Style(x => x.OfType<Border>().Class("surface-row"))
            {
                Setters =
                {
                    new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch),
                    new Setter(Border.BackgroundProperty, Resource("AppCardBrush")),
                    new Setter(Border.BorderBrushProperty, Resource("AppBorderBrush")),
                    new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                    new Setter(Border.CornerRadiusProperty, new CornerRadius(14)),
                }
            });

            // Uses the same background, 10 px corners and 10/7 padding as list-info-strip.
            styles.Add(new Style(x => x.OfType<Border>().Class("list-mini-stat"))
            {
                Setters =
                {
                    new Setter(Border.BackgroundProperty, Resource("AppOverlaySubtleBrush")),
                    new Setter(Border.CornerRadiusProperty, new CornerRadius(10)),
                    new Setter(Decorator.PaddingProperty, new Thickness(10, 7, 10, 7)),
                }
            });

            // The empty-state container: transparent background (alpha byte 0) with no border, 24
            // px padding on every side, stretched to fill the list area.
            styles.Add(new Style(x => x.OfType<Border>().Class("list-empty"))
            {
                Setters =
                {
                    new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu)),
                    new Setter(Border.BorderThicknessProperty, new Thickness(0)),
                    new Setter(Decorator.PaddingProperty, new Thickness(24)),
                    new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch),
                    new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Stretch),
                }
            });

            // The halo is 112 px square with a 56 px corner radius, which is half the side, so it
            // is drawn as a full circle centred in its parent.
            styles.Add(new Style(x => x.OfType<Border>().Class("list-empty-halo"))
            {
                Setters =
                {
                    new Setter(Layoutable.WidthProperty, 112d),
                    new Setter(Layoutable.HeightProperty, 112d),
                    new Setter(Border.CornerRadiusProperty, new CornerRadius(56)),
                    new Setter(Border.BackgroundProperty, Resource("AppOverlaySubtleBrush")),
                    new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center),
                    new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center),
                }
            });

            // The 58 px icon centres inside the 112 px halo, leaving 27 px on each side ((112 -
            // 58) / 2). Because the icon is a templated control, its background is made
            // transparent and its border and corners are zeroed, so only the accent glyph shows.
            styles.Add(new Style(x => x.OfType<PackIconMingCuteIcons>().Class("list-empty-icon"))
            {
                Setters =
                {
                    new Setter(Layoutable.WidthProperty, 58d),
                    new Setter(Layoutable.HeightProperty, 58d),
                    new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu)),
                    new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
                    new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(0)),
                    new Setter(TemplatedControl.ForegroundProperty, Resource("AppAccentBrush")),
                    new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center),
                    new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center),
                }
            });

            // The empty-state title: 15.5 px semibold in the primary text brush, centred
            // horizontally.
            styles.Add(new Style(x => x.OfType<TextBlock>().Class("list-empty-text"))
            {
                Setters =
                {
                    new Setter(TextBlock.FontSizeProperty, 15.5d),
                    new Setter(TextBlock.FontWeightProperty, FontWeight.SemiBold),
                    new Setter(TextBlock.ForegroundProperty, Resource("AppTextPrimaryBrush")),
                    new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center),
                }
            });

            // The hint never wraps. The text is centred and limited to 760 px, and character
            // ellipsis trimming shortens anything longer to one line ending in an ellipsis, cut at
            // the last character that fits.
            styles.Add(new Style(x => x.OfType<TextBlock>().Class("list-empty-hint"))
            {
                Setters =
                {
                    new Setter(TextBlock.FontSizeProperty, 13d),
                    new Setter(TextBlock.ForegroundProperty, Resource("AppTextTertiaryBrush")),
                    new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center),
                    new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Center),
                    new Setter(Layoutable.MaxWidthProperty, 760d),
                    new Setter(TextBlock.TextWrappingProperty, TextWrapping.NoWrap),
                    new Setter(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis),
                }
            });
        }
    }
}
