/*
 * Builds the proxy page's Avalonia styles in code and appends them, in order, to the `Styles`
 * collection the caller passes in. The styles cover group tabs with an animated underline, delay
 * badges coloured by their `Tag`, a borderless delay-test button and a spinning delay icon. A
 * shared XAML context keeps a parent stack: each style or setter whose value needs resolving is
 * pushed before and popped after, so theme resources and deferred templates see the right parents.
 * Order of `styles.Add` matters, because when several matching styles set the same property,
 * Avalonia lets the one added later win.
 */
using System;
using System.Globalization;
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
using Avalonia.Styling;
using IconPacks.Avalonia.MingCuteIcons;

namespace CompiledAvaloniaXaml {
    public partial class AvaloniaResources {
        /// <summary>
        /// Fills `styles` in place and returns nothing. The `serviceProvider` becomes the parent of
        /// the context, so outer resource lookups and services resolve through it.
        /// </summary>
        public static unsafe void PopulateProxyStyles(IServiceProvider serviceProvider, Styles styles) {
            var context = new XamlIlContext.Context<Styles>(serviceProvider, new object[] { ProxyStylesNamespaces.Singleton }, "avares://stelliberty/Styles/ProxyStyles.axaml");
            context.RootObject = styles;
            context.IntermediateRoot = styles;
            // Pushes the root as the first parent. The matching pop is the one just before the
            // name scope is completed at the end.
            context.PushParent(styles);

            // Builds a setter with a fixed value. It needs no context, because nothing in the
            // value is resolved later.
            Setter Set(AvaloniaProperty property, object value) => new Setter { Property = property, Value = value };

            // Pushes the setter and sets `ProvideTargetProperty` so the resource extension knows
            // it is filling `Setter.Value`. It then clears the target and pops, so the next setter
            // starts with an empty target. The value follows the resource key, so a theme switch
            // recolours the control without rebuilding the style.
            Setter DynamicSetter(AvaloniaProperty property, string resourceKey) {
                var setter = new Setter();
                context.PushParent(setter);
                setter.Property = property;
                var resource = new DynamicResourceExtension(resourceKey);
                context.ProvideTargetProperty = XamlIlHelpers.SetterValueProperty();
                setter.Value = resource.ProvideValue(context);
                context.ProvideTargetProperty = null;
                context.PopParent();
                return setter;
            }

            // A null previous selector makes this a root selector. `OfType` matches the exact
            // type, not derived controls.
            Selector OfClass(Type type, string className) => Selectors.Class(Selectors.OfType(null, type), className);

            // Proxy group tab
            var tabStyle = new Style();
            // Pushed before the dynamic setters below, so their parent chain runs setter, style,
            // root.
            context.PushParent(tabStyle);
            tabStyle.Selector = OfClass(typeof(Button), "proxy-group-tab");
            tabStyle.Add(Set(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu)));
            tabStyle.Add(Set(TemplatedControl.BorderThicknessProperty, new Thickness(0, 0, 0, 0)));
            tabStyle.Add(Set(TemplatedControl.PaddingProperty, new Thickness(0, 0, 0, 0)));
            tabStyle.Add(Set(Layoutable.MinHeightProperty, 34d));
            tabStyle.Add(Set(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Stretch));
            tabStyle.Add(Set(TemplatedControl.FontSizeProperty, 14d));
            tabStyle.Add(Set(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)));
            tabStyle.Add(DynamicSetter(TemplatedControl.ForegroundProperty, "AppTextSecondaryBrush"));
            var tabTemplateSetter = new Setter();
            // The template setter and the template are each pushed while the template content is
            // created, so the deferred factory captures a parent stack that includes them.
            context.PushParent(tabTemplateSetter);
            tabTemplateSetter.Property = TemplatedControl.TemplateProperty;
            var tabTemplate = new ControlTemplate();
            context.PushParent(tabTemplate);
            // Stores a factory, not a control tree. `ProxyTemplates.ProxyGroupTab` runs each time
            // a tab button applies its template, so every button gets its own visuals.
            tabTemplate.Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<Control>((nint)(delegate*<IServiceProvider, object>)&ProxyTemplates.ProxyGroupTab, context);
            context.PopParent();
            tabTemplateSetter.Value = tabTemplate;
            context.PopParent();
            tabStyle.Add(tabTemplateSetter);
            context.PopParent();
            styles.Add(tabStyle);

            // Matches only a `Border` named `TabUnderline` inside a tab button's template. This
            // style has no dynamic resources, so it is not pushed on the context.
            var underlineStyle = new Style {
                Selector = Selectors.Name(Selectors.OfType(Selectors.Template(OfClass(typeof(Button), "proxy-group-tab")), typeof(Border)), "TabUnderline")
            };
            underlineStyle.Add(Set(Layoutable.WidthProperty, 0d));
            underlineStyle.Add(Set(Visual.OpacityProperty, 0d));
            // In `TimeSpan`, 10,000,000 ticks make one second, so width animates over 0.5 s with
            // cubic ease-out and opacity over 0.4 s. These transitions animate the change between
            // this style's 0/0 and the selected style's 40/1 in both directions.
            underlineStyle.Add(Set(Animatable.TransitionsProperty, new Transitions {
                new DoubleTransition {
                    Property = Layoutable.WidthProperty,
                    Duration = TimeSpan.FromTicks(5000000),
                    Easing = Easing.Parse("CubicEaseOut")
                },
                new DoubleTransition {
                    Property = Visual.OpacityProperty,
                    Duration = TimeSpan.FromTicks(4000000)
                }
            }));
            styles.Add(underlineStyle);

            // Added after the base tab style, so its foreground replaces the secondary brush while
            // the pointer is over the tab.
            var tabHoverStyle = new Style();
            context.PushParent(tabHoverStyle);
            tabHoverStyle.Selector = Selectors.Class(OfClass(typeof(Button), "proxy-group-tab"), ":pointerover");
            tabHoverStyle.Add(DynamicSetter(TemplatedControl.ForegroundProperty, "AppTextPrimaryBrush"));
            context.PopParent();
            styles.Add(tabHoverStyle);

            // Added after the hover style, so a tab that is both selected and hovered keeps the
            // accent brush.
            var tabSelectedStyle = new Style();
            context.PushParent(tabSelectedStyle);
            tabSelectedStyle.Selector = Selectors.Class(OfClass(typeof(Button), "proxy-group-tab"), "selected");
            tabSelectedStyle.Add(DynamicSetter(TemplatedControl.ForegroundProperty, "AppAccentBrush"));
            tabSelectedStyle.Add(Set(TemplatedControl.FontWeightProperty, FontWeight.SemiBold));
            context.PopParent();
            styles.Add(tabSelectedStyle);

            // Same target as the underline style but only under the `selected` class. When it
            // matches, it sets width 40 and opacity 1, and the transitions run.
            var selectedUnderlineStyle = new Style {
                Selector = Selectors.Name(Selectors.OfType(Selectors.Template(Selectors.Class(OfClass(typeof(Button), "proxy-group-tab"), "selected")), typeof(Border)), "TabUnderline")
            };
            selectedUnderlineStyle.Add(Set(Layoutable.WidthProperty, 40d));
            selectedUnderlineStyle.Add(Set(Visual.OpacityProperty, 1d));
            styles.Add(selectedUnderlineStyle);

            // Delay badge
            var badgeStyle = new Style();
            context.PushParent(badgeStyle);
            badgeStyle.Selector = OfClass(typeof(TextBlock), "delay-badge");
            badgeStyle.Add(Set(TextBlock.FontSizeProperty, 12d));
            badgeStyle.Add(Set(TextBlock.FontWeightProperty, FontWeight.SemiBold));
            badgeStyle.Add(Set(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center));
            badgeStyle.Add(DynamicSetter(TextBlock.ForegroundProperty, "AppTextTertiaryBrush"));
            // A 0.2 s opacity fade, used when the hover style near the end sets the badge to 0.72.
            badgeStyle.Add(Set(Animatable.TransitionsProperty, new Transitions {
                new DoubleTransition {
                    Property = Visual.OpacityProperty,
                    Duration = TimeSpan.FromTicks(2000000)
                }
            }));
            context.PopParent();
            styles.Add(badgeStyle);

            // Adds one style per tag value; each matches when the badge's `Tag` equals `tag`.
            // Because `Tag` holds one value, at most one of these matches a given badge. A tag
            // outside the four keeps the tertiary brush from the base badge style.
            void AddDelayBadgeState(string tag, string brushKey) {
                var stateStyle = new Style();
                context.PushParent(stateStyle);
                stateStyle.Selector = Selectors.PropertyEquals(OfClass(typeof(TextBlock), "delay-badge"), Control.TagProperty, tag);
                stateStyle.Add(DynamicSetter(TextBlock.ForegroundProperty, brushKey));
                context.PopParent();
                styles.Add(stateStyle);
            }

            AddDelayBadgeState("delay-good", "AppSuccessBrush");
            AddDelayBadgeState("delay-mid", "TagInfoForegroundBrush");
            AddDelayBadgeState("delay-slow", "AppWarningBrush");
            AddDelayBadgeState("delay-bad", "AppDangerBrush");

            // Delay test button
            var testButtonStyle = new Style();
            context.PushParent(testButtonStyle);
            testButtonStyle.Selector = OfClass(typeof(Button), "delay-test-button");
            testButtonStyle.Add(Set(TemplatedControl.PaddingProperty, new Thickness(3, 1, 3, 1)));
            testButtonStyle.Add(Set(Layoutable.MinWidthProperty, 0d));
            testButtonStyle.Add(Set(Layoutable.MinHeightProperty, 0d));
            testButtonStyle.Add(Set(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu)));
            testButtonStyle.Add(Set(TemplatedControl.BorderThicknessProperty, new Thickness(0, 0, 0, 0)));
            testButtonStyle.Add(Set(TemplatedControl.CornerRadiusProperty, new CornerRadius(7, 7, 7, 7)));
            testButtonStyle.Add(Set(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)));
            testButtonStyle.Add(Set(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center));
            testButtonStyle.Add(Set(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center));
            testButtonStyle.Add(DynamicSetter(TemplatedControl.ForegroundProperty, "AppTextPrimaryBrush"));
            // This template is attached directly, without pushing the setter or template. The
            // factory captures the context while the test-button style is the top parent.
            testButtonStyle.Add(Set(TemplatedControl.TemplateProperty, new ControlTemplate {
                Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<Control>((nint)(delegate*<IServiceProvider, object>)&ProxyTemplates.DelayTestButton, context)
            }));
            context.PopParent();
            styles.Add(testButtonStyle);

            // Targets the presenter named PART_ContentPresenter inside the button template. This
            // only takes effect if the template supplied through DelayTestButton contains a
            // ContentPresenter with that name.
            var testButtonHoverStyle = new Style {
                Selector = Selectors.Name(Selectors.OfType(Selectors.Template(Selectors.Class(OfClass(typeof(Button), "delay-test-button"), ":pointerover")), typeof(ContentPresenter)), "PART_ContentPresenter")
            };
            // Hover and pressed both give the named presenter the same brush value that the base
            // style gives the button's `Background`.
            testButtonHoverStyle.Add(Set(ContentPresenter.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu)));
            styles.Add(testButtonHoverStyle);

            var testButtonPressedStyle = new Style {
                Selector = Selectors.Name(Selectors.OfType(Selectors.Template(Selectors.Class(OfClass(typeof(Button), "delay-test-button"), ":pressed")), typeof(ContentPresenter)), "PART_ContentPresenter")
            };
            testButtonPressedStyle.Add(Set(ContentPresenter.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu)));
            styles.Add(testButtonPressedStyle);

            // Matches any `TextBlock` with class `delay-badge` below a delay-test button that is
            // under the pointer. It is not limited to the template's own parts.
            var hoverBadgeStyle = new Style {
                Selector = Selectors.Class(Selectors.OfType(Selectors.Descendant(Selectors.Class(OfClass(typeof(Button), "delay-test-button"), ":pointerover")), typeof(TextBlock)), "delay-badge")
            };
            hoverBadgeStyle.Add(Set(Visual.OpacityProperty, 0.72));
            styles.Add(hoverBadgeStyle);

            // Delay spinner
            var spinnerStyle = new Style();
            context.PushParent(spinnerStyle);
            spinnerStyle.Selector = OfClass(typeof(PackIconMingCuteIcons), "delay-spinner");
            // One full turn every 0.8 s, repeated forever with linear easing. The keyframes drive
            // `RotateTransform.Angle` from 0 to 360.
            spinnerStyle.Animations.Add(new Animation {
                Duration = TimeSpan.FromTicks(8000000),
                IterationCount = IterationCount.Parse("Infinite"),
                Easing = Easing.Parse("LinearEasing"),
                Children = {
                    new KeyFrame {
                        // Invariant culture keeps the percentage parsing the same under any
                        // current culture.
                        Cue = Cue.Parse("0%", CultureInfo.InvariantCulture),
                        Setters = { new Setter { Property = RotateTransform.AngleProperty, Value = 0d } }
                    },
                    new KeyFrame {
                        Cue = Cue.Parse("100%", CultureInfo.InvariantCulture),
                        Setters = { new Setter { Property = RotateTransform.AngleProperty, Value = 360d } }
                    }
                }
            });
            spinnerStyle.Add(Set(Layoutable.WidthProperty, 16d));
            spinnerStyle.Add(Set(Layoutable.HeightProperty, 16d));
            spinnerStyle.Add(DynamicSetter(TemplatedControl.ForegroundProperty, "AppAccentBrush"));
            // A relative origin of (0.5, 0.5) puts the pivot at the icon's centre, which is (8, 8)
            // for the 16×16 size set above. The spin therefore stays in place.
            spinnerStyle.Add(Set(Visual.RenderTransformOriginProperty, new RelativePoint(0.5, 0.5, RelativeUnit.Relative)));
            spinnerStyle.Add(Set(Animatable.TransitionsProperty, new Transitions {
                new DoubleTransition {
                    Property = Visual.OpacityProperty,
                    Duration = TimeSpan.FromTicks(2000000)
                }
            }));
            context.PopParent();
            styles.Add(spinnerStyle);

            var hoverSpinnerStyle = new Style {
                Selector = Selectors.Class(Selectors.OfType(Selectors.Descendant(Selectors.Class(OfClass(typeof(Button), "delay-test-button"), ":pointerover")), typeof(PackIconMingCuteIcons)), "delay-spinner")
            };
            // Fades to 0.7 over the 0.2 s transition from the base spinner style while the button
            // is hovered.
            hoverSpinnerStyle.Add(Set(Visual.OpacityProperty, 0.7));
            styles.Add(hoverSpinnerStyle);

            // Pops the root pushed at the start, leaving the parent stack empty.
            context.PopParent();
            // Marks the context's name scope as complete once every style has been built.
            context.AvaloniaNameScope.Complete();
        }
    }
}
